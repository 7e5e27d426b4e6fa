/*
 * Base for locker dialog view models: Close publishes a close request on the UI thread tagged with
 * the runtime type of the closing dialog.
 */
using Caliburn.Micro;
using EvriLix.Services.LockerDialog.Messages;

namespace EvriLix.Services.LockerDialog.ViewModels
{
    public class LockerDialogBaseViewModel : Screen
    {
        protected readonly IEventAggregator EventAggregator;

        public LockerDialogBaseViewModel(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        public virtual void Close()
        {
            // GetType returns the derived dialog's type, so the message identifies the concrete
            // dialog, not this base class.
            EventAggregator.PublishOnUIThread(new CloseDialogWindowMessage(GetType()));
        }
    }
}
