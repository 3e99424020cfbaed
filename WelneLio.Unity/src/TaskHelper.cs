/*
 * Turns Unity coroutines, frame waits and AsyncOperation completion into awaitable Tasks.
 * StartCoroutine creates a completion source, starts Run on the given owner or on the shared
 * Runner, and returns the source's task, which Run later completes or faults. Delay and DelayFrame
 * wrap small wait routines in StartCoroutine, and the AsyncOperation awaiter completes its own
 * source from the operation's completed event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace WelneLio
{
    /// <summary>
    /// コルーチンとフレーム待ちをTaskとして扱う
    /// </summary>
    public static class TaskHelper
    {
        /// <summary>
        /// Unity's overloaded null check treats a destroyed runner as null, so Runner looks one up
        /// or builds it again.
        /// </summary>
        static TaskHelperBehaviour _runner;

        /// <summary>
        /// コルーチンを実行するビヘイビア。シーン上のものを使い、無ければシーンをまたいで残るオブジェクトを作る
        /// </summary>
        static TaskHelperBehaviour Runner
        {
            get
            {
                if (_runner == null)
                {
                    _runner = UnityEngine.Object.FindObjectOfType<TaskHelperBehaviour>();
                }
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
        /// コルーチンを実行し、終了で完了、例外で失敗するTaskを返す
        /// </summary>
        public static Task StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

        /// <summary>
        /// ownerでコルーチンを実行する（nullならRunner）。ownerが破棄されると止まる
        /// </summary>
        public static Task StartCoroutine(IEnumerator routine, MonoBehaviour owner)
        {
            // The bool value means nothing; only completion or failure matters. If the coroutine
            // is stopped before Run finishes, neither outcome is set on the task.
            var tcs = new TaskCompletionSource<bool>();
            (owner ?? Runner).StartCoroutine(Run(routine, tcs));
            return tcs.Task;
        }

        /// <summary>
        /// ownerのコルーチンで指定秒数待つ
        /// </summary>
        public static Task Delay(float seconds, MonoBehaviour owner) => StartCoroutine(WaitSeconds(seconds), owner);

        static IEnumerator WaitSeconds(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }

        /// <summary>
        /// 指定フレーム数待つ
        /// </summary>
        public static Task DelayFrame(int frameCount)
        {
            // A frameCount of 0 or less yields nothing, so the task is already complete on return,
            // because Unity advances a new coroutine to its first yield at once.
            return StartCoroutine(WaitFrames(frameCount));
        }

        static IEnumerator WaitFrames(int frameCount)
        {
            for (var i = 0; i < frameCount; i++)
                yield return null;
        }

        // 入れ子のコルーチンも順に進め、例外をTaskに渡す
        static IEnumerator Run(IEnumerator routine, TaskCompletionSource<bool> tcs)
        {
            // A yielded IEnumerator is pushed and advanced at once in the same frame, and only
            // other yielded values reach Unity. Example: outer yields inner, and inner yields null
            // twice, so Unity waits two frames and then outer resumes.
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
    /// TaskHelperがコルーチンを実行するビヘイビア
    /// </summary>
    public class TaskHelperBehaviour : MonoBehaviour
    {
    }

    public static class AsyncOperationExtensions
    {
        /// <summary>
        /// AsyncOperationをawaitできるようにする
        /// </summary>
        public static TaskAwaiter GetAwaiter(this AsyncOperation operation)
        {
            var tcs = new TaskCompletionSource<bool>();
            operation.completed += _ => tcs.TrySetResult(true);
            // Casting to Task picks the non-generic awaiter, so awaiting an AsyncOperation yields
            // no value.
            return ((Task)tcs.Task).GetAwaiter();
        }
    }
}
