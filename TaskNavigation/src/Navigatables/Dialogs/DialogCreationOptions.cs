/*
 * Read-only settings for creating a dialog: parent object, main or page modal, animation pattern
 * id, whether it can be closed externally, and a name. The four presets cover main or page modal,
 * each closable or not, all with a null parent and pattern 0.
 */
using UnityEngine;

namespace TaskNavigation.Navigatables.Dialogs
{
    public struct DialogCreationOptions
    {
        public GameObject Parent { get; }

        public bool IsMainModal { get; }

        public int AnimationPatternId { get; }

        public bool CanCloseExternally { get; }

        public string DialogName { get; }

        /// <summary>
        /// With this constructor, the default is closable with pattern 0. A
        /// default(DialogCreationOptions) instead has CanCloseExternally false, because struct
        /// fields start at false.
        /// </summary>
        public DialogCreationOptions(GameObject parent = null, bool isMainModal = false, bool canCloseExternally = true, string dialogName = null, int patternId = 0)
        {
            this.IsMainModal = isMainModal;
            this.Parent = parent;
            this.CanCloseExternally = canCloseExternally;
            this.DialogName = dialogName;
            this.AnimationPatternId = patternId;
        }

        /// <summary>
        ///     Mainに開いているModalなダイアログが作られます。
        /// </summary>
        public static readonly DialogCreationOptions MainModal = new DialogCreationOptions(null, true);

        /// <summary>
        ///     Mainに開いているModalなダイアログが作られます。ただし閉じることはできません
        /// </summary>
        public static readonly DialogCreationOptions MainModalWithCanNotClose = new DialogCreationOptions(null, true, false);

        /// <summary>
        ///     親Pageに開いているModalなダイアログが作られます。
        /// </summary>
        public static readonly DialogCreationOptions PageModal = new DialogCreationOptions(null, false, true);

        /// <summary>
        ///     親Pageに開いているModalなダイアログが作られます。ただし閉じることはできません
        /// </summary>
        public static readonly DialogCreationOptions PageModalWithCanNotClose = new DialogCreationOptions(null, false, false);
    }
}
