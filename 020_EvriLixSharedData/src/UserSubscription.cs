/*
 * Subscription type, termination time and upgrade flag; TerminatesAt must be set but may be null.
 */
namespace EvriLix.Shared.Data;

public class UserSubscription {
    public required UserSubscriptionType Type {
        get; init;
    }

    public required DateTimeOffset? TerminatesAt {
        get; init;
    }

    public required bool CanBeUpgraded {
        get; init;
    }
}
