/*
 * Base for components that show one data object at a time. Setting a new object first clears the
 * old one by cancelling its token and disposing its disposables. It then stores the new object,
 * calls the synchronous hook and returns the asynchronous hook's task with a fresh token, and
 * destruction clears in the same way.
 */
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// DataContextを表示するスクリプトの基底クラス（設定時にOnDataContextChanged/OnDataContextChangedAsyncを呼ぶ）
    /// </summary>
    public abstract class AsyncFrameworkElement : FrameworkElement
    {
        private CancellationTokenSource _dataContextCts;

        public object DataContext { get; private set; }

        /// <summary>
        /// DataContextの差し替え・クリア時、またはオブジェクト破棄時にDisposeされる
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

        /// <param name="ct">DataContextの差し替え・クリア時、またはオブジェクト破棄時にキャンセルされる</param>
        protected virtual Task OnDataContextChangedAsync(CancellationToken ct) => Task.CompletedTask;

        internal void ClearDataContext()
        {
            _dataContextCts?.Cancel();
            // A disposed CompositeDisposable disposes anything added to it later, so a fresh one
            // replaces it for the next data object.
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
