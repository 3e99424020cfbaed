/*
 * Base for animated dialogs, from prefab loading through to destruction. CreateAsync loads a
 * prefab, either from the provider or from Resources under "Dialogs/", instantiates it, names it
 * and sets an animator pattern. ShowAsync fades the background in and applies the data context
 * while a loading indicator shows. It then enables input, raises Loaded and waits until the dialog
 * closes. Close fades out before destroying the object and raising Closed, while CloseImmediately
 * skips the fade. The IsClosing and IsClosed flags stop a second close, and the NavigationToken
 * stored by ShowAsync cancels the waits and animations.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using WelneLio;
using WelneLio.Resource;
using WelneLio.Support.Unity;
using WelneLio.Timeline;
using WelneLio.UI.Controls;
using SystemAsync;
using UniRx.Triggers;
using UnityEngine;

namespace TaskNavigation.Navigatables.Dialogs
{
    public abstract class DialogBase : NavigatableViewBase
    {
        private readonly Subject<Null> _dataContextChanging = new Subject<Null>();
        private readonly Subject<Null> _loaded = new Subject<Null>();
        private readonly Subject<Null> _closing = new Subject<Null>();
        private readonly Subject<Null> _closed = new Subject<Null>();
        /// <summary>
        /// The CanvasGroup on this object, fetched in AwakeInternal. Its alpha is the background
        /// fade, and interactable is turned on after loading and off at Close.
        /// </summary>
        private CanvasGroup _backgroundCanvasGroup;

        /// <summary>
        ///     ダイアログのライフタイムを管理するグループ。
        ///     dependLifetimeで指定したダイアログが閉じた場合に自分を閉じたい、みたいな時などに利用する。
        /// </summary>
        public DialogGroup Group { get; internal set; }

        public string Name { get; private set; }

        /// <summary>
        ///     外部から閉じることができるか。
        /// </summary>
        public bool CanCloseExternally { get; protected set; }

        /// <summary>
        ///     ダイアログの表示データが更新される際に放たれる。
        /// </summary>
        internal IObservable<Null> DataContextChanging => this._dataContextChanging;

        /// <summary>
        ///     ダイアログが表示されユーザー操作可能になったら放たれる。
        /// </summary>
        internal IObservable<Null> Loaded => _loaded;

        /// <summary>
        ///     ダイアログが閉じられる(Close()された)場合に放たれる。
        ///     dependLifetimeで指定したダイアログが閉じてキャンセルされた場合はこれは放たれない。
        /// </summary>
        public IObservable<Null> Closing => this._closing;

        /// <summary>
        ///     Closingの後にダイアログのアニメーションが終了すると放たれる。キャンセルされた場合は放たれない。
        /// </summary>
        public IObservable<Null> Closed => this._closed;

        /// <summary>
        ///     ダイアログを閉じる。
        /// </summary>
        protected void Close()
        {
            if (this.IsClosed || this.IsClosing) return; // 閉じてる最中にもう一回呼ばれたら閉じない

            // Input is cut off at once, so nothing in the dialog reacts to clicks during the
            // fade-out.
            this._backgroundCanvasGroup.interactable = false;
            this.StartClosing();

            // Close returns before the fade ends. OnClosed, which destroys the object and raises
            // Closed, runs only after FadeBackgroundAsync completes.
            this.FadeBackgroundAsync(false)
                .Then(_ => this.OnClosed())
                .FireAndForget();
        }

        protected void CloseImmediately()
        {
            // This path has no fade. OnClosed is handed to SynchronizationContext through
            // PostIfNotCurrent.
            this.StartClosing();
            this.SynchronizationContext.PostIfNotCurrent(this.OnClosed);
        }

        private void StartClosing()
        {
            this.IsClosing = true;
            this._closing.OnNext(null);
        }

        private void OnClosed()
        {
            // Unity's overloaded equality makes this false once the object is destroyed, so
            // Destroy is skipped. IsClosed and Closed are still set either way.
            if (this != null)
                Destroy(this.gameObject);

            this.IsClosed = true;
            this._closed.OnNext(null); // ダイアログ閉じたことをNavigation.Controllerに通知
        }

        internal bool IsLoaded { get; set; }

        private bool IsClosing { get; set; }

        public bool IsClosed { get; private set; }

        /// <summary>
        ///     ダイアログを作る
        /// </summary>
        /// <param name="parent">親</param>
        /// <param name="prefabName">ダイアログprefab名</param>
        /// <param name="provider">リソースプロバイダ</param>
        /// <param name="dialogName">ダイアログ識別名</param>
        /// <typeparam name="TDialog">ダイアログ型</typeparam>
        /// <returns>ダイアログ</returns>
        internal static async Task<TDialog> CreateAsync<TDialog>(GameObject parent, string prefabName, bool canCloseExternally, IResourceProvider provider, string dialogName = null, int patternId = 0)
            where TDialog : DialogBase
        {
            GameObject prefab;
            // Without a provider, the prefab comes from Resources, e.g. prefabName "Confirm" loads
            // "Dialogs/Confirm".
            if (provider != null)
                prefab = await provider.LoadAsync<GameObject>(prefabName);
            else
                prefab = Resources.Load<GameObject>("Dialogs/" + prefabName);

            // A missing prefab returns null instead of throwing, so callers must handle a null
            // dialog.
            if (prefab == null) return null;

            var dialog = prefab.Create<TDialog>(parent);
            var rt = (RectTransform) dialog.transform;
            // A zero sizeDelta makes the rect exactly the area spanned by its anchors.
            rt.sizeDelta = Vector2.zero;

            dialog.Name = dialogName ?? prefabName;
            dialog.CanCloseExternally = canCloseExternally;

            var animator = dialog.GetComponent<Animator>();
            if (animator != null)
            {
                // The pattern id is set only when the animator has a parameter whose name contains
                // "PatternId". Otherwise it is left at the animator's default.
                var hasParam = animator.parameters.Where(x => x.name.Contains("PatternId")).Any();
                if (hasParam) animator.SetInteger("PatternId", patternId);
            }

            return dialog;
        }

        internal Task ShowAsync(object dataContext, System.Threading.CancellationToken ct)
        {
            // The token is kept for later fades and for CloseAsync, which use it instead of a
            // passed token.
            this.NavigationToken = ct;
            return this.ShowAsyncInternal(dataContext, ct);
        }

        private async Task ShowAsyncInternal(object dataContext, System.Threading.CancellationToken ct)
        {
            Exception exception = null;
            try
            {
                var loading = this.CreateLoadingObject();
                if (this.HasFadeIn)
                {
                    // With HasFadeIn, the steps run in order: background fade, then data context,
                    // then waiting until either Closed or ForegroundFadedIn fires.
                    await this.FadeBackgroundAsync(fadeIn: true);
                    this._dataContextChanging.OnNext(null); // fireInBackgroundっぽく。
                    await this.SetDataContextAsync(dataContext);
                    DeleteLoadingObject(ct, loading);

                    if (this.IsClosed || this.IsClosing) return;

                    // アニメーションを待つDialogはfadeinが完了したら表示終了とみなす
                    await Task.WhenAny(this.Closed.ToFirstTask(ct, isExceptionCanceled: false), ForegroundFadedIn.ToFirstTask(ct, isExceptionCanceled: false));
                }
                else
                {
                    this._dataContextChanging.OnNext(null); // fireInBackgroundっぽく。
                    // Here the fade and the data context run at the same time. The outer await
                    // unwraps the winning task, so an exception from WhenAll is rethrown. If
                    // Closed wins first, the guard below returns.
                    await await Task.WhenAny(
                        this.Closed.ToFirstTask(ct, isExceptionCanceled: false),
                        Task.WhenAll(
                            this.FadeBackgroundAsync(fadeIn: true),
                            this.SetDataContextAsync(dataContext)));
                    DeleteLoadingObject(ct, loading);
                }

                // A dialog closed while it was showing returns early, so it never becomes
                // interactable or raises Loaded.
                if (this.IsClosed || this.IsClosing) return;

                // ダイアログが表示され終わったらダイアログをタップしてもダイアログを閉じないように
                _backgroundCanvasGroup.interactable = true;
                this.IsLoaded = true;
                this._loaded.OnNext(null);
            }
            catch (Exception ex)
            {
                // Any failure while showing closes the dialog without a fade before the exception
                // is rethrown.
                if (!this.IsClosed) this.CloseImmediately();
                exception = ex;
            }

            if (exception != null) throw exception; // TryCatchの中では投げられないので

            try
            {
                // The show task completes only when the dialog has closed. If ct is cancelled
                // first, the dialog is closed immediately and the cancellation is rethrown.
                await this.Closed.ToFirstTask(ct, isExceptionCanceled: false);
            }
            catch (OperationCanceledException ex)
            {
                if (!this.IsClosed) this.CloseImmediately();
                exception = ex;
            }

            if (exception != null) throw exception; // TryCatchの中では投げられないので
        }

        internal Task CloseAsync()
        {
            // An already closed dialog completes at once. Otherwise the task completes when Closed
            // fires or NavigationToken is cancelled.
            if (this.IsClosed) return Task.CompletedTask;

            this.Close();
            return this.Closed.ToFirstTask(this.NavigationToken, isExceptionCanceled: false);
        }

        private Animator CreateLoadingObject()
        {
            // The loading indicator is made only when the prefab has a "Container/Loading" child.
            // Its prefab comes from Resources at "Controls/DialogLoading".
            var loadingPanel = this.transform.Find("Container/Loading");
            if (loadingPanel == null) return null;

            var prefab = Resources.Load<GameObject>("Controls/DialogLoading");
            return prefab.Create<Animator>(loadingPanel.gameObject);
        }

        private static void DeleteLoadingObject(System.Threading.CancellationToken ct, Animator loading)
        {
            if (loading == null) return;

            var triggerName = "Hide";

            // The loading object is destroyed only after its animator leaves a state named "Hide",
            // so the hide animation can play. The loading animator needs an
            // ObservableStateMachineTrigger, and the result is not awaited.
            loading.SetTrigger(triggerName);
            var state = loading.GetBehaviour<ObservableStateMachineTrigger>();

            state.OnStateExitAsObservable()
                 .Where(x => x.StateInfo.IsName(triggerName))
                 .ToFirstTask(ct, isExceptionCanceled: false)
                 .Fire(
                    _ =>
                    {
                        if (loading != null)
                            Destroy(loading.gameObject);
                    });
        }

        private async Task FadeBackgroundAsync(bool fadeIn)
        {
            var animator = this.Animator;
            if (animator != null)
            {
                var triggerName = fadeIn ? "BackgroundFadeIn" : "BackgroundFadeOut";

                var state = animator.GetBehaviour<ObservableStateMachineTrigger>();
                // The task subscribes before SetTrigger, so the state-enter event cannot be
                // missed. Once the state is entered, the code waits the state's length before
                // fading the canvas.
                var tEnter = state.OnStateEnterAsObservable()
                               .Where(x => x.StateInfo.IsName(triggerName))
                               .ToFirstTask(this.NavigationToken, isExceptionCanceled: false);

                animator.SetTrigger(triggerName);

                var info = await tEnter;
                await TaskHelper.Delay(info.StateInfo.length, this);
            }

            await this.FadeBackgroundCanvasAsync(fadeIn);
        }

        private Task FadeBackgroundCanvasAsync(bool fadeIn)
        {
            // With the token cancelled, the canvas fade is skipped and alpha keeps its current
            // value.
            if (this.NavigationToken.IsCancellationRequested) return Task.CompletedTask;

            float begin, end, duration;
            if (fadeIn)
            {
                begin = 0f;
                end = 1.0f;
                duration = 0.10f;
            }
            else
            {
                begin = 1.0f;
                end = 0f;
                duration = 0.08f;
            }

            // Duration is given in whole milliseconds, e.g. a fade-in of 0.10 s becomes 100.
            var anim = new FloatAnimation
            {
                Duration = new Duration((int) (duration * 1000)),
                From = begin,
                To = end
            };

            return anim.StartAsync(
                () =>
                {
                    // Once the dialog is closed, alpha updates stop, since the object may already
                    // be destroyed.
                    if (this.IsClosed) return;

                    this._backgroundCanvasGroup.alpha = anim.Value;
                },
                this.NavigationToken);
        }

        protected override void AwakeInternal()
        {
            base.AwakeInternal();

            this._backgroundCanvasGroup = this.GetComponent<CanvasGroup>();
            this._backgroundCanvasGroup.blocksRaycasts = true; // ダイアログを開いている間ダイアログの外側をタップしても関係ない画面がタップされないように
            // Alpha starts at 0, so the dialog is invisible until the fade-in raises it.
            this._backgroundCanvasGroup.alpha = 0.0f;
        }
    }
}
