/*
 * Main scene root that owns the page group navigator and the page factory and hands pages out on
 * request. Awake creates the navigator, and the start step builds the factory, wires each new
 * navigator back to this scene, and runs the derived setup. The navigator is then started unless
 * the app entered through a page scene for debugging. In that case a page starts the navigator
 * itself at its own item. NavigateAsync reports the target type, lets the factory swap pages, and
 * then unloads unused assets one frame later.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using WelneLio;
using WelneLio.Diagnostics;
using WelneLio.UI;
using WelneLio.UI.Controls;
using TaskNavigation.GroupNavigation;
using TaskNavigation.Navigation;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TaskNavigation.Behaviours
{
	[RequireComponent(typeof(UnitySynchronizationContextUpdaterBehaviour))]
	[RequireComponent(typeof(TaskHelperBehaviour))]
	public abstract class MainSceneBase : FrameworkRootElement
	{
		public PageGroupNavigator GroupNavigator { get; private set; }
		private IPageFactory<PageViewBase> _pageFactory;
		protected IObservable<Type> Navigating => _navigating;

		protected override void AwakeInternal()
		{
			GroupNavigator = new PageGroupNavigator(); 
		}

		protected override async Task StartAsync(CancellationToken ct)
		{
			_pageFactory = CreatePageFactory();

			// Each navigator that derives from PageNavigatorBase gets this scene and its
			// synchronization context. Other navigator types are ignored. The subscription lives
			// in Disposables.
			Disposables.Add(GroupNavigator.PageNavigatorCreated.Subscribe(n =>
			{
				var nav = n as PageNavigatorBase;
				if (nav == null) return;
				nav.MainScene = this;
				nav.SynchronizationContext = SynchronizationContext;
			}));

			CompositeExtensions.SetDataBagValue(this, GroupNavigator);

			await InitializeNavigator(GroupNavigator);

			// In debug navigation the navigator is left idle so that PageViewBase<TMainScene> can
			// start it at a specific item and state.
			if (IsDebugNavigation == false) GroupNavigator.Start(CancelOnDestroy);
		}

		protected abstract Task InitializeNavigator(PageGroupNavigator navigator);
		protected abstract IPageFactory<PageViewBase> CreatePageFactory();


		public async Task<TPage> NavigateAsync<TPage>(Func<Task> onDestroying)
			where TPage : PageViewBase
		{
			// Observers of Navigating see the target type before the factory starts destroying or
			// loading anything.
			_navigating.OnNext(typeof(TPage));

			var pageView = await _pageFactory.CreateAsync<TPage>(onDestroying);

			// This is fire-and-forget: the page is returned without waiting for the asset unload.
			OnNewSceneInitialized();
			return pageView;
		}

		internal static async Task<MainSceneBase> NavigateToMainAsync(string debugSceneName)
		{
			// Setting this makes IsDebugNavigation true for every later check, including the one
			// in StartAsync.
			DebugSceneName = debugSceneName;
			// Build index 0 is loaded additively. The found MainSceneBase is awaited until its
			// initialization completes, so its navigator is ready.
			await SceneManager.LoadSceneAsync(0, LoadSceneMode.Additive);
			var mainScene = FindObjectOfType<MainSceneBase>();
			await mainScene.InitializedTask;

			return mainScene;
		}

		protected virtual async void OnNewSceneInitialized()
		{
			await TaskHelper.DelayFrame(1);
			await Resources.UnloadUnusedAssets();
		}

		protected static bool IsDebugNavigation => DebugSceneName != null;
		protected static string DebugSceneName { get; private set; }

		private Subject<Type> _navigating = new Subject<Type>();
	}
}
