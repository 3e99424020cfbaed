// Stand-in for Unity's engine (UnityEngine.Object); not the real thing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. Like Unity, a destroyed object compares equal to null
    /// and converts to false, while the C# reference itself stays non-null.
    /// </summary>
    public class Object
    {
        private string m_Name = "";

        internal bool m_Destroyed;

        // Set while OnDisable/OnDestroy run for an object being destroyed.
        internal bool m_Dying;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value ?? ""; }
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object x, Object y)
        {
            var xNull = IsNull(x);
            var yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            if (other == null) return m_Destroyed;
            var o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return $"{name} ({GetType().FullName})";
        }

        /// <summary>Destroys the object at the end of the current frame (or of the next frame when called between frames).</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj);
        }

        /// <summary>Destroys the object at once.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        /// <summary>Keeps the object's root alive across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            Engine.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Serializer.Instantiate(original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        /// <summary>First object of the type on an active GameObject in a loaded scene.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return Engine.FindObjectsOfType(type).FirstOrDefault();
        }
    }

    /// <summary>Data object that is not attached to a GameObject.</summary>
    public class ScriptableObject : Object
    {
    }
}
