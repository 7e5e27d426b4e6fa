using System;

namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// A file in a locker's trash bin to be deleted for good: the file's cloud id and its locker's id.
    /// </summary>
    public class HardDeleteFilesRequest
    {
        public Guid ParentId { get; set; }

        public Guid FileId { get; set; }
    }
}
