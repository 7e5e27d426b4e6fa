/*
 * Carries the old and new app state; together with the inherited PublishStrategy, all three are
 * required.
 */
using EvriLix.Shared.Data.Enums;

namespace EvriLix.Shared.Data.Messages.ApplicationState;

public class ApplicationStateChanged : CustomPublisherNotification
{
    public required AppState OldState { get; init; }
    public required AppState NewState { get; init; }
}
