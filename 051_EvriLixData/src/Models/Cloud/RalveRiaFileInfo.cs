using System;
using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// A file or folder of a locker as the sync core lists it, with its sync state and its error,
    /// if any.
    /// </summary>
    public class RalveRiaFileInfo
    {
        public Guid Id { get; set; }
        public string Path { get; set; }
        public DateTime ModificationTime { get; set; }
        public long Size { get; set; }
        public CloudItemType Type { get; set; }
        public DirectionEnum Direction { get; set; }
        public FileStatus FileStatus { get; set; }
        public SyncStatus SyncStatus { get; set; }
        public RalveRiaError Error { get; set; }
        public string IconBase64 { get; set; }
    }
}
