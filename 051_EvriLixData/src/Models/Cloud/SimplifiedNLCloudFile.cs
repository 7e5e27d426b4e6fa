using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.SystemBase;

namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// The few facts about a cloud file that travel between the processes: which file it is, where
    /// it is (and, for a move, where it goes), how it synced and its error, if any. It is an ICloudFile
    /// for the tray's converter, which reads no more than these.
    /// </summary>
    public class SimplifiedNLCloudFile : ICloudFile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string NewPath { get; set; }
        public DirectionEnum Direction { get; set; }
        public CloudItemType Type { get; set; }
        public FileStatus Status { get; set; }
        public SyncStatus StatusCode { get; set; }
        public CloudFileError Error { get; set; }
        public int AverageSpeed { get; set; }
        public string IconBase64 { get; set; }
        public string Extension => IO.GetExtension(Name);

        /// <summary>
        /// The sync error's code; a file without an error has the default one.
        /// </summary>
        public int Code => Error?.Code ?? default;

        public SimplifiedNLCloudFile() { }

        public SimplifiedNLCloudFile(ICloudFile cloudFile)
        {
            Id = cloudFile.Id;
            Name = cloudFile.Name;
            Path = cloudFile.Path;
            Direction = cloudFile.Direction;
            Type = cloudFile.Type;
            Status = cloudFile.Status;
            StatusCode = cloudFile.StatusCode;
            Error = cloudFile.Error;
        }
    }
}
