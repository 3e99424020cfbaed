/*
 * Base for navigators that move a MainSceneBase from page to page and raise async events around
 * each step. NavigateAsync disposes the current page first (Disposing, then the page's Dispose or
 * DisposeAsync, then NavigatingTo). It then cancels the previous navigation, queues behind it, and
 * loads the new page on SynchronizationContext: scene navigation with Destroying, then
 * NavigatedFrom, data context, DataContextChanged, LoadedAsync and Loaded. RunAsync runs the
 * derived flow, disposes the last page and the navigator, and only then rethrows any exception it
 * caught.
 */
using WelneLio.UI.Controls;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using TaskNavigation.Behaviours;
using TaskNavigation.GroupNavigation;
using TaskNavigation.Navigatables;
using TaskStateMachine;
using UnityEngine;
using SystemAsync;
using GeneratedCommon.Tasks;

namespace TaskNavigation.Navigation
{
	/// <summary>
	/// ページの遷移を行うクラスの基底クラスです
	/// このクラスでは遷移が行われる際のイベント処理等の遷移のベースとなる部分のみ実装しています
	/// </summary>
	public abstract class PageNavigatorBase : IPageNavigatorBase
	{
		#region protected/internal members

		/// <summary>
		/// MainScene
		/// </summary>
		internal protected MainSceneBase MainScene { get; set; }


		/// <summary>
		/// メインスレッド
		/// </summary>
		internal protected SynchronizationContext SynchronizationContext { get; set; }


		/// <summary>
		/// 遷移のルート
		/// </summary>
		public IEnumerable<int> StateStack { get; protected set; }


		/// <summary>
		/// 派生クラスによる初期遷移処理の実装
		/// </summary>
		/// <param name="stateStack"></param>
		/// <param name="ct"></param>
		/// <returns></returns>
		protected abstract Task<GroupTransition> RunAsyncInternal(IEnumerable<int> stateStack, CancellationToken ct);


		#endregion


		#region public methods

		/// <summary>
		/// Exceptions from RunAsyncInternal are held back so that page disposal and Dispose still
		/// run before the exception reaches the caller.
		/// </summary>
		public async Task<GroupTransition> RunAsync(IEnumerable<int> stateStack, CancellationToken ct)
		{
			GroupTransition result = null;
			Exception exception = null;

			try
			{
				result = await RunAsyncInternal(stateStack, ct);
			}
			catch(Exception ex)
			{
				exception = ex;
			}

			/* ページの破棄 */
			var lastPage = CurrentPage;
			if (lastPage != null)
			{
				// On failure result is null, so the page is disposed with a null next group key.
				var newGroupKey = result?.Key;
				await DisposePageAsync(lastPage, newGroupKey);
			}

			Dispose();

			if (exception != null) throw exception;

			return result;
		}

		/// <summary>
		/// ページの破棄を行います
		/// </summary>
		/// <param name="page"></param>
		/// <returns></returns>
		private async Task DisposePageAsync(PageViewBase page, string newGroupKey = null)
		{
			// One args object is shared by Disposing and NavigatingTo and carries the next group
			// key when it is known.
			var arg = new NavigationEventArgs(page, page.DataContext, newGroupKey);

			/* Disposingイベント */
			await _disposing.InvokeAsync(this, arg);

			/* DataContextのDisposeとイベント処理 */
			try
			{
				// A page that implements both interfaces gets both calls. Errors from these calls
				// go to Error instead of propagating, so NavigatingTo still fires; errors in
				// Disposing handlers are not caught here.
				if (page is IDisposable d) d.Dispose();
				if (page is IAsyncDisposable ad) await ad.DisposeAsync();
			}
			catch (Exception ex)
			{
				// MainScene is dereferenced here, so it must be set before any page is disposed.
				_error.OnNext(new NavigationErrorArg(ex, MainScene.GroupNavigator.CurrentGroupKey));
			}

			/* NavigatingToイベント */
			await _navigatingTo.InvokeAsync(this, arg);
		}


