using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// A script that shows a data context: setting one runs OnDataContextChanged and OnDataContextChangedAsync.
    /// </summary>
    public abstract class AsyncFrameworkElement : FrameworkElement
    {
        private CancellationTokenSource _dataContextCts;

        public object DataContext { get; private set; }

        /// <summary>
        /// Disposed when the data context is replaced or cleared, or the object destroyed.
        /// </summary>
        protected CompositeDisposable DataContextDisposables { get; private set; } = new CompositeDisposable();

        public Task SetDataContextAsync(object dataContext)
        {
            ClearDataContext();
            DataContext = dataContext;
            _dataContextCts = new CancellationTokenSource();
            OnDataContextChanged();
            return OnDataContextChangedAsync(_dataContextCts.Token);
        }

        protected virtual void OnDataContextChanged() { }

        /// <param name="ct">cancelled when the data context is replaced or cleared, or the object destroyed</param>
        protected virtual Task OnDataContextChangedAsync(CancellationToken ct) => Task.CompletedTask;

        internal void ClearDataContext()
        {
            _dataContextCts?.Cancel();
            DataContextDisposables.Dispose();
            DataContextDisposables = new CompositeDisposable();
            DataContext = null;
        }

        protected override void OnDestroyInternal()
        {
            ClearDataContext();
            base.OnDestroyInternal();
        }
    }
}
