/*
 * Shows the app's fixed set of Windows toasts: an NPS prompt, update success, forced or background
 * update reboot, restart or shutdown notices, and a crash notice. None of them take arguments.
 */
namespace EvriLix.Shared.Contracts.Core;

public interface IWindowsToastNotifier
{
    void ShowNpsToast();

    void ShowUpdateSuccessToast();

    void ShowForcedUpdateRequiredToast();

    void ShowForcedUpdateSystemRebootToast();

    void ShowBackgroundUpdateSystemRebootToast();

    void ShowBackgroundUpdateAppRestartToast();

    void ShowForcedUpdateAppShutdownToast();

    void ShowBackgroundUpdateAppShutdownToast();

    void ShowAppCrashed();
}
