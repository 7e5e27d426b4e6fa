/*
 * User record whose id, timestamps, salt, UUID, email, cloud URI and subscription are all required
 * at construction. Salt is an array, so init-only stops reassignment but not changes to its
 * contents.
 */
namespace EvriLix.Shared.Data;

public record User {
    public required int Id {
        get; init;
    }

    public required DateTimeOffset CreatedAt {
        get; init;
    }

    public required DateTimeOffset UpdatedAt {
        get; init;
    }

    public required byte[] Salt {
        get; init;
    }

    public required Guid Uuid {
        get; init;
    }

    public required string Email {
        get; init;
    }

    public required string CloudUri {
        get; init;
    }

    public required UserSubscription Subscription {
        get; init;
    }
}
