/*
 * Model of an update job in the V4 set. It reports JobType.Update and passes its cancellation
 * token to the base. It holds required, init-only file, node and path details plus a settable
 * UpdatedNode.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.JobsModule.Models.Jobs.V4;

internal class UpdateJobV4 : JobV4
{
    public UpdateJobV4(CancellationToken ct) : base(ct) { }
  
    public override JobType Type => JobType.Update;

    public required FileId FileId { get; init; }
    
    public required bool IsFile { get; init; }
    
    public required bool IsContentChanged { get; init; }

    public required long Size { get; init; }

    public required NodeDestination NodeDestination { get; init; }
    
    public required NodeReference Reference { get; init; }
    
    public required Guid NodeId { get; init; }
    
    /// <summary>
    /// Can be set after construction, unlike the required init-only members; it stays null until
    /// assigned.
    /// </summary>
    public Node? UpdatedNode { get; set; }
    
    public required byte[] Hash { get; init; }
    
    public required bool IsMove { get; init; }
    
    public required bool IsRename { get; init; }
    
    public required string TargetPath { get; init; }
    
    public NodeReference? MountedRoot { get; init; }
}
