/*
 * Describes a share invitation: who sent it, the shared item's name, size, node type and whether
 * it has a thumbnail, the time it was sent, the root to mount, the granted permissions and the
 * mounts it replaces.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Models.V4;

public record Invitation
{
    /// <summary>
    /// A with-copy shares the MountsToSupersede list, so adding to it on the copy also changes the
    /// original.
    /// </summary>
    [SetsRequiredMembers]
    protected Invitation(Invitation original)
    {
        InvitationId = original.InvitationId;
        InviterId = original.InviterId;
        Name = original.Name;
        Size = original.Size;
        HasThumbnail = original.HasThumbnail;
        NodeType = original.NodeType;
        InvitedAt = original.InvitedAt;
        RootToBeMounted = original.RootToBeMounted;
        Permissions = original.Permissions;
        MountsToSupersede = original.MountsToSupersede;
    }

    public Invitation() { }

    /// <summary>
    /// These members are public fields, not init-only properties, so they can still be reassigned
    /// after the object is built.
    /// </summary>
    public required Guid InvitationId;
    public required Guid InviterId;
    public required string Name;
    public required long Size;
    public required bool HasThumbnail;
    public required NodeType NodeType;
    public required long InvitedAt;
    public required NodeReference RootToBeMounted;
    public required Permissions Permissions;
    public required List<Guid> MountsToSupersede;
}
