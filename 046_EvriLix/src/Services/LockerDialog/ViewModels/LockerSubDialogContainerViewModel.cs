/*
 * Hosts sub-dialog screens, one active at a time. It activates a screen only from an
 * ActivateDialogWindowMessage that is flagged as a sub-dialog and carries Dialogs.DialogScreen. On
 * a CloseSubDialogWindowMessage it closes the active screen and then itself. Close only publishes
 * that message, so closing always goes through the aggregator.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Enums;
using EvriLix.Services.LockerDialog.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.LockerDialog.ViewModels
{
    [AppScope(scope: Scope.DialogScreen)]
    public class LockerSubDialogContainerViewModel :
        Conductor<Screen>.Collection.OneActive,
        IHandle<CloseSubDialogWindowMessage>,
        IHandle<ActivateDialogWindowMessage>
    {
        private readonly IEventAggregator _eventAggregator;

        public LockerSubDialogContainerViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public Task HandleAsync(ActivateDialogWindowMessage message, CancellationToken cancellationToken)
        {
            // Main-dialog messages, and sub-dialog messages naming another Dialogs value, complete
            // without doing anything.
            if (!message.IsSubdialog || message.Dialog != Dialogs.DialogScreen)
            {
                return Task.CompletedTask;
            }

            return ActivateItemAsync(message.DialogScreen, cancellationToken);
        }

        public async Task HandleAsync(CloseSubDialogWindowMessage message, CancellationToken cancellationToken)
        {
            // With no active item the null-coalescing yields a completed task, and the container
            // still closes itself.
            await (ActiveItem?.TryCloseAsync() ?? Task.CompletedTask);
            await TryCloseAsync();
        }

        public void Close()
        {
            // The publish is not awaited, so Close returns before the handler runs.
            _eventAggregator.PublishOnUIThreadAsync(new CloseSubDialogWindowMessage());
        }
    }
}
