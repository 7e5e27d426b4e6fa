using MediatR;

namespace EvriLix.Shared.Data.Messages.ApplicationState;

/// <summary>
/// This message results in the LoggingManager applying the required logging configuration once it is handled.
/// </summary>
public class LoggingSettingsChanged : INotification
{
    /// <summary>
    /// False when unset, which switches debug logging off.
    /// </summary>
    public bool IsDebugLoggingEnabled { get; init; }
}