		/// <summary>
		/// 指定した画面に遷移します
		/// </summary>
		/// <typeparam name="TPage"></typeparam>
		/// <param name="dataContext"></param>
		/// <param name="ct"></param>
		/// <returns></returns>
		public async Task<TPage> NavigateAsync<TPage>(object dataContext, CancellationToken ct)
			where TPage : PageViewBase
		{
			var lastPage = CurrentPage;
			// The old page is disposed before the new navigation is queued, and it stays
			// CurrentPage until the new page passes its first cancellation check.
			if (lastPage != null) await DisposePageAsync(lastPage);
			return await NavigateAsyncInternal<TPage>(dataContext, ct);
		}

		#endregion


		#region public properties

		/// <summary>
		/// 最後に遷移した画面
		/// </summary>
		public PageViewBase CurrentPage { get; private set; }
		object IPageNavigatorBase.CurrentPage => CurrentPage;


		/// <summary>
		/// 新しい画面が作成された際に呼ばれます
		/// この中でDataContextを作成してください
		/// </summary>
		IAsyncEvent<NavigationEventArgs> IPageNavigatorBase.NavigatedFrom => _navigatedFrom;


		/// <summary>
		/// 新しい画面にDataContextが設定された際に呼ばれます
		/// </summary>
		IAsyncEvent<NavigationEventArgs> IPageNavigatorBase.DataContextChanged => _dataContextChanged;


		/// <summary>
		/// 画面の表示が終わった際に呼ばれます
		/// </summary>
		IAsyncEvent<NavigationEventArgs> IPageNavigatorBase.Loaded => _loaded;


		/// <summary>
		/// 古い画面が破棄される前に呼ばれます
		/// </summary>
		IAsyncEvent<NavigationEventArgs> IPageNavigatorBase.Disposing => _disposing;


		/// <summary>
		/// 新しい画面に遷移する前に呼ばれます
		/// </summary>
		IAsyncEvent<NavigationEventArgs> IPageNavigatorBase.NavigatingTo => _navigatingTo;


		/// <summary>
		/// 遷移が完全に完了したときに呼ばれます
		/// </summary>
		IAsyncEvent<NavigationEventArgs> IPageNavigatorBase.Destroying => _destroying;


		/// <summary>
		/// Only failures from page Dispose or DisposeAsync are pushed here.
		/// </summary>
		IObservable<NavigationErrorArg> IPageNavigatorBase.Error => _error;

		#endregion



		#region Dispose

		protected virtual void Dispose()
		{
			_navigatedFrom.Dispose();
			_dataContextChanged.Dispose();
			_loaded.Dispose();
			_disposing.Dispose();
			_navigatingTo.Dispose();
			_destroying.Dispose();
			_error.Dispose();

			_lastNavigation = null;
			// Canceling last makes an in-flight NavigatePageAsync stop at its next cancellation
			// check.
			_lastCts?.Cancel();
		}

		#endregion


		#region event members

		AsyncHandlerList<NavigationEventArgs> _navigatedFrom = new AsyncHandlerList<NavigationEventArgs>();
		AsyncHandlerList<NavigationEventArgs> _dataContextChanged = new AsyncHandlerList<NavigationEventArgs>();
		AsyncHandlerList<NavigationEventArgs> _loaded = new AsyncHandlerList<NavigationEventArgs>();
		AsyncHandlerList<NavigationEventArgs> _disposing = new AsyncHandlerList<NavigationEventArgs>();
		AsyncHandlerList<NavigationEventArgs> _navigatingTo = new AsyncHandlerList<NavigationEventArgs>();
		AsyncHandlerList<NavigationEventArgs> _destroying = new AsyncHandlerList<NavigationEventArgs>();

		Subject<NavigationErrorArg> _error = new Subject<NavigationErrorArg>();

		#endregion


		#region NavigateAsync method

