/*
 * Tracks every dialog shown through groups created here and decides which one is current: each
 * group carries an integer order, and the dialog shown last in the highest order is current. The
 * manager subscribes to each group's Showing and Closing events to maintain an ordered dialog
 * list, and drops a group and its shown dialogs when the page token is cancelled. An optional
 * external-close stream drives a loop that closes the current dialog on each signal when that
 * dialog allows it and has loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using GeneratedCommon.ApplicationModel;
using GeneratedCommon.Tasks;
using WelneLio.Resource;
using SystemAsync;
using UnityEngine;

namespace TaskNavigation.Navigatables.Dialogs
{
    public class DialogManager
    {
        private IResourceProvider _resourceProvider;

        /// <summary>
        /// OrderBy is stable, so for equal orders the most recently added entry wins; with an empty
        /// list the default struct gives a null Dialog.
        /// </summary>
        private DialogBase CurrentDialog => _dialogs.OrderBy(x => x.Order).LastOrDefault().Dialog;

        /// <summary>
        /// When no dialog is showing, external closing is allowed.
        /// </summary>
        public bool CanCloseExternally => CurrentDialog?.CanCloseExternally ?? true;

        public bool IsShowing => _dialogs.Count > 0;


        public bool IsActive(DialogBase dialogBase) => dialogBase == CurrentDialog;

        private struct OrderedDialogGroup
        {
            public int Order { get; }
            public DialogGroup Group { get; }

            public OrderedDialogGroup(int order, DialogGroup group)
            {
                Order = order;
                Group = group;
            }
        }

        private struct OrderedDialog
        {
            public int Order { get; }
            public DialogBase Dialog { get; }

            public OrderedDialog(int order, DialogBase dialog)
            {
                Order = order;
                Dialog = dialog;
            }

            public bool Equals(int order, DialogBase dialog) => order == Order && dialog == Dialog;
        }

        private List<OrderedDialogGroup> _groups = new List<OrderedDialogGroup>();
        /// <summary>
        /// Entries are added on Showing and removed on Closing, so a dialog stops being current as
        /// soon as it begins to close.
        /// </summary>
        private List<OrderedDialog> _dialogs = new List<OrderedDialog>();

        public DialogManager(IObservable<Null> externallyClosed, IResourceProvider provider = null)
        {
            // The loop runs unawaited for the manager's lifetime and ends only when the stream
            // completes or errors.
            if (externallyClosed != null) CloseLoop(externallyClosed).FireAndForget();
            _resourceProvider = provider;
        }

        public DialogGroup Create(GameObject mainObject, GameObject pageObject, CancellationToken pageCt, int order)
        {
            var group = new DialogGroup(mainObject, pageObject, _resourceProvider, pageCt);
            var orderdGroup = new OrderedDialogGroup(order, group);
            var disposable = Add(orderdGroup);

            // A page token that is already cancelled undoes the registration at once, but the
            // group is still returned.
            if (pageCt != CancellationToken.None)
            {
                if (pageCt.IsCancellationRequested)
                {
                    Remove(orderdGroup, disposable);
                } 
                else
                {
                    IDisposable subscription = null;
                    // The callback disposes its own registration before removing the group.
                    subscription = pageCt.Register(() =>
                    {
                        subscription?.Dispose();
                        Remove(orderdGroup, disposable);
                    });
                }
            }

            return group;
        }

        private IDisposable Add(OrderedDialogGroup orderdGroup)
        {
            _groups.Add(orderdGroup);

            var disposable = new CompositeDisposable();
            disposable.Add(orderdGroup.Group.DialogShowing.Subscribe(arg => OnDialogShowing(orderdGroup.Order, arg.Dialog)));
            disposable.Add(orderdGroup.Group.DialogClosing.Subscribe(arg => OnDialogClosing(orderdGroup.Order, arg.Dialog)));

            return disposable;
        }

        /// <summary>
        /// The event subscriptions are disposed first, so closing events from the removed group no
        /// longer reach the manager. Its dialogs that are still shown are then removed from
        /// _dialogs without being closed here.
        /// </summary>
        private void Remove(OrderedDialogGroup orderdGroup, IDisposable disposable)
        {
            disposable.Dispose();
            _groups.Remove(orderdGroup);

            var toClose = orderdGroup.Group.ShownDialogs.ToArray();
            foreach (var dialogBase in toClose) OnDialogClosing(orderdGroup.Order, dialogBase);
        }

        private void OnDialogShowing(int order, DialogBase dialog)
        {
            _dialogs.Add(new OrderedDialog(order, dialog));
        }

        private void OnDialogClosing(int order, DialogBase dialog)
        {
            // The index is that of the first matching entry, or the list count when none matches;
            // e.g. with three entries and no match the index is 3 and nothing is removed, and a
            // duplicate entry loses only its first copy.
            var index = _dialogs.TakeWhile(x => !x.Equals(order, dialog)).Count();
            if (_dialogs.Count > index) _dialogs.RemoveAt(index);
        }

        private async Task CloseLoop(IObservable<Null> externallyClosed)
        {
            var cts = new CancellationTokenSource();
            var disposable = new CompositeDisposable();
            disposable.Add(Disposable.Create(() => cts.Cancel()));
            // Completion or error of the stream disposes the composite, which cancels cts and ends
            // the loop.
            disposable.Add(
                externallyClosed.Subscribe(
                    _ => { },
                    _ => { disposable.Dispose(); },
                    () => { disposable.Dispose(); }
                ));

            while (!cts.IsCancellationRequested)
            {
                await externallyClosed.ToFirstTask(cts.Token, false);
                if (cts.IsCancellationRequested)
                {
                    break;
                }

                var current = CurrentDialog;
                // Signals are ignored while no dialog is showing, while the current dialog forbids
                // external closing, or before it has loaded.
                if (current == null || !current.CanCloseExternally || !current.IsLoaded)
                {
                    continue;
                }

                // A failed close is reported to the application instead of ending the loop.
                var closeResult = await current.CloseAsync().NoThrow(true);
                if (closeResult.Exception != null) GeneratedCommon.ApplicationModel.Application.Current.ReportUnhandledException(closeResult.Exception);
            }
        }
    }
}
