using System.Runtime.Serialization;

namespace EvriLix.Data.Enums
{
    /// <summary>
    /// Sync status of a file; members with EnumMember serialize as their spaced names, such as
    /// "Soft Error", when a string enum converter honors that attribute.
    /// </summary>
    public enum FileStatus
    {
        /// <summary>
        /// None and NoStatus are separate values.
        /// </summary>
        None,
        Synced,
        Uploading,
        Downloading,
        Offloaded,
        Conflicted,
        TooLarge,
        Mixed,
        Success,
        [EnumMember(Value = "Soft Error")]
        SoftError,
        [EnumMember(Value = "Normal Error")]
        NormalError,
        [EnumMember(Value = "Conflict")]
        Conflict,
        [EnumMember(Value = "Fatal Error")]
        FatalError,
        [EnumMember(Value = "No Status")]
        NoStatus,
        [EnumMember(Value = "File Ignored")]
        FileIgnored,
        [EnumMember(Value = "File Locked")]
        FileLocked,
        [EnumMember(Value = "Restoration")]
        Restoration,
        [EnumMember(Value = "Detail Error")]
        DetailError,
        [EnumMember(Value = "Blacklisted Error")]
        BlacklistedError,
        /// <summary>
        /// Separate from TooLarge; the two serialize to different names.
        /// </summary>
        [EnumMember(Value = "File Too Large")]
        FileTooLarge,

        // The statuses that the file index (part 006) gives its items.
        Unknown,
        Local,
        New,
        Pending,
        Updated,
        Uploaded,
        Error,
        Failed,

        // The statuses that the hosted program's file explorer (part 046) gives its items: own
        // values, not aliases, since the status helpers key a dictionary by every member.
        CloudOnly,
        LocalOnly,
        LocalSynced,
        Download,
        Upload,
        Syncing,
        Queued,
        Offline,
        Updating,
        Onloading,
        MovedToCloud,
        DownloadedOffloaded,
        NotSynced,
        IndexingComplete,

        // The statuses that 049's cloud handlers and status helpers give the core's files: own values too.
        Encrypted,
        TenDayEncrypted,
        Offloading,
        Downloaded,
        Missing,
        ErrorLocalSync,
        ErrorDownload,
        Online,
        Locked,
        Unlocked,

        // An item of the locker that is not on the disk (046's drag and drop copies none): an own value.
        LockerItemMissingFromFileSystem,

        // 046's FileSyncStatusService: a folder of a locker whose files still wait to be encrypted (an own value).
        Encryption
    }
}
