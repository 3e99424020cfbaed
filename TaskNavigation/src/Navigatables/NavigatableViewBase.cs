/*
 * Base view for navigable screens. On Awake it registers itself in its data bag as the page
 * navigation token source, makes its CanvasGroup transparent if it fades in, and picks up the main
 * scene if one exists. When its data context changes, it runs InitializeAsync with the
 * NavigationToken the navigator assigned. It then starts either the foreground fade-in or the
 * "Active" animator trigger without awaiting it, and raises ForegroundFadedIn. A static per-type
 * counter logs a warning when more than two instances of one view type are alive.
 */
using WelneLio.Resource;
using WelneLio.Timeline;
using WelneLio.UI.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using TaskNavigation.Behaviours;
using TaskNavigation.Navigation;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using TaskStateMachine;

using GeneratedCommon.Tasks;
using WelneLio;

namespace TaskNavigation.Navigatables
{
	/// <summary>
	/// 画面の基底クラスです
	/// </summary>
	public class NavigatableViewBase : AsyncFrameworkElement, IPageNavigationTokenGetter
	{
		#region static methods

		/// <summary>
		/// Live-instance counts keyed by the runtime type's full name, so each derived view type is
		/// counted separately. The dictionary is static and shared by all views; it goes up on
		/// Awake and down on destroy.
		/// </summary>
		private static Dictionary<string, int> _refCount = new Dictionary<string, int>();

		#endregion



		#region protected members

		/// <summary>
		/// AnimatorComponent
		/// </summary>
		protected Animator Animator
		{
			// The result is cached lazily, but a missing Animator stores null, so the GetComponent
			// lookup repeats on every access.
			get => _animator ?? (_animator = this.gameObject?.GetComponent<Animator>());
		}


		/// <summary>
		/// CanvasGroupComponent
		/// </summary>
		protected CanvasGroup ForegroundCanvasGroup
		{
			get => _canvasGroup ?? (_canvasGroup = this.gameObject?.GetComponent<CanvasGroup>());
		}


		/// <summary>
		/// 背景を非表示にする必要がある場合はfalseを返却します
		/// （GroupNavigatorの初期化に使用されます）
		/// </summary>
		public virtual bool HasFadeIn => true;


		/// <summary>
		/// ナビゲーション中の途中のキャンセルが必要な場合に設定してください
		/// </summary>
		public CancellationToken NavigationToken { get; internal set; }


		/// <summary>
		/// 画面遷移処理が途中でキャンセルされたかどうか
		/// （ページ遷移処理はキャンセルするよりは再度ナビゲートを行ってください）
		/// （ゲーム中などの絶対に画面遷移を行いたくない場合（戦闘シーンなど）にこのフラグを使ってQuitAsyncの処理を行うと良いでしょう）
		/// </summary>
		public bool IsNavigationCanceled => NavigationToken.IsCancellationRequested;

		/// <summary>
		/// Explicit implementation: data-bag consumers reach NavigationToken through the interface
		/// without a public method on the view.
		/// </summary>
		CancellationToken IPageNavigationTokenGetter.GetPageNavigationToken() => NavigationToken;


		/// <summary>
		/// メインシーン
		/// </summary>
		protected MainSceneBase MainSceneBase { get; private set; }


		/// <summary>
		/// 読み込みが完了しているかどうか
		/// </summary>
		protected bool IsLoadCompleted { get; private set; }


		/// <summary>
		/// 背景が表示された際に呼ばれます
		/// </summary>
		protected IObservable<Null> ForegroundFadedIn => _foregroundFadedIn;

		#endregion



		#region MonoBehaviour 内部処理用

		/// <summary>
		/// コンポーネントのAwake処理
		/// </summary>
		protected override void AwakeInternal()
		{
			AddReferenceCount();
			// Registers this view so GetNavigationToken on it returns NavigationToken instead of
			// an already-canceled token.
			this.SetDataBagValue<IPageNavigationTokenGetter>(this);
			// Starting at alpha 0 lets the fade in OnDataContextChangedAsync bring the foreground
			// up to 1. Views with HasFadeIn false keep their authored alpha.
			if (HasFadeIn && ForegroundCanvasGroup != null) ForegroundCanvasGroup.alpha = 0f;
			var scene = FindObjectOfType<MainSceneBase>();
			// MainSceneBase and IsLoadCompleted are set only if a scene exists at Awake time;
			// otherwise they stay null and false.
			if (scene != null)
			{
				MainSceneBase = scene;
				IsLoadCompleted = true;
			}
		}


