/*
 * Binds the common dialog view to a CommonDialogModel and offers factories for the view and its
 * model. CreateAsync builds the view through DialogBase.CreateAsync by the name CommonDialog, with
 * the given parent, resource provider and external-close flag.
 */
using WelneLio.Resource;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace TaskNavigation.Navigatables.Dialogs
{
	public class CommonDialog : CommonDialogBase
	{
		#region override methods

		protected override void OnDataContextChanged()
		{
			// The base handling runs first, then the model is handed on.
			base.OnDataContextChanged();
			// as gives null when the data context is not a CommonDialogModel, and that null is
			// passed on.
			var dc = this.DataContext as CommonDialogModel;
			OnDataContextChangedInternal(dc);
		}

		#endregion



		#region internal methods

		internal static Task<CommonDialog> CreateAsync(GameObject parent,
												   bool canCloseExternally,
												   IResourceProvider provider)
			=> DialogBase.CreateAsync<CommonDialog>(parent, "CommonDialog", canCloseExternally, provider);

		#endregion



		#region public static methods

		/// <summary>
		/// CommonDialogで使用するDataContextを作成します
		/// </summary>
		/// <param name="title"></param>
		/// <param name="description"></param>
		/// <param name="mode"></param>
		/// <param name="buttonLabels"></param>
		/// <param name="alignment"></param>
		/// <returns></returns>
		public static CommonDialogModel CreateCommonDialogModel(string title,
																string description,
																CommonDialogMode mode,
																IEnumerable<string> buttonLabels,
																TextAlignment alignment)
		=> new CommonDialogModel(title, description, mode, buttonLabels, alignment);

		#endregion
	}


	/// <summary>
	/// Adds nothing to CommonDialogModelBase; it is the concrete type CommonDialog looks for in its
	/// data context.
	/// </summary>
	public class CommonDialogModel : CommonDialogModelBase
	{
		public CommonDialogModel(string title,
								 string description,
								 CommonDialogMode mode,
								 IEnumerable<string> buttonLabels,
								 TextAlignment alignment)
			: base(title, description, mode, buttonLabels, alignment) { }
	}
}
