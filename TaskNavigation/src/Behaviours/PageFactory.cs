/*
 * Page factory that keeps one page mounted under a container and swaps it on each request. It
 * first reuses the current page if it already matches the requested type. Otherwise it takes a
 * cached instance of a cacheable type, or loads a new one from a prefab or from an additive scene.
 * Before the old page is retired, the caller's onDestroying task runs. Cacheable pages are then
 * parked under a cache container and keyed by runtime type; all other pages are destroyed. Page
 * roots are found by the object name "Page".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using WelneLio;
using WelneLio.Diagnostics;
using WelneLio.Resource;
using WelneLio.UI.Controls;
using WelneLio.Support.Unity;
using TaskNavigation.Navigation;
using UnityEngine;
using UnityEngine.SceneManagement;
using GeneratedCommon.Tasks;

namespace TaskNavigation.Behaviours
{
	public interface IPageFactory<TView> where TView : PageViewBase
	{
		Task<T> CreateAsync<T>(Func<Task> onDestroying) where T : TView;
	}

	public class CachedPageFactory<TView> : IPageFactory<TView> where TView : PageViewBase
	{
		private readonly Dictionary<Type, TView> _cache = new Dictionary<Type, TView>();
		private readonly Transform _cacheContainer;
		private readonly Transform _container;
		private readonly Camera _camera;
		private readonly IResourceProvider _pagePrefabProvider;
		private const string PageObjectName = "Page";

		public CachedPageFactory(Transform cacheContainer, Transform container, Camera camera, IResourceProvider pagePrefabProvider = null)
		{
			_cacheContainer = cacheContainer;
			_container = container;
			_camera = camera;
			_pagePrefabProvider = pagePrefabProvider;
		}
		public async Task<T> CreateAsync<T>(Func<Task> onDestroying) where T : TView
		{
			// The old page is reused only if it is assignable to T and either is not
			// INonrecyclablePage or is also ICacheablePage.
			var page = GetOldPageView() as T;
			if (page != null && (!typeof(INonrecyclablePage).IsAssignableFrom(page.GetType()) || typeof(ICacheablePage).IsAssignableFrom(page.GetType())))
			{
				return await RecycleOldPageAsync(page, onDestroying);
			}

			page = await LoadFromCacheAsync<T>(onDestroying);
			if (page != null)
			{
				return page;
			}

			return await LoadFromAssetAsync<T>(onDestroying);
		}

		private async Task<T> RecycleOldPageAsync<T>(T page, Func<Task> onDestroying)
			where T : TView
		{
			// A reused page keeps its GameObject; only the data contexts under its "Page" root are
			// cleared after onDestroying completes.
			await onDestroying();
			var pageObject = FindPageObject(page.gameObject);
			pageObject?.ClearDataContextRecursive();
			return page;
		}

		private async Task<T> LoadFromAssetAsync<T>(Func<Task> onDestroying) where T : TView
		{
			var sceneName = GetSceneName(typeof(T));
			// The old page is captured before loading, because the new instance is also placed
			// under _container and would otherwise be found by GetOldPageView.
			var oldPage = GetOldPageView();
			var tLoadInstance = LoadFromPrefabOrSceneAsync<T>(sceneName);

			// Loading and onDestroying run concurrently. The old page is retired through OnSuccess
			// chained to onDestroying.
			var tOldPageDestroyed = onDestroying().OnSuccess(() => DestroyOrStoreToCacheOldPage(oldPage));

			await Task.WhenAll(tLoadInstance, tOldPageDestroyed);

			return tLoadInstance.Result;
		}

		private async Task<T> LoadFromPrefabOrSceneAsync<T>(string sceneName)
			where T : TView
		{
			if (_pagePrefabProvider != null)
			{
				// When the provider yields no task, control falls through to the scene path.
				var instace = await LoadFromPrefabAsync(_pagePrefabProvider, sceneName);
				if (instace != null)
				{
					instace.name = PageObjectName;
					AttacheWorldCamera(instace);
					return instace.GetComponentInChildren<T>(true);
				}
			}

			// Scene path: the scene is loaded additively and its first root searched for T,
			// including inactive objects. The "Page" ancestor is then moved into _container and
			// the scene unloaded, so the page outlives its scene.
			await SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
			var sceneRoot = SceneManager.GetSceneByName(sceneName).GetRootGameObjects().FirstOrDefault();
			if (sceneRoot == null)
			{
				var hierarchy = HierarchyDumper.Dump();
				throw new NavigationUnrecoverableException(sceneName + " not found\n\n" + hierarchy);
			}
			var pageView = sceneRoot.GetComponentInChildren<T>(true);

			var pageObject = FindPageObject(pageView.gameObject);
			pageObject.transform.SetParent(_container, false);
			AttacheWorldCamera(pageObject);

			if (SceneManager.GetSceneByName(sceneName).isLoaded)
				SceneManager.UnloadScene(sceneName);

			return pageView;
		}

		/// <summary>
		/// For example, "TitlePage" becomes scene "Title", and the prefab key is rebuilt as "Title"
		/// + "Page". Every occurrence of "Page" in the name is removed.
		/// </summary>
		private static string GetSceneName(Type pageType) => pageType.Name.Replace(PageObjectName, "");

		private async Task<GameObject> LoadFromPrefabAsync(IResourceProvider provider, string sceneName)
		{
			var tLoad = provider.LoadAsync<GameObject>(sceneName + PageObjectName);
			if (tLoad == null) return null;

			var prefab = await tLoad;
			return WelneLio.Support.Unity.GameObjectExtensions.Create(prefab, _container.gameObject, false);
		}

		private async Task<T> LoadFromCacheAsync<T>(Func<Task> onDestroying) where T : TView
		{
			var typeOfT = typeof(T);
			// Only types implementing ICacheablePage with an entry keyed by their exact type are
			// served from the cache. The entry stays in the dictionary while the page is shown.
			if (typeof(ICacheablePage).IsAssignableFrom(typeOfT) == false) return null;
			if (_cache.TryGetValue(typeOfT, out var page) == false) return null;

			await onDestroying();
			DestroyOrStoreToCacheOldPage(GetOldPageView());

			var pageObject = FindPageObject(page.gameObject);
			// The camera is reassigned only when the object comes back from outside _container,
			// such as from the cache panel.
			if (pageObject.transform.parent != _container)
			{
				AttacheWorldCamera(pageObject);
				pageObject.transform.SetParent(_container, false);
			}

			pageObject.SetActive(true);
			var cacheable = (ICacheablePage)page;
			cacheable.OnRecycled();

			return (T)page;
		}

		private void AttacheWorldCamera(GameObject page)
		{
			foreach (var canvas in page.GetComponentsInChildren<Canvas>())
				canvas.worldCamera = _camera;
		}

		private static GameObject FindPageObject(GameObject gameObject)
		{
			// Walks from the object up through its parents to the first one named "Page", or
			// returns null at the scene root.
			for (var g = gameObject; g != null; g = g.transform.parent != null ? g.transform.parent.gameObject : null)
			{
				if (g.name == PageObjectName)
				{
					return g;
				}
			}

			return null;
		}

		/// <summary>
		/// The first TView under _container is treated as the current page; null when the container
		/// is empty.
		/// </summary>
		private TView GetOldPageView() => _container.GetComponentInChildren<TView>();

		private void DestroyOrStoreToCacheOldPage(TView page)
		{
			// A null page yields no cacheable and no object, so nothing happens.
			var pageObject = page != null ? FindPageObject(page.gameObject) : null;
			var cacheable = page as ICacheablePage;
			if (cacheable != null)
			{
				try
				{
					// Order matters: OnCaching runs while the page is still active. Its contexts
					// are cleared and it is deactivated before reparenting, and OnCached runs once
					// it sits in the cache panel. A later entry of the same type replaces the
					// earlier one.
					cacheable.OnCaching();
					pageObject.ClearDataContextRecursive();
					pageObject.gameObject.SetActive(false);
					if (pageObject.transform.parent != _cacheContainer) pageObject.transform.SetParent(_cacheContainer, false);
					cacheable.OnCached();

					_cache[page.GetType()] = page;
				}
				catch (Exception ex)
				{
					// Failures are reported rather than thrown, and a cacheable page is never
					// destroyed here.
					GeneratedCommon.ApplicationModel.Application.Current.ReportUnhandledException(ex);
				}
				return;
			}

			if (pageObject != null)
			{
				UnityEngine.Object.Destroy(pageObject);
			}
		}
	}
}
