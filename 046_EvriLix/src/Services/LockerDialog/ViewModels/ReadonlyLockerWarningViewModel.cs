/*
 * A modal warning shown before a read-only locker is opened, with a box to stop future warnings.
 * The box is reset on every activation, so a reused instance starts unticked. Ok saves the opt-out
 * only when ticked, sets the modal result to Yes and closes. Close on its own leaves
 * ModalDialogResult untouched.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using EvriLix.Application;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.LockerDialog.ViewModels
{
    [AppScope(scope: Scope.DialogScreen)]
    public class ReadonlyLockerWarningViewModel : ModalDialogScreen
    {
        private readonly IUserSettingsManager _userSettingsManager;

        private bool _doNotWarnNextTime;
        public bool DoNotWarnNextTime
        {
            get => _doNotWarnNextTime;
            set => Set(ref _doNotWarnNextTime, value);
        }

        public ReadonlyLockerWarningViewModel(
            IUserSettingsManager userSettingsManager, IDialogService dialogService) : base(dialogService)
        {
            _userSettingsManager = userSettingsManager;
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            DoNotWarnNextTime = false;
            return base.OnActivateAsync(cancellationToken);
        }

        private void SaveChoice()
        {
            // The stored flag is the inverse of the box, so ticking it saves warn-before-opening
            // as false.
            _userSettingsManager.SetWarnBeforeOpeningReadonlyLocker(!DoNotWarnNextTime);
        }

        public void Close()
        {
            // The close task is not awaited.
            TryCloseAsync();
        }

        public void Ok()
        {
            if (DoNotWarnNextTime)
            {
                SaveChoice();
            }

            ModalDialogResult = DialogResult.Yes;
            Close();
        }
    }
}
