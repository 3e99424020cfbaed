/*
 * Creates, shows and tracks the dialogs of one page: the data-context object's type name selects
 * the dialog prefab, which is placed under the page object or the main object. Every show passes
 * through ShowAsyncInternal, which raises DialogShowing, keeps the dialog in the shown list,
 * forwards the dialog's DataContextChanging, Loaded and Closing events to the group's subjects,
 * and in a finally block removes the dialog and raises DialogClosed. Callers can pass an immediate
 * token, which is combined with the page token and handed to the dialog, and an easing token,
 * whose cancellation starts CloseAsync instead. Typed overloads read the result from dialogs that
 * implement IDialogResult<T>. The extension class adds guards for a null group, callbacks for one
 * data context, and a variant that can finish as soon as closing starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using WelneLio.Resource;
using UnityEngine;
using UnityEngine.UI;

namespace TaskNavigation.Navigatables.Dialogs
{
    public class DialogGroup
    {
        /// <summary>
        /// Parent for dialogs whose options set IsMainModal to true; every other dialog goes under
        /// _pageObject unless the options give an explicit Parent.
        /// </summary>
        private GameObject _mainObject;
        private GameObject _pageObject;
        private IResourceProvider _resourceProvider;

        /// <summary>
        /// Page lifetime token, linked into every show's cancellation source, so ending the page
        /// cancels every dialog it shows.
        /// </summary>
        private CancellationToken _pageCt;

        private static readonly string[] ModelPostfixes = new [] { "DialogModel", "ContentModel", "ViewModel" };

        /// <summary>
        /// Strips the known model suffixes and appends "Dialog" to build the prefab name, e.g.
        /// "ShopViewModel" becomes "Shop" and then "ShopDialog". Replace removes every occurrence
        /// of a matched suffix, not just the trailing one.
        /// </summary>
        protected virtual string FilterName(string typeName)
        {
            foreach (var modelPostfix in ModelPostfixes)
            {
                if (typeName.EndsWith(modelPostfix)) typeName = typeName.Replace(modelPostfix, "");
            }

            return typeName + "Dialog";
        }

        #region events
        /// <summary>
        /// DialogShowing fires before the dialog joins _shownDialogs, and DialogClosed fires after
        /// it has left, so handlers of the closed event never see it in ShownDialogs.
        /// </summary>
        private Subject<DialogEventArgs> _dialogShowing = new Subject<DialogEventArgs>();
        private Subject<DialogEventArgs> _dialogDataContextChanging = new Subject<DialogEventArgs>();
        private Subject<DialogEventArgs> _dialogLoaded = new Subject<DialogEventArgs>();
        private Subject<DialogEventArgs> _dialogClosing = new Subject<DialogEventArgs>();
        private Subject<DialogEventArgs> _dialogClosed = new Subject<DialogEventArgs>();
        /// <summary>
        /// Dialogs between Showing and Closed; the list itself is the lock object for every add,
        /// remove and snapshot.
        /// </summary>
        private List<DialogBase> _shownDialogs = new List<DialogBase>();
        #endregion

        #region factory
        internal DialogGroup(GameObject mainObject, GameObject pageObject, IResourceProvider provider, CancellationToken pageCt)
        {
            _mainObject = mainObject;
            _pageObject = pageObject;
            _pageCt = pageCt;
            _resourceProvider = provider;
        }

        /// <summary>
        /// Only the runtime type of dataContext matters for picking the prefab, so a null
        /// dataContext throws here.
        /// </summary>
        private Task<DialogBase> CreateAsync(object dataContext, DialogCreationOptions? options = null) =>
            CreateAsyncInternal(dataContext.GetType(), options);

        private async Task<DialogBase> CreateAsyncInternal(Type dataContextType, DialogCreationOptions? options = null)
        {
            // Precedence is an explicit Parent, then _mainObject when IsMainModal is true, then
            // _pageObject; null options or a null IsMainModal choose the page.
            var parent = options?.Parent ?? GetParentObject(options?.IsMainModal);
            var filteredName = FilterName(dataContextType.Name);
            // Without options the dialog can be closed externally and uses animation pattern 0.
            var canCloseExternally = options?.CanCloseExternally ?? true;
            var dialogName = options?.DialogName;
            var animationPatternId = options?.AnimationPatternId ?? 0;

            var dialog = await DialogBase.CreateAsync<DialogBase>(parent, filteredName, canCloseExternally, _resourceProvider, dialogName, animationPatternId);
            // prefabがなかった時は、汎用エラーダイアログとして生成を試みる
            return dialog ?? await CommonDialog.CreateAsync(parent, canCloseExternally, _resourceProvider);
        }

        private GameObject GetParentObject(bool? mainModal)
        {
            return (mainModal ?? false) ? _mainObject : _pageObject;
        }
        #endregion

        public IObservable<DialogEventArgs> DialogShowing => _dialogShowing;
        public IObservable<DialogEventArgs> DialogDataContextChanging => _dialogDataContextChanging;
        public IObservable<DialogEventArgs> DialogLoaded => _dialogLoaded;
        public IObservable<DialogEventArgs> DialogClosing => _dialogClosing;
        public IObservable<DialogEventArgs> DialogClosed => _dialogClosed;
        internal IEnumerable<DialogBase> ShownDialogs => _shownDialogs;

        /// <summary>
        /// Takes a snapshot and clears the list under the lock, then closes outside it so each
        /// dialog's own close path can lock the list again without deadlock.
        /// </summary>
        public void CloseAll()
        {
            DialogBase[] toClose;
            lock (_shownDialogs)
            {
                toClose = _shownDialogs.ToArray();
                _shownDialogs.Clear();
            }

            // Each close runs unawaited, so CloseAll returns before any dialog has finished
            // closing.
            foreach (var dialog in toClose) dialog.CloseAsync().FireAndForget();
        }

        #region show
        private async Task ShowAsyncInternal(DialogBase d, object dataContext, CancellationToken immediateCt)
        {
            // Group stays set only while the show is running and is cleared in the finally block.
            d.Group = this;
            _dialogShowing.OnNext(new DialogEventArgs(d, dataContext));
            lock (_shownDialogs)
            {
                _shownDialogs.Add(d);
            }

            // One source stands for both the caller's immediate token and the page token; it is
            // cancelled in the finally block after the show ends.
            var cts = new[] { immediateCt, _pageCt }.ToCancellationTokenSourceOneWay();

            try
            {
                // These forwarding subscriptions live only while the dialog's ShowAsync runs and
                // are disposed before the finally block raises DialogClosed.
                using (d.DataContextChanging.Subscribe(_ => _dialogDataContextChanging.OnNext(new DialogEventArgs(d, dataContext))))
                using (d.Loaded.Subscribe(_ => _dialogLoaded.OnNext(new DialogEventArgs(d, dataContext))))
                using (d.Closing.Subscribe(_ => _dialogClosing.OnNext(new DialogEventArgs(d, dataContext))))
                {
                    await d.ShowAsync(dataContext, cts.Token);
                }
            }
            finally
            {
                // Cleanup runs whether the show completes, faults or is cancelled.
                cts.Cancel();
                lock (_shownDialogs)
                {
                    // After CloseAll this removal finds nothing, because the list was already
                    // cleared; List.Remove just returns false.
                    _shownDialogs.Remove(d);
                }

                _dialogClosed.OnNext(new DialogEventArgs(d, dataContext));
                d.Group = null;
            }
        }
        /// <summary>
        /// The typed result is read from the dialog through GetResult&lt;T&gt; only after the
        /// untyped show succeeds; a dialog without IDialogResult&lt;T&gt; yields default(T).
        /// </summary>
        private Task<T> ShowAsyncInternal<T>(DialogBase d, object dataContext, CancellationToken immediateCt) =>
            ShowAsyncInternal(d, dataContext, immediateCt).OnSuccess(() => d.GetResult<T>());
        #endregion

        #region dataContext
        internal Task ShowAsync(object dataContext, DialogCreationOptions? options = null) => 
            ShowAsync(dataContext, CancellationToken.None, options);

        internal Task ShowAsync(object dataContext, CancellationToken immediateCt, DialogCreationOptions? options = null) =>
            ShowAsync(dataContext, immediateCt, CancellationToken.None, options);

        /// <summary>
        /// Creation finishes before the easing registration, so cancelling easingCt while the
        /// prefab is still loading has no effect until the show starts.
        /// </summary>
        internal async Task ShowAsync(object dataContext, CancellationToken immediateCt, CancellationToken easingCt, DialogCreationOptions? options = null)
        {
            var d = await CreateAsync(dataContext, options);
            // Disposing the registration when the show ends stops a later cancellation of easingCt
            // from closing a finished dialog.
            using (Register(easingCt, d))
            {
                await ShowAsyncInternal(d, dataContext, immediateCt);
            }
        }

        /// <summary>
        /// The bundle is split into its Immediate and Easing tokens.
        /// </summary>
        internal Task ShowAsync(object dataContext, CancellationTokenBundle<DialogCloseMode> ct, DialogCreationOptions? options = null) =>
            ShowAsync(dataContext, ct[DialogCloseMode.Immediate], ct[DialogCloseMode.Easing], options);
        #endregion

        #region string
        internal Task<bool> ShowAsync(string title, string description, CommonDialogMode mode = CommonDialogMode.Ok, DialogCreationOptions? options = null, IEnumerable<string> buttonLabels = null, TextAlignment alignment = TextAlignment.Left) =>
            ShowAsync(title, description, CancellationToken.None, mode, options, buttonLabels, alignment);

        internal Task<bool> ShowAsync(string title, string description, CancellationToken immediateCt, CommonDialogMode mode = CommonDialogMode.Ok, DialogCreationOptions? options = null, IEnumerable<string> buttonLabels = null, TextAlignment alignment = TextAlignment.Left)
        {
            // Text dialogs are shown as a generic common-dialog model and return a bool result.
            var model = CommonDialog.CreateCommonDialogModel(title, description, mode, buttonLabels, alignment);
            return ShowAsync<bool>(model, immediateCt, options);
        }
        #endregion

        #region dataContext with result
        internal Task<T> ShowAsync<T>(object dataContext, DialogCreationOptions? options = null) =>
            ShowAsync<T>(dataContext, CancellationToken.None, options);

        internal Task<T> ShowAsync<T>(object dataContext, CancellationToken immediateCt, DialogCreationOptions? options = null) =>
            ShowAsync<T>(dataContext, immediateCt, CancellationToken.None, options);
        
        /// <summary>
        /// Same flow as the untyped overload, but the awaited value is the dialog's result.
        /// </summary>
        internal async Task<T> ShowAsync<T>(object dataContext, CancellationToken immediateCt, CancellationToken easingCt, DialogCreationOptions? options = null)
        {
            var d = await CreateAsync(dataContext, options);
            using (Register(easingCt, d))
            {
                return await ShowAsyncInternal<T>(d, dataContext, immediateCt);
            }
        }

        /// <summary>
        /// Returns a no-op disposable for CancellationToken.None; otherwise cancelling easingCt
        /// starts an unawaited CloseAsync on the dialog, a softer close than cancelling the
        /// immediate token passed into ShowAsync.
        /// </summary>
        private static IDisposable Register(CancellationToken easingCt, DialogBase d)
        {
            return easingCt != CancellationToken.None ? easingCt.Register(() => d.CloseAsync().FireAndForget()) : Disposable.Empty;
        }

        internal Task<T> ShowAsync<T>(object dataContext, CancellationTokenBundle<DialogCloseMode> ct, DialogCreationOptions? options = null) =>
            ShowAsync<T>(dataContext, ct[DialogCloseMode.Immediate], ct[DialogCloseMode.Easing], options);
        #endregion
    }

    public static class DialogGroupExtensions
    {
        /// <summary>
        /// Falls back to default(T) when the dialog does not carry a result of exactly this type,
        /// e.g. 0 for ShowAsync&lt;int&gt; on a dialog without IDialogResult&lt;int&gt;.
        /// </summary>
        public static T GetResult<T>(this DialogBase d) 
        {
            var dr = d as IDialogResult<T>;
            return dr != null ? dr.Result : default(T);
        }
        #region Unsafe
        /// <summary>
        /// Each guarded overload returns a failed task instead of throwing when the group is null;
        /// awaiting it throws TaskCanceledException.
        /// </summary>
        public static Task ShowAsync(this DialogGroup group, object dataContext, DialogCreationOptions? options = null)
        {
            if (group == null)
                return Task.FromException(new TaskCanceledException());

            return group.ShowAsync(dataContext, options);
        }
        public static Task ShowAsync(this DialogGroup group, object dataContext, CancellationToken immediateCt, DialogCreationOptions? options = null)
        {
            if (group == null)
                return Task.FromException(new TaskCanceledException());

            return group.ShowAsync(dataContext, immediateCt, options);
        }

        public static Task ShowAsync(this DialogGroup group, object dataContext, CancellationToken immediateCt, CancellationToken easingCt, DialogCreationOptions? options = null)
        {
            if (group == null)
                return Task.FromException(new TaskCanceledException());

            return group.ShowAsync(dataContext, immediateCt, easingCt, options);
        }

        public static Task ShowAsync(this DialogGroup group, object dataContext, CancellationTokenBundle<DialogCloseMode> ct, DialogCreationOptions? options = null)
        {
            if (group == null)
                return Task.FromException(new TaskCanceledException());

            return group.ShowAsync(dataContext, ct, options);
        }

        public static Task<bool> ShowAsync(this DialogGroup group, string title, string description, CommonDialogMode mode, DialogCreationOptions? options = null, IEnumerable<string> buttonLabels = null, TextAlignment alignment = TextAlignment.Left)
        {
            if (group == null)
                return Task.FromException<bool>(new TaskCanceledException());

            return group.ShowAsync(title, description, mode, options, buttonLabels, alignment);
        }
        /// <summary>
        /// A description-only call shows the dialog with an empty title.
        /// </summary>
        public static Task<bool> ShowAsync(this DialogGroup group, string description, CommonDialogMode mode, DialogCreationOptions? options = null, IEnumerable<string> buttonLabels = null, TextAlignment alignment = TextAlignment.Left)
        {
            if (group == null)
                return Task.FromException<bool>(new TaskCanceledException());

            return group.ShowAsync(string.Empty, description, mode, options, buttonLabels, alignment);
        }
        public static Task<bool> ShowAsync(this DialogGroup group, string title, string description, DialogCreationOptions? options = null, IEnumerable<string> buttonLabels = null, TextAlignment alignment = TextAlignment.Left)
        {
            if (group == null)
                return Task.FromException<bool>(new TaskCanceledException());

            return group.ShowAsync(title, description, CommonDialogMode.Ok, options, buttonLabels, alignment);
        }
        public static Task<bool> ShowAsync(this DialogGroup group, string description, DialogCreationOptions? options = null, IEnumerable<string> buttonLabels = null, TextAlignment alignment = TextAlignment.Left)
        {
            if (group == null)
                return Task.FromException<bool>(new TaskCanceledException());

            return group.ShowAsync("", description, CommonDialogMode.Ok, options, buttonLabels, alignment);
        }
        public static Task<bool> ShowAsync(this DialogGroup group, string title, string description, CancellationToken immediateCt, CommonDialogMode mode = CommonDialogMode.Ok, DialogCreationOptions? options = null, IEnumerable<string> buttonLabels = null, TextAlignment alignment = TextAlignment.Left)
        {
            if (group == null)
                return Task.FromException<bool>(new TaskCanceledException());

            return group.ShowAsync(title, description, immediateCt, mode, options, buttonLabels, alignment);
        }
        #endregion

        public static Task<T> ShowAsync<T>(this DialogGroup group, object dataContext, DialogCreationOptions? options = null)
        {
            if (group == null)
                return Task.FromException<T>(new TaskCanceledException());

            return group.ShowAsync<T>(dataContext, options);
        }

        public static Task<T> ShowAsync<T>(this DialogGroup group, object dataContext, CancellationToken immediateCt, DialogCreationOptions? options = null)
        {
            if (group == null)
                return Task.FromException<T>(new TaskCanceledException());

            return group.ShowAsync<T>(dataContext, immediateCt, options);
        }

        public static Task<T> ShowAsync<T>(this DialogGroup group, object dataContext, CancellationToken immediateCt, CancellationToken easingCt, DialogCreationOptions? options = null)
        {
            if (group == null)
                return Task.FromException<T>(new TaskCanceledException());

            return group.ShowAsync<T>(dataContext, immediateCt, easingCt, options);
        }

        public static Task<T> ShowAsync<T>(this DialogGroup group, object dataContext, CancellationTokenBundle<DialogCloseMode> ct, DialogCreationOptions? options = null)
        {
            if (group == null)
                return Task.FromException<T>(new TaskCanceledException());

            return group.ShowAsync<T>(dataContext, ct, options);
        }

        /// <summary>
        /// The disposable is disposed when the dialog with this view model starts closing; the
        /// result passed to the callback is ignored.
        /// </summary>
        public static Task<T> ShowDialogAsync<T>(this DialogGroup dg, object vm, IDisposable onClosingDisposable, CancellationToken immediateCt, DialogCreationOptions? options = null)
        {
            return dg.ShowDialogAsync<T>(vm, null, t => onClosingDisposable.Dispose(), immediateCt, options);
        }

        /// <summary>
        /// The callbacks match events by reference equality with vm, so other dialogs in the same
        /// group do not trigger them. Both subscriptions are made before the show starts and are
        /// removed after it ends.
        /// </summary>
        public static async Task<T> ShowDialogAsync<T>(this DialogGroup dg, object vm, Action onDataContextChanging, Action<T> onClosing, CancellationToken immediateCt, DialogCreationOptions? options = null)
        {
            using (dg.DialogDataContextChanging.Subscribe(x =>
            {
                if (onDataContextChanging != null && x.DataContext == vm) onDataContextChanging();
            }))
            using (dg.DialogClosing.Subscribe(x =>
            {
                // The result is read at closing time, so it must already be set when the dialog
                // starts to close.
                if (onClosing != null && x.DataContext == vm) onClosing(x.Dialog.GetResult<T>());
            }))
            {
                return await dg.ShowAsync<T>(vm, immediateCt, options);
            }
        }

        /// <summary>
        /// Uses Null as the result type when the caller needs no value.
        /// </summary>
        public static Task ShowAsync(this DialogGroup group, object dataContext, CancellationToken immediateCt, int millisecondsDelay, DialogCreationOptions? options = null)
        {
            return ShowAsync<Null>(group, dataContext, immediateCt, millisecondsDelay, options);
        }

        /// <summary>
        /// The returned task can complete before the dialog has fully closed: it takes the closing
        /// result, delayed by millisecondsDelay when positive, or the final show outcome, whichever
        /// arrives first. With a delay of 300 it completes 300 ms after closing begins, unless the
        /// whole show ends sooner.
        /// </summary>
        public static Task<T> ShowAsync<T>(this DialogGroup group, object dataContext, CancellationToken immediateCt, int millisecondsDelay, DialogCreationOptions? options = null)
        {
            if (group == null)
                return Task.FromException<T>(new TaskCanceledException());

            // Every completion path uses a TrySet method, so only the first closing, delayed or
            // final outcome counts and later ones are ignored.
            var tcs = new TaskCompletionSource<T>();
            Action<T> onClosing = res =>
            {
                if (millisecondsDelay > 0)
                    Task.Delay(millisecondsDelay, immediateCt).Fire(_ => tcs.TrySetResult(res));
                else 
                    tcs.TrySetResult(res);
            };

            // The continuation runs synchronously and passes a fault or cancellation of the show
            // on to tcs.
            group.ShowDialogAsync(dataContext, null, onClosing, immediateCt, options).ContinueWith(showTask =>
            {
                if (showTask.IsFaulted) tcs.TrySetException(showTask.Exception); 
                else if (showTask.IsCanceled) tcs.TrySetCanceled();
                else tcs.TrySetResult(showTask.Result);
            }, TaskContinuationOptions.ExecuteSynchronously).FireAndForget();

            return tcs.Task;
        }
    }
}
