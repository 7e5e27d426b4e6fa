/*
 * Extension methods that project job objects into info records, plus one conversion of thumbnail
 * upload data into thumbnail metadata. Each ToJobInformation overload copies id, creation time,
 * path, status and failure. It then adds the fields its job kind carries, such as size, file or
 * move flags, or a progress observable. V4 job types take their path from FileSystemPath, or
 * TargetPath for updates, while the other job types use Path.
 */
using EvriLix.JobsModule.Models;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.JobsModule.Helpers;

internal static class Mapper
{
    /// <summary>
    /// Throws ArgumentNullException if IV, Key, Tag or ObjectId is null, before anything is built;
    /// the Value of ObjectId becomes Url.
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
            Url = thumbnailUploadData.ObjectId.Value
        };
    }
    
    /// <summary>
    /// UploadStatus is Observable.Never, which emits nothing and never completes; progress comes
    /// from the job's ProgressObservable.
    /// </summary>
    public static UploadJobInfo ToJobInformation(this UploadJobV4 job)
    {
        return new UploadJobInfo
        {
            Id = job.Id,
            CreationTime = job.CreationTime,
            IsFile = job.IsFile,
            Path = job.FileSystemPath,
            Size = job.Size,
            UploadProgress = job.ProgressObservable,
            UploadStatus = R3.Observable.Never<Shared.Data.Enums.Jobs.UploadJobStatus>(),
            Status = job.Status,
            Failure = job.Failure
        };
    }
    
    /// <summary>
    /// Download progress is taken from ProgressObservable, and size is copied along with the common
    /// fields.
    /// </summary>
    public static DownloadJobInfo ToJobInformation(this DownloadJobV4 job)
    {
        return new DownloadJobInfo
        {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.FileSystemPath,
            Status = job.Status,
            Size = job.Size,
            DownloadProgress = job.ProgressObservable,
            Failure = job.Failure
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
            Failure = job.Failure
        };
    }
    
    /// <summary>
    /// TargetPath becomes Path here, and the content-change, file and move flags are copied along
    /// with size and progress.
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
            Failure = job.Failure
        };
    }
    
    /// <summary>
    /// Upload jobs outside V4 pass their own UploadProgress and UploadStatus observables straight
    /// through.
    /// </summary>
    public static UploadJobInfo ToJobInformation(this UploadJob job)
    {
        return new UploadJobInfo
        {
            Id = job.Id,
            CreationTime = job.CreationTime,
            IsFile = job.IsFile,
            Path = job.Path,
            Size = job.Size,
            UploadProgress = job.UploadProgress,
            UploadStatus = job.UploadStatus,
            Status = job.Status,
            Failure = job.Failure
        };
    }

    /// <summary>
    /// DownloadProgress is cast to an R3 Observable&lt;double&gt;, which throws
    /// InvalidCastException if it is not one, then wrapped by AsObservable so callers get a view,
    /// not the original object.
    /// </summary>
    public static DownloadJobInfo ToJobInformation(this DownloadJob job)
    {
        return new DownloadJobInfo
        {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            Size = job.Size,
            DownloadProgress = ((Observable<double>)job.DownloadProgress).AsObservable(),
            Failure = job.Failure
        };
    }

    public static DeleteJobInfo ToJobInformation(this DeleteJob job)
    {
        return new DeleteJobInfo
        {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            Failure = job.Failure
        };
    }
    
    /// <summary>
    /// Rename info adds IsMove to the common fields.
    /// </summary>
    public static RenameJobInfo ToJobInformation(this RenameJob job)
    {
        return new RenameJobInfo
        {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            IsMove = job.IsMove,
            Failure = job.Failure
        };
    }

    /// <summary>
    /// The three locker mappings copy only the common fields.
    /// </summary>
    public static CreateLockerJobInfo ToJobInformation(this CreateLockerJob job)
    {
        return new CreateLockerJobInfo
        {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            Failure = job.Failure
        };
    }

    public static RenameLockerJobInfo ToJobInformation(this RenameLockerJob job)
    {
        return new RenameLockerJobInfo
        {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            Failure = job.Failure
        };
    }

    public static DeleteLockerJobInfo ToJobInformation(this DeleteLockerJob job)
    {
        return new DeleteLockerJobInfo
        {
            Id = job.Id,
            CreationTime = job.CreationTime,
            Path = job.Path,
            Status = job.Status,
            Failure = job.Failure
        };
    }
}
