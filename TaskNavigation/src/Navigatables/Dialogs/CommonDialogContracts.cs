/*
 * Declares the button modes, the texts a common dialog model exposes with labels by index, and a
 * dialog's result.
 */
using WelneLio.UI.Controls;
using TaskNavigation.Navigation;
using UnityEngine;

namespace TaskNavigation.Navigatables.Dialogs
{
	public enum CommonDialogMode
	{
		Ok,
		OkCancel,
	}

	public interface ICommonDialogModelBase
	{
		string Title { get; }
		string Description { get; }
		CommonDialogMode Mode { get; }
		string GetLabel(int index);
		TextAlignment Alignment { get; }
	}

	public interface IDialogResult<TResult>
	{
		TResult Result { get; }
	}
}
