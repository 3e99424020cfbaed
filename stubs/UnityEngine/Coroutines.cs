// Stand-in for Unity's engine (coroutines and yield instructions); not the real thing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yield it to wait until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_ResumeTime;

        internal Coroutine()
        {
        }
    }

    /// <summary>Resumes the coroutine once the given (simulated) seconds have passed.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>
    /// The coroutine scheduler. A coroutine runs at once up to its first yield; a yielded IEnumerator runs
    /// nested at once and its parent goes on when it ends; null and unknown values wait for the next frame;
    /// WaitForSeconds, AsyncOperation and Coroutine wait for their condition, checked after Update.
    /// </summary>
    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_Root = routine };
            c.m_Stack.Push(routine);
            s_All.Add(c);
            owner.m_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            c.m_Stack.Clear();
            s_All.Remove(c);
            c.m_Owner.m_Coroutines.Remove(c);
        }

        internal static void Clear()
        {
            s_All.Clear();
        }

        internal static void StepAll()
        {
            foreach (var c in s_All.ToArray())
            {
                if (c.m_Done) continue;
                if (!c.m_Owner.m_GameObject.IsLive)
                {
                    Stop(c);
                    continue;
                }
                if (IsReady(c)) Advance(c);
            }
        }

        private static bool IsReady(Coroutine c)
        {
            switch (c.m_Wait)
            {
                case Coroutine other:
                    return other.m_Done;
                case WaitForSeconds _:
                    return Time.frameCount > c.m_WaitFrame && Time.time >= c.m_ResumeTime - 1e-4f;
                case AsyncOperation operation:
                    return Time.frameCount > c.m_WaitFrame && operation.isDone;
                default:
                    return Time.frameCount > c.m_WaitFrame;
            }
        }

        private static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        Stop(c);
                        return;
                    }
                    continue;
                }

                var yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                c.m_Wait = yielded;
                c.m_WaitFrame = Time.frameCount;
                if (yielded is WaitForSeconds wait) c.m_ResumeTime = Time.time + wait.m_Seconds;
                return;
            }
        }
    }
}
