namespace EvriLix.Data.Tray.Enums;

/// <summary>
/// Remote is implicitly 1, following Local.
/// </summary>
public enum RalveRiaLockerRemoteStatus
{
    Local = 0,
    Remote,
    // The name 049's remote-status handler gives a locker that is not on the cloud.
    LocalOnly = Local
}
