// Stand-in for Unity's engine (UnityEngine.GameObject); not the real thing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A node of the scene hierarchy holding components. It always has a Transform (or a RectTransform) first.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;

        // The scene the object lives in; null for prefab assets (they never receive messages).
        internal SceneData m_Scene;

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddTransform(typeof(Transform));
            Engine.PlaceNewObject(this);
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        // Used by Instantiate: no scene, no transform yet.
        internal GameObject(string name, bool bare)
        {
            this.name = name;
        }

        public Transform transform => (Transform)m_Components[0];

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_Destroyed) return false;
                var parent = transform.parent;
                return ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Engine.RefreshHierarchy(this);
        }

        internal void AddTransform(Type type)
        {
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = this;
            m_Components.Insert(0, t);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds a component, adding first what its [RequireComponent] attributes ask for.</summary>
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new InvalidOperationException("The GameObject has been destroyed.");
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType))
            {
                throw new ArgumentException($"AddComponent asking for invalid type {componentType}.");
            }
            if (componentType.IsAbstract)
            {
                Debug.LogError($"AddComponent asking for \"{componentType.Name}\" which is an abstract class.");
                return null;
            }

            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return ReplaceTransform(componentType);
            }

            foreach (var required in RequireComponent.RequiredTypes(componentType))
            {
                if (GetComponent(required) == null) AddComponent(required);
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            Engine.Register(component);
            Engine.Refresh(component);
            return component;
        }

        // Only a RectTransform may take the place of the plain Transform.
        private Component ReplaceTransform(Type type)
        {
            var current = transform;
            if (type.IsInstanceOfType(current)) return current;
            if (!type.IsSubclassOf(current.GetType()))
            {
                Debug.LogError($"Can't add component '{type.Name}' to {name} because it already has a Transform.");
                return null;
            }
            var replacement = (Transform)Activator.CreateInstance(type, true);
            replacement.m_GameObject = this;
            replacement.TakeLinksFrom(current);
            current.m_Destroyed = true;
            m_Components[0] = replacement;
            return replacement;
        }

        public T GetComponent<T>()
        {
            var c = GetComponent(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        /// <summary>Components on this object and its descendants, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (go.m_Destroyed) return;
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_Components)
            {
                if (!c.m_Destroyed && c is T t) result.Add(t);
            }
            foreach (var child in go.transform.m_Children)
            {
                CollectInChildren(child.gameObject, includeInactive, result);
            }
        }

        // This object and all its descendants, parents first.
        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in transform.m_Children.ToArray())
            {
                foreach (var go in child.gameObject.SelfAndDescendants())
                {
                    yield return go;
                }
            }
        }

        // Live means: in a loaded scene, active in the hierarchy, not destroyed.
        internal bool IsLive => !m_Destroyed && !m_Dying && m_Scene != null && m_Scene.isLoaded && activeInHierarchy;
    }
}
