/*
 * Init-only quota values; UsedFraction is stored as given, not computed from Used and Limit.
 */
namespace EvriLix.Shared.Data;

public class UserQuota {
    public long Available {
        get; init;
    }

    public long Used {
        get; init;
    }

    public long Limit {
        get; init;
    }

    public double UsedFraction {
        get; init;
    }
}
