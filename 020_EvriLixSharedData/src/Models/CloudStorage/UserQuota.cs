/*
 * Immutable snapshot of storage figures, filled once through init setters.
 */
namespace EvriLix.Shared.Data.Models.CloudStorage;

public class UserQuota
{
    public long Available { get; init; }
    public long Used { get; init; }
    public long Limit { get; init; }
    /// <summary>
    /// Stored as given, not computed from Used and Limit here.
    /// </summary>
    public double UsedFraction { get; init; }
}
