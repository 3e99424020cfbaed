/*
 * Base for framework components. Awake captures the current SynchronizationContext and calls the
 * subclass hook, and Start runs the async start hook with a token cancelled on destroy and reports
 * its outcome through InitializedTask. OnDestroy cancels that token before the subclass cleanup
 * runs. DataBag holds per-type values that descendants look up.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using UnityEngine;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// フレームワークのスクリプトの基底クラス（Awake/Start/OnDestroyの処理、データバッグ、メインスレッドのSynchronizationContextを持つ）
    /// </summary>
    public abstract class FrameworkElement : MonoBehaviour, IComposite
    {
        private readonly TaskCompletionSource<bool> _initialized = new TaskCompletionSource<bool>();
        private readonly CancellationTokenSource _cancelOnDestroy = new CancellationTokenSource();

        public IDictionary<Type, object> DataBag { get; } = new Dictionary<Type, object>();

        /// <summary>
        /// StartAsyncが終了したら完了する
        /// </summary>
        public Task InitializedTask => _initialized.Task;

        protected CancellationToken CancelOnDestroy => _cancelOnDestroy.Token;

        protected SynchronizationContext SynchronizationContext { get; private set; }

        private void Awake()
        {
            SynchronizationContext = SynchronizationContext.Current;
            AwakeInternal();
        }

        private async void Start()
        {
            try
            {
                await StartAsync(CancelOnDestroy);
                _initialized.TrySetResult(true);
            }
            catch (Exception ex)
            {
                // Any failure, including cancellation, faults InitializedTask. Rethrowing from the
                // async void method sends the exception to the SynchronizationContext that was
                // current when Start began.
                _initialized.TrySetException(ex);
                throw;
            }
        }

        private void OnDestroy()
        {
            // Cancelling first means async work tied to CancelOnDestroy is signalled before
            // subclasses release their resources.
            _cancelOnDestroy.Cancel();
            OnDestroyInternal();
        }

        protected virtual void AwakeInternal() { }

        protected virtual Task StartAsync(CancellationToken ct) => Task.CompletedTask;

        protected virtual void OnDestroyInternal() { }

        protected void FireAndForget(Task task) => task.FireAndForget();
    }
}
