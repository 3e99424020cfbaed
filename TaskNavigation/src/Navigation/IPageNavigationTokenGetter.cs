/*
 * Supplies the cancellation token tied to the current page's navigation.
 */
using System.Threading;
using WelneLio;
using TaskNavigation.Navigatables;
using TaskStateMachine;

namespace TaskNavigation.Navigation
{
	public interface IPageNavigationTokenGetter
	{
		CancellationToken GetPageNavigationToken();
	}
}
