/*
 * Root-level base that adds a disposable group released on destruction and prefers the context of
 * a UnitySynchronizationContextUpdaterBehaviour on the same GameObject.
 */
using System.Reactive.Disposables;
using System.Threading;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// シーンのルートとなるスクリプト（UnitySynchronizationContextUpdaterBehaviourのSynchronizationContext上で動作する）
    /// </summary>
    public abstract class FrameworkRootElement : FrameworkElement
    {
        /// <summary>
        /// オブジェクト破棄時にDisposeされる
        /// </summary>
        protected CompositeDisposable Disposables { get; } = new CompositeDisposable();

        /// <summary>
        /// This hides the base property rather than overriding it, so code that reads it through a
        /// FrameworkElement reference still gets the context captured in Awake.
        /// </summary>
        protected new SynchronizationContext SynchronizationContext => GetComponent<UnitySynchronizationContextUpdaterBehaviour>()?.Context ?? base.SynchronizationContext;

        protected override void OnDestroyInternal()
        {
            Disposables.Dispose();
            base.OnDestroyInternal();
        }
    }
}
