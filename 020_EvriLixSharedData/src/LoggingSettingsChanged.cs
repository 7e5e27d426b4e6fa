/*
 * MediatR notification holding one logging flag, false unless an initializer sets it.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class LoggingSettingsChanged : INotification
{
    public bool IsDebugLoggingEnabled { get; init; }
}
