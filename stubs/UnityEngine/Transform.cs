// Stand-in for Unity's engine (Transform, RectTransform, Vector2); not the real thing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The place of a GameObject in the hierarchy (positions are not modelled).</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        protected Transform()
        {
        }

        public Transform parent => m_Parent;

        public Transform root
        {
            get
            {
                var t = this;
                while (!ReferenceEquals(t.m_Parent, null)) t = t.m_Parent;
                return t;
            }
        }

        /// <summary>
        /// Moves this object under parent (or to the root of its scene when null). The object and its
        /// children move into the parent's scene, and gain or lose activity with it.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (m_Destroyed) return;
            if (ReferenceEquals(parent, m_Parent)) return;
            for (var p = parent; !ReferenceEquals(p, null); p = p.m_Parent)
            {
                if (ReferenceEquals(p, this)) throw new InvalidOperationException("A transform can't be its own ancestor.");
            }
            Engine.Reparent(gameObject, parent);
        }

        /// <summary>Finds a descendant by a '/'-separated path of names.</summary>
        public Transform Find(string n)
        {
            if (n == null) throw new ArgumentNullException(nameof(n));
            var current = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                current = current.m_Children.FirstOrDefault(c => !c.m_Destroyed && c.name == part);
                if (ReferenceEquals(current, null)) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return m_Children.ToList().GetEnumerator();
        }

        // RectTransform takes a Transform's place: it keeps the links.
        internal void TakeLinksFrom(Transform other)
        {
            m_Parent = other.m_Parent;
            m_Children.AddRange(other.m_Children);
            foreach (var child in m_Children) child.m_Parent = this;
            if (!ReferenceEquals(m_Parent, null))
            {
                var index = m_Parent.m_Children.FindIndex(x => ReferenceEquals(x, other));
                m_Parent.m_Children[index] = this;
            }
            other.m_Children.Clear();
            other.m_Parent = null;
        }
    }

    /// <summary>Transform of UI elements. Changing its size sends OnRectTransformDimensionsChange to the object's scripts.</summary>
    public sealed class RectTransform : Transform
    {
        [SerializeField]
        private Vector2 m_SizeDelta;

        private RectTransform()
        {
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set
            {
                if (m_SizeDelta == value) return;
                m_SizeDelta = value;
                Engine.SendDimensionsChanged(gameObject);
            }
        }
    }

    public struct Vector2 : IEquatable<Vector2>
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);

        public static bool operator ==(Vector2 a, Vector2 b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2 a, Vector2 b)
        {
            return !(a == b);
        }

        public bool Equals(Vector2 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2 v && this == v;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return $"({x:F1}, {y:F1})";
        }
    }
}
