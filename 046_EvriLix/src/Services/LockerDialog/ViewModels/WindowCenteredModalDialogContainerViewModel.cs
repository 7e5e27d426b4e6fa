/*
 * Hosts one LockerDialogBaseViewModel at a time for a window-centred modal dialog and reports
 * closing through its Closed event. A ShowModalDialogWindowMessage activates the dialog it
 * carries. Activation subscribes to the dialog's Closed event and calls OnShown once the base
 * activation is done. When the hosted dialog closes, the container closes it, then itself, and
 * raises Closed with that dialog's event args.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

using Caliburn.Micro;
using EvriLix.Data.Client.Abstract;
using EvriLix.Data.Client.Events;
using EvriLix.Data.Client.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.LockerDialog.ViewModels
{
    [AppScope(scope: Scope.DialogScreen)]
    public class WindowCenteredModalDialogContainerViewModel : Conductor<LockerDialogBaseViewModel>.Collection.OneActive,
        IHandle<ShowModalDialogWindowMessage>
    {
        public event EventHandler<DialogWindowClosedEventArgs> Closed;

        public override async Task ActivateItemAsync(LockerDialogBaseViewModel dialog, CancellationToken cancellationToken = default)
        {
            dialog.Closed += OnHostedDialogClosed;
            await base.ActivateItemAsync(dialog, cancellationToken);
            // Runs only after the base activation has completed.
            dialog.OnShown();
        }

        public Task HandleAsync(ShowModalDialogWindowMessage message, CancellationToken cancellationToken)
        {
            return ActivateItemAsync(message.Dialog, cancellationToken);
        }

        public void Close()
        {
            // Closes neither the container nor the hosted dialog; it only raises Closed, with a
            // null type when nothing is active.
            OnClose(new DialogWindowClosedEventArgs(ActiveItem?.GetType(), DialogResult.None));
        }

        protected virtual void OnClose(DialogWindowClosedEventArgs dialogCloseEventArgs)
        {
            Closed?.Invoke(this, dialogCloseEventArgs);
        }

        /// <summary>
        /// Async void because it is an event handler; the hosted dialog closes first, then the
        /// container, and Closed is raised last.
        /// </summary>
        private async void OnHostedDialogClosed(object sender, DialogWindowClosedEventArgs e)
        {
            await (ActiveItem?.TryCloseAsync() ?? Task.CompletedTask);
            await TryCloseAsync();
            OnClose(e);
        }
    }
}
