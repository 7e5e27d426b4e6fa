/*
 * A record describing a sync root: its file id and identity, the provider's name, version and
 * status, and its hard-link, in-sync and population policy values. Every property is required at
 * construction. Being a record, two instances are equal when all of their values match.
 */
namespace EvriLix.Shared.Data;

#pragma warning disable CA1051
public record StandardSyncRootInfo
{
    public required FileId SyncRootFileId { get; init; }

    public required uint ProviderStatus { get; init; }

    public required string ProviderName { get; init; }

    public required string ProviderVersion { get; init; }

    public required SyncRootIdentity SyncRootIdentity { get; init; }

    public required uint HardLinkPolicy { get; init; }

    public required uint InSyncPolicy { get; init; }

    public required PopulationPolicyValue PopulationPolicy { get; init; }

    /// <summary>
    /// Being a struct, this value is copied with the record. Primary and Modifier must both be set
    /// in its initializer.
    /// </summary>
    public struct PopulationPolicyValue
    {
        public required uint Primary { get; init; }
        public required uint Modifier { get; init; }
    }
}
#pragma warning restore CA1051
