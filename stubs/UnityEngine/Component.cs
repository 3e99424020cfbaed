// Stand-in for Unity's engine (Component, Behaviour, MonoBehaviour); not the real thing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        public override string name
        {
            get { return m_GameObject != null ? m_GameObject.name : base.name; }
            set
            {
                if (m_GameObject != null) m_GameObject.name = value;
                else base.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    /// <summary>A component that can be enabled or disabled.</summary>
    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        public bool enabled => m_Enabled;

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.IsLive;
    }

    /// <summary>
    /// Base of scripts. The engine calls the messages Awake, OnEnable, Start, Update, OnDisable, OnDestroy
    /// (and OnRectTransformDimensionsChange) by reflection, whatever their access modifier, as Unity does.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        // Message bookkeeping of the engine.
        internal bool m_Awoken;
        internal bool m_OnEnableCalled;
        internal bool m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        /// <summary>Starts a coroutine: runs it now up to its first yield, then on later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.IsLive)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in m_Coroutines.ToArray())
            {
                Coroutines.Stop(c);
            }
        }
    }
}
