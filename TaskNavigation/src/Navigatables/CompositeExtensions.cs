/*
 * Extension methods that let any IComposite reach navigation state through its data bag. One
 * returns the page navigation token. The other returns the group navigator: it is found through
 * the scene on first use and then stored back in the bag.
 */
using WelneLio.UI.Controls;
using System;
using System.Threading;
using TaskNavigation.Behaviours;
using TaskNavigation.GroupNavigation;
using TaskNavigation.Navigation;
using UnityEngine;

namespace TaskNavigation.Navigatables
{
	public static class CompositeExtensions
	{
		public static CancellationToken GetNavigationToken(this IComposite x)
		{
			// When no token getter is in the bag, an already-canceled token is returned, so any
			// work given it sees cancellation at once.
			if (x.GetDataBagValue<IPageNavigationTokenGetter>() is IPageNavigationTokenGetter t)
				return t.GetPageNavigationToken();
			else return new CancellationToken(true);
		}


		public static PageGroupNavigator GetNavigator(this IComposite x)
		{
			var result = x.GetDataBagValue<PageGroupNavigator>();

			if (result == null)
			{
				var scene = UnityEngine.Object.FindObjectOfType<MainSceneBase>();
				if (scene == null) throw new Exception("MainSceneBase is not found.");
				result = scene.GroupNavigator;
				// The navigator is written back to the bag, so while it stays non-null the scene
				// search runs only on the first call for this composite.
				x.SetDataBagValue<PageGroupNavigator>(result);
			}

			return result;
		}
	}
}
