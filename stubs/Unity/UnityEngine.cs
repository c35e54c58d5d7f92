/*
 * Stand-in for the Unity engine (UnityEngine): the objects, components, maths, clock, input,
 * physics query and rendering types the plug-in and the game stand-in use. It is no engine: there
 * is no frame loop, the host advances Time, and rendering types only keep what is set on them.
 * As in the engine, a destroyed object compares equal to null, AddComponent runs the new
 * component's Awake (deferred while its GameObject is inactive) and Destroy runs OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool m_destroyed;
        private float m_destroyAt = float.PositiveInfinity;

        public string name { get; set; } = "";

        private bool IsAlive => !m_destroyed && Time.time < m_destroyAt;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || !a.IsAlive;
            bool bNull = b is null || !b.IsAlive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// A copy named "&lt;name&gt;(Clone)" with copies of the components; it is active and its
        /// components wake, since prefabs are kept inactive here, as assets.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only GameObjects are cloned here; Unity also clones a component, copying its whole
            // GameObject and returning that copy's component.
            if (original is not GameObject source)
            {
                throw new NotSupportedException("Only GameObjects are instantiated here.");
            }

            var copy = new GameObject(source.name + "(Clone)");
            copy.transform.position = position;
            // The rotation is ignored and child objects are not copied, whereas Unity applies the
            // rotation and clones the whole hierarchy.
            foreach (Component component in source.Components)
            {
                // MemberwiseClone is shallow, so lists and arrays held in fields stay shared with
                // the original; Unity gives the copy its own serialized lists and arrays.
                copy.Attach(component.Clone());
            }
            return (T)(Object)copy;
        }

        /// <summary>
        /// With a delay the object compares equal to null once Time has passed it; without one it
        /// is destroyed at once, with its components and children, each component's OnDestroy run.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null || !obj.IsAlive)
            {
                return;
            }
            // A delayed object is never really destroyed here: no OnDestroy runs and its
            // components stay attached, unlike Unity.
            if (t > 0f)
            {
                obj.m_destroyAt = Time.time + t;
                return;
            }

            // Destruction happens at once here, while Unity defers it to the end of the current
            // frame.
            obj.m_destroyed = true;
            if (obj is GameObject go)
            {
                foreach (Component component in go.Components.ToArray())
                {
                    Destroy(component);
                }
                foreach (Transform child in go.transform.Children.ToArray())
                {
                    Destroy(child.gameObject);
                }
            }
            else if (obj is Component component)
            {
                component.gameObject.Detach(component);
                component.SendMessage("OnDestroy");
            }
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            // Of the listed component types only RectTransform is used, to choose the transform;
            // Unity adds each listed component.
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.Bind(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        internal IEnumerable<Component> Components => m_components;

        public void SetActive(bool value)
        {
            // Only this object's own flag counts, with no check of its parents, and no OnEnable or
            // OnDisable is sent, unlike Unity.
            activeSelf = value;
            if (value)
            {
                foreach (Component component in m_components.ToArray())
                {
                    component.Wake();
                }
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.Bind(this);
            m_components.Add(component);
            if (activeSelf)
            {
                component.Wake();
            }
        }

        internal void Detach(Component component) => m_components.Remove(component);

        /// <summary>
        /// The transform is not in the component list, so GetComponent&lt;Transform&gt;() gives
        /// null here, unlike Unity.
        /// </summary>
        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault(c => (c as Object) != null);

        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeSelf)
            {
                found.AddRange(GetComponents<T>());
                foreach (Transform child in transform.Children)
                {
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Inactive objects are searched too; Unity's GetComponentInParent skips them unless asked
        /// to include them.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T component = t.gameObject.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return default;
        }
    }

    public class Component : Object
    {
        private bool m_awake;

        public GameObject gameObject { get; private set; }

        public Transform transform => gameObject.transform;

        internal void Bind(GameObject owner)
        {
            gameObject = owner;
            // The name is copied once, so renaming the GameObject later does not rename its
            // components, unlike Unity.
            name = owner.name;
        }

        internal Component Clone()
        {
            var copy = (Component)MemberwiseClone();
            copy.m_awake = false;
            return copy;
        }

        internal void Wake()
        {
            if (!m_awake)
            {
                m_awake = true;
                SendMessage("Awake");
            }
        }

        /// <summary>Runs the most derived parameterless method of that name, as the engine runs its messages.</summary>
        internal void SendMessage(string method)
        {
            for (Type type = GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                MethodInfo message = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (message != null)
                {
                    message.Invoke(this, null);
                    return;
                }
            }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        private readonly List<Transform> m_children = new List<Transform>();

        /// <summary>
        /// Positions are world positions only; moving a parent does not move its children here,
        /// unlike Unity.
        /// </summary>
        public Vector3 position { get; set; }

        public Transform parent { get; private set; }

        internal IEnumerable<Transform> Children => m_children.Where(c => c.gameObject != null);

        public int childCount => Children.Count();

        public Transform GetChild(int index) => Children.ElementAt(index);

        public Transform Find(string n) => Children.FirstOrDefault(c => c.gameObject.name == n);

        public void SetParent(Transform newParent)
        {
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void CancelInvoke()
        {
        }
    }

    public class ScriptableObject : Object
    {
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1E-05f ? this * (1f / magnitude) : zero;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1E-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0f, 0f, 0f);

        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);

        public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
    }

    /// <summary>The engine's clock, which the host advances.</summary>
    public static class Time
    {
        public static float time { get; set; }
        public static float deltaTime { get; set; }
        public static double timeAsDouble => time;
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Sin(float f) => (float)Math.Sin(f);
    }

    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)s_random.NextDouble() * (maxInclusive - minInclusive);
    }

    public enum KeyCode
    {
        RightShift = 303,
        LeftShift = 304
    }

    /// <summary>Keys count as held while the host holds them.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => s_held.Contains(key);

        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                s_held.Add(key);
            }
            else
            {
                s_held.Remove(key);
            }
        }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> s_all = new List<Collider>();

        private void Awake() => s_all.Add(this);
    }

    public static class Physics
    {
        /// <summary>
        /// Only each collider's transform position is tested against the radius, not its shape or
        /// bounds as in Unity.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            Collider.s_all.RemoveAll(c => c == null);
            return Collider.s_all.Where(c => c.gameObject.activeSelf && Vector3.Distance(c.transform.position, position) <= radius).ToArray();
        }
    }

    public class Material : Object
    {
        private readonly HashSet<string> m_keywords = new HashSet<string>();

        private readonly Dictionary<int, Color> m_colors = new Dictionary<int, Color>();

        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);

        /// <summary>
        /// A property exists here only once SetColor has set it; in Unity it depends on the
        /// material's shader.
        /// </summary>
        public bool HasProperty(int nameID) => m_colors.ContainsKey(nameID);

        public Color GetColor(int nameID) => m_colors.TryGetValue(nameID, out Color color) ? color : Color.black;

        public void SetColor(int nameID, Color value) => m_colors[nameID] = value;
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> m_colors = new Dictionary<int, Color>();

        public void SetColor(int nameID, Color value) => m_colors[nameID] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            m_colors.Clear();
            foreach (var pair in other.m_colors)
            {
                m_colors[pair.Key] = pair.Value;
            }
        }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id))
            {
                id = s_ids.Count + 1;
                s_ids[name] = id;
            }
            return id;
        }
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock m_block = new MaterialPropertyBlock();

        public Material[] sharedMaterials { get; set; } = Array.Empty<Material>();

        public Material sharedMaterial => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(m_block);

        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_block.CopyFrom(properties);
    }

    public enum LightType
    {
        Point = 2
    }

    public enum LightShadows
    {
        None
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public float range { get; set; }
        public LightShadows shadows { get; set; }
        public Color color { get; set; }
        public float intensity { get; set; }
    }

    public class ParticleSystem : Component
    {
        private float m_simulationSpeed = 1f;
        private int m_maxParticles = 1000;
        private float m_rateOverTimeMultiplier = 1f;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>As in the engine, the module writes through to its particle system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system) => m_system = system;

            public float simulationSpeed { get => m_system.m_simulationSpeed; set => m_system.m_simulationSpeed = value; }
            public int maxParticles { get => m_system.m_maxParticles; set => m_system.m_maxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_system;

            internal EmissionModule(ParticleSystem system) => m_system = system;

            public float rateOverTimeMultiplier { get => m_system.m_rateOverTimeMultiplier; set => m_system.m_rateOverTimeMultiplier = value; }
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }
}
