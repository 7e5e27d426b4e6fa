/*
 * Base record for operation inputs. ToString gives the FileId, or "---" when it is null, and
 * serves as the operation's display name. PrintMembers limits the record's generated printing to
 * FileId and ParentOperationId.
 */
using System.Text;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal abstract record OperationInput
{
    public virtual FileId? FileId { get; init; }
    
    public Guid? ParentOperationId { get; set; }
    
    public override string ToString()
    {
        return FileId?.ToString() ?? "---";
    }

    protected virtual bool PrintMembers(StringBuilder builder)
    {
        builder.Append("FileId = ");
        builder.Append(FileId);
        builder.Append(", ParentOperationId = ");
        builder.Append(ParentOperationId);
        return true;
    }
}
