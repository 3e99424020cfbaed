// Stand-in for Unity's engine (Animator and its state machine); not the real thing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }

        public AnimatorControllerParameterType type { get; set; }
    }

    /// <summary>Information about the state an animator entered or left.</summary>
    public struct AnimatorStateInfo
    {
        private readonly string m_Name;
        private readonly float m_Length;

        internal AnimatorStateInfo(string name, float length)
        {
            m_Name = name;
            m_Length = length;
        }

        /// <summary>Whether the state is named so (short name, or "Base Layer." + name).</summary>
        public bool IsName(string name)
        {
            return m_Name != null && (name == m_Name || name == "Base Layer." + m_Name);
        }

        public float length => m_Length;
    }

    /// <summary>Script attached to an animator's state machine; the animator calls it when a state is entered and left.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    /// <summary>
    /// The state machine an Animator runs, built by the host: states with a length in seconds, each entered
    /// by the trigger of the same name; parameters; StateMachineBehaviour types on the (single) layer, of
    /// which each Animator gets its own instances.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<KeyValuePair<string, float>> m_States = new List<KeyValuePair<string, float>>();
        internal readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        internal readonly List<Type> m_BehaviourTypes = new List<Type>();

        /// <summary>Host: adds a state (and a trigger parameter of the same name, if missing).</summary>
        public void AddState(string stateName, float length)
        {
            m_States.Add(new KeyValuePair<string, float>(stateName, length));
            if (!m_Parameters.Any(x => x.name == stateName)) AddParameter(stateName, AnimatorControllerParameterType.Trigger);
        }

        /// <summary>Host: adds a parameter.</summary>
        public void AddParameter(string parameterName, AnimatorControllerParameterType type)
        {
            m_Parameters.Add(new AnimatorControllerParameter { name = parameterName, type = type });
        }

        /// <summary>Host: adds a StateMachineBehaviour to the layer; it is told of every state entered and left.</summary>
        public void AddBehaviour<T>() where T : StateMachineBehaviour
        {
            m_BehaviourTypes.Add(typeof(T));
        }
    }

    /// <summary>
    /// Runs its controller: a trigger set during a frame makes the animator enter the state of that name on a
    /// later frame (leaving the current one), and the state is left once its length has passed.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        [SerializeField]
        private RuntimeAnimatorController m_Controller;

        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        private readonly List<KeyValuePair<string, int>> m_Triggers = new List<KeyValuePair<string, int>>();
        private List<StateMachineBehaviour> m_Behaviours;
        private string m_State;
        private float m_StateLength;
        private float m_StateStart;

        private Animator()
        {
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                m_Values.Clear();
                m_Triggers.Clear();
                m_Behaviours = null;
                m_State = null;
            }
        }

        public AnimatorControllerParameter[] parameters =>
            m_Controller == null
                ? new AnimatorControllerParameter[0]
                : m_Controller.m_Parameters.Select(x => new AnimatorControllerParameter { name = x.name, type = x.type }).ToArray();

        public void SetTrigger(string name)
        {
            if (!CheckParameter(name, AnimatorControllerParameterType.Trigger)) return;
            if (!m_Triggers.Any(x => x.Key == name)) m_Triggers.Add(new KeyValuePair<string, int>(name, Time.frameCount));
        }

        public void SetInteger(string name, int value)
        {
            if (CheckParameter(name, AnimatorControllerParameterType.Int)) m_Values[name] = value;
        }

        /// <summary>This animator's first StateMachineBehaviour of the type.</summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            return Behaviours().OfType<T>().FirstOrDefault();
        }

        private bool CheckParameter(string name, AnimatorControllerParameterType type)
        {
            if (m_Controller != null && m_Controller.m_Parameters.Any(x => x.name == name && x.type == type)) return true;
            Debug.LogWarning($"Parameter '{name}' does not exist.");
            return false;
        }

        private List<StateMachineBehaviour> Behaviours()
        {
            if (m_Behaviours == null)
            {
                m_Behaviours = m_Controller == null
                    ? new List<StateMachineBehaviour>()
                    : m_Controller.m_BehaviourTypes.Select(t => (StateMachineBehaviour)Activator.CreateInstance(t, true)).ToList();
            }
            return m_Behaviours;
        }

        // Called by the frame loop after Update.
        internal void Step()
        {
            if (m_Controller == null) return;
            if (m_State != null && Time.time - m_StateStart >= m_StateLength - 1e-4f) ExitState();

            foreach (var trigger in m_Triggers.ToArray())
            {
                if (trigger.Value >= Time.frameCount) continue;
                var state = m_Controller.m_States.FirstOrDefault(x => x.Key == trigger.Key);
                if (state.Key == null) continue;
                m_Triggers.Remove(trigger);
                if (m_State != null) ExitState();
                m_State = state.Key;
                m_StateLength = state.Value;
                m_StateStart = Time.time;
                var info = new AnimatorStateInfo(m_State, m_StateLength);
                foreach (var behaviour in Behaviours().ToArray())
                {
                    Call(() => behaviour.OnStateEnter(this, info, 0));
                }
                break;
            }
        }

        private void ExitState()
        {
            var info = new AnimatorStateInfo(m_State, m_StateLength);
            m_State = null;
            foreach (var behaviour in Behaviours().ToArray())
            {
                Call(() => behaviour.OnStateExit(this, info, 0));
            }
        }

        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
