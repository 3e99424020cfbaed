using System.Reactive.Disposables;
using System.Threading;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// The root script of a scene: it runs on the SynchronizationContext of its UnitySynchronizationContextUpdaterBehaviour.
    /// </summary>
    public abstract class FrameworkRootElement : FrameworkElement
    {
        /// <summary>
        /// Disposed when the object is destroyed.
        /// </summary>
        protected CompositeDisposable Disposables { get; } = new CompositeDisposable();

        protected new SynchronizationContext SynchronizationContext => GetComponent<UnitySynchronizationContextUpdaterBehaviour>()?.Context ?? base.SynchronizationContext;

        protected override void OnDestroyInternal()
        {
            Disposables.Dispose();
            base.OnDestroyInternal();
        }
    }
}