		/// <summary>
		/// 指定した画面へ遷移する処理の実装
		/// </summary>
		/// <typeparam name="TPage"></typeparam>
		/// <param name="dataContext"></param>
		/// <param name="ct"></param>
		private Task<TPage> NavigateAsyncInternal<TPage>(object dataContext, CancellationToken ct)
			where TPage : PageViewBase
		{
			/* 前回のナビゲートをキャンセル */
			_lastCts?.Cancel();
			// The source is made from ct, so canceling it on the next navigation or on Dispose
			// stops this navigation.
			_lastCts = ct.ToCancellationTokenSourceOneWay();
			// Each call chains on the previous task. For example, navigating to A and then quickly
			// to B cancels A's token, and B waits for A to settle before it loads.
			Task<TPage> last = NavigateAsyncInternal<TPage>(_lastNavigation, dataContext, _lastCts.Token);
			_lastNavigation = last;
			return last;
		}


		/// <summary>
		/// 指定した画面へ遷移する処理の実装
		/// </summary>
		/// <typeparam name="TPage"></typeparam>
		/// <param name="dataContext"></param>
		/// <param name="ct"></param>
		private async Task<TPage> NavigateAsyncInternal<TPage>(Task lastNavigation, object dataContext, CancellationToken ct)
			where TPage : PageViewBase
		{
			/* 前回のナビゲートがキャンセル以外で完了していなければここで待つ */
			if (lastNavigation != null && !lastNavigation.IsCompleted)
			{
				// Waits for the prior navigation only while it is unfinished; an already completed
				// task, canceled or not, is skipped.
				await lastNavigation.NoThrow(true);
			}

			// Checked after the previous navigation has settled, because no page can be created
			// without a scene.
			if (MainScene == null) throw new NavigationUnrecoverableException($"main scene not found", null);

			// Page loading is marshalled to the stored SynchronizationContext, which must be set;
			// the posted task carries the page back to the caller.
			return await SynchronizationContext.PostAsync(async () =>
					await NavigatePageAsync<TPage>(dataContext, ct));
		}


		/// <summary>
		/// 指定した画面へ遷移する処理の実装
		/// </summary>
		/// <typeparam name="TPage"></typeparam>
		/// <param name="dataContext"></param>
		/// <param name="ct"></param>
		private async Task<TPage> NavigatePageAsync<TPage>(object dataContext, CancellationToken ct)
			where TPage : PageViewBase
		{
			// The Destroying handlers go to the scene as a callback and receive the still-current
			// old page. MainScene.NavigateAsync decides when the callback runs.
			var page = await MainScene.NavigateAsync<TPage>(() => _destroying.InvokeAsync(this, new NavigationEventArgs(CurrentPage, dataContext)));
			await _navigatedFrom.InvokeAsync(this, new NavigationEventArgs(page, dataContext));
			await page.InitializedTask;
			// Cancellation is checked after each awaited stage; a page canceled at this point has
			// been created but never becomes CurrentPage.
			ct.ThrowIfCancellationRequested();
			CurrentPage = page;
			// The page gets this navigation's own token, so the view sees IsNavigationCanceled
			// once a newer navigation supersedes this one.
			page.NavigationToken = ct;
			await page.SetDataContextAsync(dataContext);
			ct.ThrowIfCancellationRequested();
			await _dataContextChanged.InvokeAsync(this, new NavigationEventArgs(page, dataContext));
			var loaded = page.LoadedAsync();
			if (!loaded.IsCompleted) await loaded;
			ct.ThrowIfCancellationRequested();
			await _loaded.InvokeAsync(this, new NavigationEventArgs(page, dataContext));
			return page;
		}
		#endregion


		#region member

		/// <summary>
		/// Both fields describe only the newest navigation; each NavigateAsync replaces them.
		/// </summary>
		Task _lastNavigation = null;
		CancellationTokenSource _lastCts;

		#endregion
	}
}
