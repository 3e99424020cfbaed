/*
 * Ways a dialog can close: at once or with easing.
 */
using GeneratedCommon.Tasks;
using WelneLio;
using WelneLio.UI.Controls;
using TaskNavigation.Navigation;
using UnityEngine;

namespace TaskNavigation.Navigatables.Dialogs
{
	public enum DialogCloseMode
	{
		Immediate,
		Easing,
	}
}
