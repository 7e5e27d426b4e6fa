namespace EvriLix.Shared.Contracts;

/// <summary>
/// Screens take precedence in this order: Required, then Reboot, then InProgress; a lower screen is
/// not shown over a higher one.
/// </summary>
public interface IForcedUpdateScreenManager
{
    /// <summary>
    /// Only shows InProgress if RequiredScreen or RebootScreen is not present at the moment.
    /// </summary>
    Task ActivateInProgress(CancellationToken cancellationToken = default);

    /// <summary>
    /// Shows the required update screen whatever other screen is present.
    /// </summary>
    Task ActivateRequiredScreen(CancellationToken cancellationToken = default);

    /// <summary>
    /// Only shows RebootScreen if RequiredScreen is not present at the moment.
    /// </summary>
    Task ActivateSystemRebootScreen(CancellationToken cancellationToken = default);

    /// <summary>
    /// Has no precedence rule stated for it.
    /// </summary>
    Task ActivateAppShutdownScreen(CancellationToken cancellationToken = default);
}
