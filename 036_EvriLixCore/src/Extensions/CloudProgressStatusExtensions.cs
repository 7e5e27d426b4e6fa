using EvriLix.Core.Enums;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Extensions
{
    /// <summary>
    /// A file's sync progress as the file status and the direction that the explorer shows: locking and uploading
    /// send the file up, unlocking brings it down (as the core's actions map to them).
    /// </summary>
    public static class CloudProgressStatusExtensions
    {
        public static FileStatus ToFileStatus(this CloudProgressStatus status)
        {
            switch (status)
            {
                case CloudProgressStatus.Locking:
                case CloudProgressStatus.Uploading:
                    return FileStatus.Uploading;
                case CloudProgressStatus.Unlocking:
                    return FileStatus.Downloading;
                case CloudProgressStatus.Done:
                case CloudProgressStatus.Completed:
                    return FileStatus.Synced;
                default:
                    return FileStatus.Unknown;
            }
        }

        public static DirectionEnum ToDirectionEnum(this CloudProgressStatus status)
        {
            switch (status)
            {
                case CloudProgressStatus.Locking:
                case CloudProgressStatus.Uploading:
                    return DirectionEnum.Upload;
                case CloudProgressStatus.Unlocking:
                    return DirectionEnum.Download;
                default:
                    return DirectionEnum.Unknown;
            }
        }
    }
}
