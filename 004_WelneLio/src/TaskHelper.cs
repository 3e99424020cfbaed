using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace WelneLio
{
    /// <summary>
    /// Coroutines and frame waits as Tasks, run by a behaviour that the engine's frames drive.
    /// </summary>
    public static class TaskHelper
    {
        static TaskHelperBehaviour _runner;

        /// <summary>
        /// The behaviour that runs the coroutines: on a hidden object that survives scene loads, made when first needed.
        /// </summary>
        static TaskHelperBehaviour Runner
        {
            get
            {
                if (_runner == null)
                {
                    var go = new GameObject("[TaskHelper]");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    _runner = go.AddComponent<TaskHelperBehaviour>();
                }
                return _runner;
            }
        }

        /// <summary>
        /// Runs the coroutine; the task completes when it ends, and faults with what it throws.
        /// </summary>
        public static Task StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

        /// <summary>
        /// Runs the coroutine on owner (on the hidden runner when null): it stops when owner's object is destroyed.
        /// </summary>
        public static Task StartCoroutine(IEnumerator routine, MonoBehaviour owner)
        {
            var tcs = new TaskCompletionSource<bool>();
            (owner ?? Runner).StartCoroutine(Run(routine, tcs));
            return tcs.Task;
        }

        /// <summary>
        /// Completes after the given seconds of game time, counted by owner's coroutine.
        /// </summary>
        public static Task Delay(float seconds, MonoBehaviour owner) => StartCoroutine(WaitSeconds(seconds), owner);

        static IEnumerator WaitSeconds(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        /// <summary>
        /// Completes after the given number of frames.
        /// </summary>
        public static Task DelayFrame(int frameCount)
        {
            return StartCoroutine(WaitFrames(frameCount));
        }

        static IEnumerator WaitFrames(int frameCount)
        {
            for (var i = 0; i < frameCount; i++)
                yield return null;
        }

        // Steps the routine and the routines it yields, as the engine would, catching what they throw.
        static IEnumerator Run(IEnumerator routine, TaskCompletionSource<bool> tcs)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                    yield break;
                }

                if (!moved)
                {
                    stack.Pop();
                    continue;
                }

                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                yield return top.Current;
            }
            tcs.TrySetResult(true);
        }
    }

    /// <summary>
    /// The behaviour on which TaskHelper runs its coroutines.
    /// </summary>
    public class TaskHelperBehaviour : MonoBehaviour
    {
    }

    public static class AsyncOperationExtensions
    {
        /// <summary>
        /// Lets an AsyncOperation be awaited: it resumes when the engine's frames complete the operation.
        /// </summary>
        public static TaskAwaiter GetAwaiter(this AsyncOperation operation)
        {
            var tcs = new TaskCompletionSource<bool>();
            operation.completed += _ => tcs.TrySetResult(true);
            return ((Task)tcs.Task).GetAwaiter();
        }
    }
}
