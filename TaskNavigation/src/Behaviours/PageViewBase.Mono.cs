/*
 * Page base typed to its main scene. When IsLoadCompleted is false at Awake, it boots the app
 * through the main scene, destroying its own hierarchy. It then starts the navigator at this
 * page's view model type and state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WelneLio;
using WelneLio.UI.Controls;
using UnityEngine.SceneManagement;

namespace TaskNavigation.Behaviours
{
	public class PageViewBase<TMainScene> : PageViewBase where TMainScene : MainSceneBase
	{
		public TMainScene MainScene => (TMainScene)MainSceneBase;

		protected override void AwakeInternal()
		{
			base.AwakeInternal();
			if (IsLoadCompleted == false) FireAndForget(DebugNavigateAsync());
		}

		private async Task DebugNavigateAsync()
		{
			// An already cancelled token is assigned, so anything tied to this page's navigation
			// token stops at once.
			var cts = new CancellationTokenSource();
			cts.Cancel();
			NavigationToken = cts.Token;

			var sceneName = SceneManager.GetActiveScene().name;
			var root = transform.root.gameObject;
			UnityEngine.Object.DestroyImmediate(root);

			// The active scene name becomes the debug scene name, which keeps the main scene from
			// auto-starting its navigator.
			var mainScene = await MainSceneBase.NavigateToMainAsync(sceneName);
			SceneManager.UnloadScene(sceneName);

			var item = mainScene.GroupNavigator.FindItem(ViewModelType);
			// ViewModelType defaults to null, so a subclass must override it to map to a
			// registered item.
			if (item == null) throw new InvalidOperationException("ナビゲーターに登録されていないシーンから実行しようとしました");

			mainScene.GroupNavigator.Start(item, PageStateId);
		}

		protected virtual Type ViewModelType => null;
		protected virtual int? PageStateId => null;
	}
}
