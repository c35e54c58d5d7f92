/*
 * Stand-in for Jotunn: the network compatibility attribute and the configuration sync event.
 * ApplyServerConfiguration does what Jotunn does when a client receives the server's settings: it
 * sets them on the local entries and then raises OnConfigurationSynchronized.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod = 1
    }

    public enum VersionStrictness
    {
        Minor = 2
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforce, VersionStrictness strictness)
        {
            EnforceModOnClients = enforce;
            EnforceSameVersion = strictness;
        }

        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }
}

namespace Jotunn.Managers
{
    public class ConfigurationSynchronizationEventArgs : EventArgs
    {
        public bool InitialSynchronization { get; set; }
    }

    public class SynchronizationManager
    {
        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        public static void ApplyServerConfiguration(ConfigFile config, IEnumerable<(string Section, string Key, string Value)> values, bool initial = false)
        {
            foreach (var (section, key, value) in values)
            {
                config[section, key].SetSerializedValue(value);
            }
            OnConfigurationSynchronized?.Invoke(null, new ConfigurationSynchronizationEventArgs { InitialSynchronization = initial });
        }
    }
}
