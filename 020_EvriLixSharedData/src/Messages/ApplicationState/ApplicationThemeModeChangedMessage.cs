/*
 * Notification carrying the theme mode; IsDarkMode stays false when it is not set.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages.ApplicationState;

public class ApplicationThemeModeChangedMessage : INotification
{
    public bool IsDarkMode { get; init; }
}
