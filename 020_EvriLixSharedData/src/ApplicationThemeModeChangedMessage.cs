/*
 * MediatR notification holding one theme flag, false unless an initializer sets it.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class ApplicationThemeModeChangedMessage : INotification
{
    public bool IsDarkMode { get; init; }
}
