// BepInEx stand-in: loads plug-in classes and binds their settings in memory; only what Plugin and
// Configs call, and the host's load.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; } = new();
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Puts each plug-in class of the assembly on an object of its own, where its Awake runs.</summary>
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly) => assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && !t.IsAbstract)
            .Select(t => (BaseUnityPlugin)new GameObject(t.FullName).AddComponent(t)).ToList();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new(defaultValue);
    }

    public class ConfigEntry<T>(T value)
    {
        T _value = value;
        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value)) { return; }
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
