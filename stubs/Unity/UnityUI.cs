/*
 * Stand-in for Unity's UI (UnityEngine.UI) and TextMesh Pro (TMPro) components that the HUD rows
 * carry: they only keep what is set on them.
 */
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public bool raycastTarget { get; set; }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
