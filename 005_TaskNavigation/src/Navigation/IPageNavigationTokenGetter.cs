using System.Threading;
using WelneLio;
using OcRx.Components;
using OcRx.Tasks;
using TaskNavigation.Navigatables;
using TaskStateMachine;

namespace TaskNavigation.Navigation
{
	public interface IPageNavigationTokenGetter
	{
		CancellationToken GetPageNavigationToken();
	}
}
