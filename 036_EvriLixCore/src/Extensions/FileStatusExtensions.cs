using EvriLix.Data.Enums;

namespace EvriLix.Core.Extensions
{
    /// <summary>
    /// What a file's sync status means for the selected item info panel's sync switch.
    /// </summary>
    public static class FileStatusExtensions
    {
        /// <summary>
        /// The file is kept in the cloud only (offloaded, or switched to cloud-only in the panel).
        /// </summary>
        public static bool IsOffloaded(this FileStatus status) =>
            status == FileStatus.Offloaded || status == FileStatus.CloudOnly;

        /// <summary>
        /// The file is kept both locally and in the cloud (synced, or switched to local in the panel).
        /// </summary>
        public static bool IsLocalSynced(this FileStatus status) =>
            status == FileStatus.Synced || status == FileStatus.LocalSynced;
    }
}
