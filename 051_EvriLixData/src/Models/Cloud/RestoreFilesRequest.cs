using System;

namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// A file in a locker's trash bin to be restored: the file's cloud id and its locker's id.
    /// </summary>
    public class RestoreFilesRequest
    {
        public Guid ParentId { get; set; }

        public Guid FileId { get; set; }
    }
}
