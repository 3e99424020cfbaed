/*
 * Carries a dialog together with the data context it was given, as a read-only value.
 */
namespace TaskNavigation.Navigatables.Dialogs
{
    public struct DialogEventArgs
    {
        public DialogBase Dialog { get; }

        public object DataContext { get; }

        public DialogEventArgs(DialogBase dialog, object dataContext)
        {
            this.Dialog = dialog;
            this.DataContext = dataContext;
        }
    }
}
