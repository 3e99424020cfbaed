/*
 * Holds a dialog's title, description, mode, alignment and optional button labels, settable only
 * by subclasses. GetLabel answers null for any slot not supplied, which lets the dialog fall back
 * to its default label text.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TaskNavigation.Navigatables.Dialogs
{
    /// <summary>
    /// CommonDialog系ダイアログでCommonDialogクラスかTypeParseHelperを利用しない場合の共通クラス
    /// </summary>
    public abstract class CommonDialogModelBase : ICommonDialogModelBase
    {
        public string Title { get; protected set; }

        public string Description { get; protected set; }

        public CommonDialogMode Mode { get; protected set; }

        public TextAlignment Alignment { get; protected set; }

        protected string[] _buttonLabels = null;

        /// <param name="buttonLabels">ボタンラベル。AlertModeの場合は 0: 閉じる、YesNoModeの場合は 0: No, 1:Yes </param>
        protected CommonDialogModelBase(string title, string description, CommonDialogMode mode, IEnumerable<string> buttonLabels, TextAlignment alignment)
        {
            this.Title = title;
            this.Description = description;
            this.Mode = mode;
            // ToArray copies the sequence, so later changes to the caller's collection do not
            // change the labels. A null sequence stays null.
            this._buttonLabels = buttonLabels == null ? null : buttonLabels.ToArray();
            this.Alignment = alignment;
        }

        public string GetLabel(int index)
        {
            // No labels, or an index at or past the end, gives null. For example, with two labels
            // GetLabel(2) returns null.
            if (this._buttonLabels == null || index >= this._buttonLabels.Length) return null;
            return this._buttonLabels[index];
        }
    }
}
