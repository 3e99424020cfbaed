// Stand-in for Unity's engine (AsyncOperation); not the real thing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// An operation that the frame loop completes on a later frame. A handler added to completed after
    /// the operation is done is called at once, as in Unity.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;

        internal AsyncOperation()
        {
        }

        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else m_Completed += value;
            }
            remove
            {
                m_Completed -= value;
            }
        }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            var handlers = m_Completed;
            m_Completed = null;
            if (handlers == null) return;
            foreach (Action<AsyncOperation> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // An operation that completes at the start of the next frame after doing its work.
        internal static T CompleteNextFrame<T>(T operation, Action work) where T : AsyncOperation
        {
            Engine.Schedule(() =>
            {
                try
                {
                    work?.Invoke();
                }
                finally
                {
                    operation.Complete();
                }
            });
            return operation;
        }
    }
}
