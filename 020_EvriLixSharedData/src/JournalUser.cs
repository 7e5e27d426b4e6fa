/*
 * Pairs an identity id with permissions and an access type. All three are public fields that stay
 * assignable after construction and take part in the record's generated value equality.
 */
namespace EvriLix.Shared.Data;

public record JournalUser
{
    public required Guid IdentityId;

    public required Permissions Permissions;

    public required AccessType AccessType;

    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("JournalUser");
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
        // Throws InsufficientExecutionStackException instead of overflowing the stack when
        // printing recurses too deeply.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("IdentityId = ");
        builder.Append(IdentityId.ToString());
        builder.Append(", Permissions = ");
        builder.Append(Permissions.ToString());
        builder.Append(", AccessType = ");
        builder.Append(AccessType.ToString());
        return true;
    }
}
