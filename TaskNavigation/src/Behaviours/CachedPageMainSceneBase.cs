/*
 * Scene root that builds a caching page factory from its serialized panels and camera, optionally
 * loading page prefabs through a Resources provider rooted at "Pages/".
 */
using WelneLio.Resource.Unity;
using WelneLio.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TaskNavigation.Behaviours
{
	public abstract class CachedPageMainSceneBase : MainSceneBase
	{
		[SerializeField]
		private bool _isPreferPrefab = false;
		[SerializeField]
		private Transform _pagePanel = null;
		protected Transform PagePanel => _pagePanel;
		[SerializeField]
		private Transform _pageCachePanel = null;
		[SerializeField]
		protected Camera _camera = null;

		protected override IPageFactory<PageViewBase> CreatePageFactory()
		{
			// With _isPreferPrefab false the provider is null, so the factory loads every page
			// from its scene.
			var provider = _isPreferPrefab ?  new UnityResourcesResourceProvider { RootPath = "Pages/" } : null;

			return new CachedPageFactory<PageViewBase>(_pageCachePanel, _pagePanel, _camera, provider);
		}
	}
}
