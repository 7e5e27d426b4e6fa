using MediatR;

namespace EvriLix.Shared.Data.Messages.Authentication;

/// <summary>
/// Login and registration flags are sent together, so both can be true or both false.
/// </summary>
public class AuthProgressMessage(bool loginInProgress, bool registerInProgress) : INotification
{
    /// <summary>
    /// Whether a login is currently in progress or not
    /// </summary>
    public bool LoginInProgress { get; } = loginInProgress;

    /// <summary>
    /// Whether a registration is currently in progress or not
    /// </summary>
    public bool RegisterInProgress { get; } = registerInProgress;
}
