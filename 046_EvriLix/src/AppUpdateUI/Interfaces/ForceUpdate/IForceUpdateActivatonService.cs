namespace EvriLix.AppUpdateUI.Interfaces.ForceUpdate
{
    /// <summary>
    /// The gate that the shell's screen switches pass: while a forced update holds the app it shows
    /// the forced-update screen again and answers false, so the switch is skipped.
    /// </summary>
    public interface IForceUpdateActivatonService
    {
        bool TryActivateForceUpdate();
    }
}
