/*
 * Converts internal job records into the info objects handed to callers, one ToJobInformation
 * overload per job type, plus a thumbnail metadata converter. The V4 records read FileSystemPath
 * and their ProgressObservable, and turn an empty Guid node id or a zero file id into null through
 * the two private helpers. The other records copy Path and their own progress and status streams
 * and leave the node and file ids unset.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.JobsModule;

internal static class Mapper
{
    /// <summary>
    /// Checks each of IV, Key, Tag and ObjectId first, so a missing value throws
    /// ArgumentNullException before any metadata is built; Url takes ObjectId.Value.
    /// </summary>
    public static ThumbnailMetadata ToThumbnailMetadata(this ThumbnailUploadData thumbnailUploadData)
    {
        ArgumentNullException.ThrowIfNull(thumbnailUploadData.IV);
        ArgumentNullException.ThrowIfNull(thumbnailUploadData.Key);
        ArgumentNullException.ThrowIfNull(thumbnailUploadData.Tag);
        ArgumentNullException.ThrowIfNull(thumbnailUploadData.ObjectId);

        return new ThumbnailMetadata
        {
            IV = thumbnailUploadData.IV,
            Key = thumbnailUploadData.Key,
            Tag = thumbnailUploadData.Tag,
            Url = thumbnailUploadData.ObjectId.Value,
        };
    }

    /// <summary>
    /// UploadStatus is Observable.Never, so subscribers get no status events from this info; NodeId
    /// is null only when CreatedNode is null, since it does not go through ToNodeId.
    /// </summary>
    public static UploadJobInfo ToJobInformation(this UploadJobV4 job)
    {
        return new UploadJobInfo {
            Id = job.Id,
            CreationTime = job.CreationTime,
            IsFile = job.IsFile,
            Path = job.FileSystemPath,
            Size = job.Size,
            UploadProgress = job.ProgressObservable,
            UploadStatus = Observable.Never<UploadJobStatus>(),
            Status = job.Status,
            Failure = job.Failure,
            FileId = ToFileId(job.FileId),
            NodeId = job.CreatedNode?.NodeId,
        };
    }

    /// <summary>
    /// The node id comes from Identity and goes through ToNodeId, so an empty Guid becomes null.
    /// </summary>
    public static DownloadJobInfo ToJobInformation(this DownloadJobV4 job)
    {
        return new DownloadJobInfo {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.FileSystemPath,
            Status = job.Status,
            Size = job.Size,
            DownloadProgress = job.ProgressObservable,
            Failure = job.Failure,
            NodeId = ToNodeId(job.Identity.NodeId),
        };
    }

    public static DeleteJobInfo ToJobInformation(this DeleteJobV4 job)
    {
        return new DeleteJobInfo
        {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.FileSystemPath,
            Status = job.Status,
            Failure = job.Failure,
            NodeId = ToNodeId(job.NodeId),
        };
    }

    /// <summary>
    /// Path comes from TargetPath; Node is dereferenced without a null check, so a job with no Node
    /// throws here.
    /// </summary>
    public static UpdateJobInfo ToJobInformation(this UpdateJobV4 job)
    {
        return new UpdateJobInfo
        {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.TargetPath,
            Status = job.Status,
            IsContentChanged = job.IsContentChanged,
            IsFile = job.IsFile,
            IsMove = job.IsMove,
            Size = job.Size,
            UpdateProgress = job.ProgressObservable,
            Failure = job.Failure,
            FileId = ToFileId(job.FileId),
            NodeId = ToNodeId(job.Node.NodeId),
        };
    }

    /// <summary>
    /// Unlike the V4 overload, status updates come from the job's own UploadStatus stream.
    /// </summary>
    public static UploadJobInfo ToJobInformation(this UploadJob job) {
        return new UploadJobInfo {
            Id = job.Id,
            CreationTime = job.CreationTime,
            IsFile = job.IsFile,
            Path = job.Path,
            Size = job.Size,
            UploadProgress = job.UploadProgress,
            UploadStatus = job.UploadStatus,
            Status = job.Status,
            Failure = job.Failure,
        };
    }

    /// <summary>
    /// Progress is exposed through AsObservable rather than by handing out DownloadProgress itself.
    /// </summary>
    public static DownloadJobInfo ToJobInformation(this DownloadJob job) {
        return new DownloadJobInfo {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            Size = job.Size,
            DownloadProgress = job.DownloadProgress.AsObservable(),
            Failure = job.Failure,
        };
    }

    public static DeleteJobInfo ToJobInformation(this DeleteJob job) {
        return new DeleteJobInfo {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            Failure = job.Failure,
        };
    }

    /// <summary>
    /// Adds IsMove to the common fields that the delete and locker mappers also copy.
    /// </summary>
    public static RenameJobInfo ToJobInformation(this RenameJob job) {
        return new RenameJobInfo {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            IsMove = job.IsMove,
            Failure = job.Failure,
        };
    }

    public static CreateLockerJobInfo ToJobInformation(this CreateLockerJob job) {
        return new CreateLockerJobInfo {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            Failure = job.Failure,
        };
    }

    public static RenameLockerJobInfo ToJobInformation(this RenameLockerJob job) {
        return new RenameLockerJobInfo {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            Failure = job.Failure,
        };
    }

    /// <summary>
    /// An empty Guid means no node: Guid.Empty yields null, and any other value passes through.
    /// </summary>
    private static Guid? ToNodeId(Guid nodeId) => nodeId != Guid.Empty ? nodeId : null;

    /// <summary>
    /// Compares the underlying long value: a FileId whose value is 0 yields null, while 42 stays
    /// 42.
    /// </summary>
    private static FileId? ToFileId(FileId fileId) => (long)fileId != 0 ? fileId : null;

    public static DeleteLockerJobInfo ToJobInformation(this DeleteLockerJob job) {
        return new DeleteLockerJobInfo {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            Failure = job.Failure,
        };
    }
}
