using EvriLix.Application;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Enums;

namespace EvriLix.OnboardingUI.ViewModels
{
    /// <summary>
    /// The welcome dialog that the shell shows (through the locker dialog service) while onboarding
    /// has not been passed; the dialog only closes.
    /// </summary>
    public class WelcomeViewModel : ModalDialogScreen
    {
        public WelcomeViewModel(IDialogService dialogService)
            : base(dialogService)
        {
        }

        public override DialogType DialogType => DialogType.WelcomeDialog;
    }
}
