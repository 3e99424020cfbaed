/*
 * Sets up a single-close or yes/no dialog from an ICommonDialogModelBase. It chooses which buttons
 * are visible and labels them from the model or from overridable defaults. Clicks are wired to
 * Close, with false or true for the two-button case. It fills the title and description and keeps
 * the description alignment matched to the model. Every subscription goes into
 * DataContextDisposables, so it ends with the rest of the data-context subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelneLio.Support.Unity;
using WelneLio.UI.Controls;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Unit = System.Reactive.Unit;

namespace TaskNavigation.Navigatables.Dialogs
{
    public abstract class CommonDialogBase : ResultDialogBase<bool>
    {
        [SerializeField]
        private Text _titleText = null;

        [SerializeField]
        private Text _descriptionText = null;

        /// <summary>
        /// The indexed properties below read slots 0, 1 and 2 in that order (negative, positive,
        /// close). The list must therefore hold at least three entries, or those properties throw.
        /// </summary>
        [SerializeField]
        private List<CommonView> _buttons = null;

		private Text TitleText => this._titleText;

		protected CommonView NegativeButton => this._buttons[0];

		protected CommonView PositiveButton => this._buttons[1];

		protected CommonView CloseButton => this._buttons[2];

		/// <summary>
		/// These defaults ("閉じる", "いいえ", "はい") are used only when the model gives no label for that
		/// slot. Like model labels, they pass through FormatButtonText before display.
		/// </summary>
		protected virtual string CloseButtonText => "閉じる";

		protected virtual string NegativeButtonText => "いいえ";

		protected virtual string PositiveButtonText => "はい";

        /// <summary>ボタンテキストの整形</summary>
        protected virtual string FormatButtonText(string text) => text;

        /// <summary>Titleの整形</summary>
        protected virtual string FormatTitleText(string text) => text;

        protected void OnDataContextChangedInternal(ICommonDialogModelBase data)
        {
            // First() throws if the negative or positive button has no Text child; inactive
            // children count because of the true argument. The close button uses FirstOrDefault,
            // so it may have no label, and its text is then simply not set.
            var negativeText = this.NegativeButton.GetComponentsInChildren<Text>(true).First();
            var positiveText = this.PositiveButton.GetComponentsInChildren<Text>(true).First();
            var closeText = this.CloseButton.GetComponentsInChildren<Text>(true).FirstOrDefault();

            // With no model, only the close button is configured. Its click calls the result-less
            // Close().
            if (data == null)
            {
                // NOTE 何もしないダイアログであった場合ブラウザのバックボタン対応などのため「閉じる」ボタンを常に表示しておくものとする
                // dataが渡されないことはあくまでデザイナサポート

                this.CloseButton.gameObject.SetActive(true);
                if (closeText != null) closeText.text = this.FormatButtonText(this.CloseButtonText);

                this.DataContextDisposables.Add(this.CloseButton.Click.Subscribe(_ => this.Close()));
            }
            else if (data.Mode == CommonDialogMode.Ok)
            {
                // In Ok mode, label slot 0 overrides the close text. For example, labels ["OK"]
                // show "OK", while null labels fall back to CloseButtonText.
                this.CloseButton.gameObject.SetActive(true);
                if (closeText != null)
                {
                    closeText.text = this.FormatButtonText(data.GetLabel(0) ?? this.CloseButtonText);
                }

                this.DataContextDisposables.Add(this.CloseButton.Click.Subscribe(_ => this.Close()));
            }
            else
            {
                // Any mode other than Ok is handled as two buttons: slot 0 labels the negative
                // button and slot 1 the positive one. For example, labels ["Cancel"] give "Cancel"
                // and the default "はい", because GetLabel(1) returns null past the end.
                this.CloseButton.gameObject.SetActive(false);
                this.NegativeButton.gameObject.SetActive(true);
                negativeText.text = this.FormatButtonText(data.GetLabel(0) ?? this.NegativeButtonText);

                this.DataContextDisposables.Add(this.NegativeButton.Click.Subscribe(_ => this.Close(false)));
                this.PositiveButton.gameObject.SetActive(true);
                positiveText.text = this.FormatButtonText(data.GetLabel(1) ?? this.PositiveButtonText);
                this.DataContextDisposables.Add(this.PositiveButton.Click.Subscribe(_ => this.Close(true)));
            }

            if (data != null)
            {
                if (this._titleText != null) this._titleText.text = this.FormatTitleText(data.Title);
                this._descriptionText.text = data.Description;
            }
            else
            {
                // Without a model, the fallback shows the DataContext's type name as title and its
                // ToString as description. If DataContext is also null, both texts keep their
                // prefab values.
                if (this.DataContext != null)
                {
                    if (this._titleText != null) this._titleText.text = this.FormatTitleText(this.DataContext.GetType().Name);
                    this._descriptionText.text = this.DataContext.ToString();
                }
            }

            // Alignment is reapplied on every size change of the description's RectTransform
            // rather than once. With a null model, or an alignment outside the three cases, the
            // existing alignment is left unchanged.
            this.DataContextDisposables.Add(
                this._descriptionText
                    .OnRectTransformDimensionsChangeAsObservable()
                    .Subscribe(
                        _ =>
                        {
                            switch (data?.Alignment)
                            {
                                case TextAlignment.Left:
                                    this._descriptionText.alignment = TextAnchor.UpperLeft;
                                    break;
                                case TextAlignment.Center:
                                    this._descriptionText.alignment = TextAnchor.UpperCenter;
                                    break;
                                case TextAlignment.Right:
                                    this._descriptionText.alignment = TextAnchor.UpperRight;
                                    break;
                            }
                        }));
        }
    }
}
