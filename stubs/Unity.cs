// Stand-in for the Unity engine: only the members that the plugin and its hosts call. The game's UnityEngine replaces it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public string name { get; set; }
    }

    public class GameObject : Object {
        private readonly List<Component> m_components = new List<Component>();

        public GameObject(string name) { this.name = name; }

        public T GetComponent<T>() where T : Component { return m_components.OfType<T>().FirstOrDefault(); }

        /// <summary>Adds the component and wakes it, as Unity does</summary>
        public T AddComponent<T>() where T : Component, new() {
            // The name is copied once, whereas in Unity a component's name is always its
            // GameObject's.
            T component = new T { name = name };
            m_components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public class Component : Object { }

    public class MonoBehaviour : Component { }
}
