/*
 * Record of a sync root's standard settings, with the policies kept as raw unsigned values; every
 * property is required, so all must be set when it is created.
 */
namespace EvriLix.Shared.Data.Models.CloudFilter;

public record StandardSyncRootInfo
{
    public required FileSystem.FileId SyncRootFileId { get; init; }
    public required uint ProviderStatus { get; init; }
    public required string ProviderName { get; init; }
    public required string ProviderVersion { get; init; }
    public required SyncRootIdentity SyncRootIdentity { get; init; }
    public required uint HardLinkPolicy { get; init; }
    public required uint InSyncPolicy { get; init; }
    public required PopulationPolicyValue PopulationPolicy { get; init; }

    /// <summary>
    /// The population policy, split into a primary value and a modifier value.
    /// </summary>
    public struct PopulationPolicyValue
    {
        public required uint Primary { get; init; }
        public required uint Modifier { get; init; }
    }
}
