/*
 * Model of a V4 upload job reporting JobType.Upload, with required init-only file and destination
 * details and a CreatedNode that can be set later.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.JobsModule.Models.Jobs.V4;

internal class UploadJobV4 : JobV4
{
    public UploadJobV4(CancellationToken ct) : base(ct) { }
    
    public override JobType Type => JobType.Upload;

    public required FileId FileId { get; init; }
    
    public required bool IsFile { get; init; }

    public required long Size { get; init; }

    public required NodeDestination NodeDestination { get; init; }

    public Node? CreatedNode { get; set; }
}
