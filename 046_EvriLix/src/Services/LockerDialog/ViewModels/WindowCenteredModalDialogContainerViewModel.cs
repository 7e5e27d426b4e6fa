using System;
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

        /// <summary>
        /// Subscribes before activating, so a close raised during activation or OnShown still
        /// reaches this container.
        /// </summary>
        public override void ActivateItem(LockerDialogBaseViewModel dialog)
        {
            dialog.Closed += OnHostedDialogClosed;
            base.ActivateItem(dialog);
            dialog.OnShown();
        }

        public void Handle(ShowModalDialogWindowMessage message)
        {
            ActivateItem(message.Dialog);
        }

        public void Close()
        {
            OnClose(new DialogWindowClosedEventArgs(ActiveItem?.GetType(), DialogResult.None));
        }

        protected virtual void OnClose(DialogWindowClosedEventArgs dialogCloseEventArgs)
        {
            Closed?.Invoke(this, dialogCloseEventArgs);
        }

        /// <summary>
        /// Closes the hosted dialog, then this container, then forwards the dialog's own event args
        /// so listeners see its result.
        /// </summary>
        private void OnHostedDialogClosed(object sender, DialogWindowClosedEventArgs e)
        {
            ActiveItem?.TryClose();
            TryClose();
            OnClose(e);
        }
    }
}
