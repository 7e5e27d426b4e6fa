/*
 * Each method shows one fixed toast and takes no arguments, so the caller picks the message by
 * which method it calls.
 */
namespace EvriLix.Shared.Contracts;

/// <summary>
/// One method per update, crash, memory or survey toast.
/// </summary>
public interface IWindowsToastNotifier
{
    public void ShowUpdateSuccessToast();

    /// <summary>
    /// Update toasts come in forced and background variants for reboot and shutdown.
    /// </summary>
    public void ShowForcedUpdateRequiredToast();

    public void ShowForcedUpdateSystemRebootToast();

    public void ShowBackgroundUpdateSystemRebootToast();

    public void ShowBackgroundUpdateAppRestartToast();

    public void ShowForcedUpdateAppShutdownToast();

    public void ShowBackgroundUpdateAppShutdownToast();

    public void ShowAppCrashed();

    public void ShowAppOutOfMemory();

    public void ShowNpsToast();
}
