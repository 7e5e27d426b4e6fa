using System;
using EvriLix.Core.Enums;

namespace EvriLix.Cloud.RalveRia.Data
{
    /// <summary>
    /// Represents the progress of a file being uploaded or downloaded as part of a synchronization task. 
    /// </summary>
    public class RalveRiaSyncFileStatusReportUnit
    {
        /// <summary>
        /// Relative path of the file in the Locker folder structure
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// RalveRia's unique identifier of the file being uploaded/downloaded.
        /// </summary>
        public Guid NodeID { get; set; }
        /// <summary>
        /// Total content size of the file being uploaded/downloaded in bytes
        /// </summary>
        public long FileSize { get; set; }
        /// <summary>
        /// Current upload/download progress in percent (0 - 100)
        /// </summary>
        public double ProgressPercent { get; set; }
        /// <summary>
        /// Current file upload/download status.
        /// </summary>
        public CloudProgressStatus ProgressStatus { get; set; }
    }
}
