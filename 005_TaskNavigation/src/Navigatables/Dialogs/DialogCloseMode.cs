using GeneratedCommon.Resource;
using GeneratedCommon.Tasks;
using WelneLio;
using WelneLio.UI.Controls;
using WelneLio.UI.Pages;
using WelneLio.UI.ViewModels;
using OcRx.Commands;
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
