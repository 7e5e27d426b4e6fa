namespace EvriLix.Data.Tray.Enums;

/// <summary>
/// Remote is implicitly 1, following Local.
/// </summary>
public enum RalveRiaLockerRemoteStatus
{
    Local = 0,
    Remote
}
