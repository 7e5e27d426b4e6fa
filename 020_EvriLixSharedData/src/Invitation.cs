/*
 * Describes an invitation: inviter and invitation ids, a name, size, node type, thumbnail flag,
 * time value, a node reference to mount, permissions and a list of mount ids to supersede. Every
 * member is a public required field, not a property, so it can still be reassigned after
 * construction even though the type is a record. The record's generated equality compares these
 * fields.
 */
namespace EvriLix.Shared.Data;

public record Invitation
{
    public required Guid InvitationId;

    public required Guid InviterId;

    public required string Name;

    public required long Size;

    public required bool HasThumbnail;

    public required NodeType NodeType;

    public required long InvitedAt;

    public required NodeReference RootToBeMounted;

    public required Permissions Permissions;

    /// <summary>
    /// The generated equality compares this list by reference, so two invitations holding equal ids
    /// in different list instances are not equal.
    /// </summary>
    public required List<Guid> MountsToSupersede;

    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("Invitation");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <inheritdoc/>
    protected virtual bool PrintMembers(System.Text.StringBuilder builder)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("InvitationId = ");
        builder.Append(InvitationId.ToString());
        builder.Append(", InviterId = ");
        builder.Append(InviterId.ToString());
        builder.Append(", Name = ");
        builder.Append(Name);
        builder.Append(", Size = ");
        builder.Append(Size.ToString());
        builder.Append(", HasThumbnail = ");
        builder.Append(HasThumbnail.ToString());
        builder.Append(", NodeType = ");
        builder.Append(NodeType.ToString());
        builder.Append(", InvitedAt = ");
        builder.Append(InvitedAt.ToString());
        builder.Append(", RootToBeMounted = ");
        builder.Append(RootToBeMounted);
        builder.Append(", Permissions = ");
        builder.Append(Permissions.ToString());
        builder.Append(", MountsToSupersede = ");
        // Appending the list calls its ToString, which names the list type rather than its items.
        builder.Append(MountsToSupersede);
        return true;
    }
}
