// Stand-in for Unity's engine (the serializer's part in Instantiate); not the real thing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate: copies a GameObject hierarchy with its components. New components are constructed (so
    /// their field initialisers run) and get the serialized fields of the originals (public or [SerializeField]
    /// fields of serializable types); references to objects inside the copied hierarchy are remapped to the
    /// copies, references to anything else (assets, other objects) are kept.
    /// </summary>
    internal static class Serializer
    {
        private const int MaxDepth = 7;

        private static readonly MethodInfo s_MemberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Instantiate(Object original, Transform parent)
        {
            switch (original)
            {
                case GameObject go:
                    return CloneHierarchy(go, parent, out _);
                case Component component:
                    CloneHierarchy(component.gameObject, parent, out var map);
                    return map[component];
                default:
                    // Any original that is not a GameObject or component is shallow-copied here,
                    // so its reference-type fields are shared with the original; Unity's
                    // Instantiate copies the serialized data of such an object instead.
                    var copy = (Object)s_MemberwiseClone.Invoke(original, null);
                    copy.name = original.name + "(Clone)";
                    return copy;
            }
        }

        private static GameObject CloneHierarchy(GameObject original, Transform parent, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var root = CloneObjects(original, map);
            root.name = original.name + "(Clone)";

            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component source) CopyFields(source, pair.Value, source.GetType(), typeof(Component), map, 0);
            }

            var target = ReferenceEquals(parent, null) ? Engine.CreationTarget() : parent.gameObject.m_Scene ?? Engine.AssetSpace;
            var scene = target == Engine.AssetSpace ? null : target;
            foreach (var go in root.SelfAndDescendants()) go.m_Scene = scene;
            if (ReferenceEquals(parent, null))
            {
                Engine.PlaceRoot(root, target);
            }
            else
            {
                root.transform.m_Parent = parent;
                parent.m_Children.Add(root.transform);
            }

            foreach (var go in root.SelfAndDescendants())
            {
                foreach (var c in go.m_Components) Engine.Register(c);
            }
            Engine.RefreshHierarchy(root);
            return root;
        }

        // Copies the objects and components (without field values), linking the copied hierarchy.
        private static GameObject CloneObjects(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, true) { m_ActiveSelf = original.m_ActiveSelf };
            map[original] = copy;
            foreach (var component in original.m_Components)
            {
                if (component.m_Destroyed) continue;
                var c = (Component)Activator.CreateInstance(component.GetType(), true);
                c.m_GameObject = copy;
                copy.m_Components.Add(c);
                map[component] = c;
            }
            foreach (var child in original.transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                var childCopy = CloneObjects(child.gameObject, map);
                childCopy.transform.m_Parent = copy.transform;
                copy.transform.m_Children.Add(childCopy.transform);
            }
            return copy;
        }

        internal static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsNotSerialized) return false;
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static void CopyFields(object source, object destination, Type type, Type stopAt, Dictionary<Object, Object> map, int depth)
        {
            for (var t = type; t != null && t != stopAt; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(field) || !IsSerializableType(field.FieldType)) continue;
                    field.SetValue(destination, CopyValue(field.GetValue(source), map, depth));
                }
            }
        }

        private static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(type.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsGenericType) return false;
            return type.IsSerializable && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null value stays null in this stub; Unity's serializer does not keep null for
            // fields of custom serializable classes, arrays or lists, and gives a new instance or
            // an empty collection instead.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType) return value;
            // Nesting stops at seven levels here and the deeper value becomes null; Unity's
            // serializer stops at a depth of ten.
            if (depth >= MaxDepth) return null;
            if (value is Array array)
            {
                var element = type.GetElementType();
                var copy = Array.CreateInstance(element, array.Length);
                for (var i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            var instance = Activator.CreateInstance(type, true);
            CopyFields(value, instance, type, typeof(object), map, depth + 1);
            return instance;
        }
    }
}
