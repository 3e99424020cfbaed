// Stand-in for Unity's engine (SerializeField, RequireComponent); not the real thing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Marks a non-public field that the serializer (and Instantiate) copies.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>AddComponent adds the named components first when they are missing.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        // Required types of a component type, base classes' requirements first.
        internal static IEnumerable<Type> RequiredTypes(Type componentType)
        {
            var chain = new List<Type>();
            for (var t = componentType; t != null && t != typeof(Component); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (var t in chain)
            {
                foreach (RequireComponent attribute in t.GetCustomAttributes(typeof(RequireComponent), false))
                {
                    yield return attribute.m_Type0;
                }
            }
        }
    }
}