		/// <summary>
		/// 破棄処理の実装
		/// </summary>
		protected override void OnDestroyInternal()
		{
			base.OnDestroyInternal();
			SubstractReferenceCount();
		}


		private void AddReferenceCount()
		{
			GC.Collect();
			string typeName = this.GetType().ToString();
			if (_refCount.ContainsKey(typeName)) _refCount[typeName] += 1;
			else _refCount[typeName] = 1;

			// With an old and a new instance alive the count is 2 and nothing is logged; a third
			// instance makes it 3 and logs the warning.
			if (_refCount[typeName] > 2)
			{
				Debug.LogWarning($"{typeName}が同時に{_refCount[typeName]}個作られています!");
			}
		}


		private void SubstractReferenceCount()
		{
			string typeName = this.GetType().ToString();
			// A type name that was never added is ignored, and an entry that reaches zero stays in
			// the dictionary.
			if (_refCount.ContainsKey(typeName)) _refCount[typeName] -= 1;
		}

		#endregion


		protected override async Task OnDataContextChangedAsync(CancellationToken ct)
		{
			await base.OnDataContextChangedAsync(ct);
			// Initialization gets NavigationToken rather than ct, so it is tied to the
			// navigation's own cancellation.
			await InitializeAsync(NavigationToken);

			if (HasFadeIn)
			{
				// Not awaited: the method returns before the fade ends, and ForegroundFadedIn is
				// raised through OnSuccess once the fade task is done.
				FadeForegroundAsync(true).OnSuccess(() => _foregroundFadedIn.OnNext()).FireAndForget();
			}
			else
			{
				if(Animator != null) FireAndForget(AnimationAsync("Active"));
				// Without a fade, ForegroundFadedIn is raised at once, without waiting for the
				// Active animation.
				_foregroundFadedIn.OnNext();
			}
		}


		#region protected async method

		/// <summary>
		/// 背景をフェードさせます
		/// </summary>
		/// <param name="fadeIn"></param>
		/// <returns></returns>
		protected async Task FadeForegroundAsync(bool fadeIn)
		{
			//アニメーションを行う
			if (Animator != null)
			{
				// The trigger name is also the state name that AnimationAsync waits to exit, so
				// Animator states must be named like their triggers.
				var triggerName = fadeIn ? "ForegroundFadeIn" : "ForegroundFadeOut";
				await AnimationAsync(triggerName);
			}

			//ForegroundCanvasGroup を使って前景色を変える
			if (ForegroundCanvasGroup != null)
			{
				var to = fadeIn ? 1f : 0f;
				var duration = fadeIn ? 0.2f : 0.2f;
				await ForegroundCanvasGroup.FadeAsync(to, duration);
				// A fade-out waits a further 200 ms after the CanvasGroup fade task completes
				// before returning.
				if (!fadeIn) await Task.Delay(200);
			}
		}


		private async Task AnimationAsync(string triggerName)
		{
			Animator.SetTrigger(triggerName);
			// Waits on the ObservableStateMachineTrigger behaviour for the first state exit whose
			// name equals the trigger, passing NavigationToken to ToFirstTask.
			var state = Animator.GetBehaviour<ObservableStateMachineTrigger>();
			await state.OnStateExitAsObservable()
						.Where(x => x.StateInfo.IsName(triggerName))
						.ToFirstTask(NavigationToken, false);
		}


		#endregion


		#region protected method

		/// <summary>
		/// 初期化処理の実装（DataContextが変更された際に呼ばれます）
		/// </summary>
		/// <param name="ct"></param>
		protected virtual Task InitializeAsync(CancellationToken ct) => TaskHelper.StartCoroutine(InitializeIterator(ct), null);


		/// <summary>
		/// 初期化処理のイテレータ
		/// </summary>
		/// <param name="ct"></param>
		/// <returns></returns>
		protected virtual IEnumerator InitializeIterator(CancellationToken ct) { yield break; }

		#endregion


		Animator _animator;
		CanvasGroup _canvasGroup;
		/// <summary>
		/// A plain Subject, so subscribers that attach after the signal has fired do not receive
		/// it.
		/// </summary>
		Subject<Null> _foregroundFadedIn = new Subject<Null>();
	}
}
