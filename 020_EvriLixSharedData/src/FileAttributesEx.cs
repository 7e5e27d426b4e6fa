using System;

namespace EvriLix.Shared.Data
{
    /// <summary>
    /// Bit positions follow the Windows FILE_ATTRIBUTE values, so a native attribute word can be
    /// cast directly.
    /// </summary>
    [Flags]
    public enum FileAttributesEx
    {
        None = 0,

        ReadOnly = 1 << 0,
        Hidden = 1 << 1,
        System = 1 << 2,
        Directory = 1 << 4,
        Archive = 1 << 5,
        Device = 1 << 6,
        Normal = 1 << 7,
        Temporary = 1 << 8,
        SparseFile = 1 << 9,
        ReparsePoint = 1 << 10,
        Compressed = 1 << 11,
        Offline = 1 << 12,
        NotContentIndexed = 1 << 13,
        Encrypted = 1 << 14,
        IntegrityStream = 1 << 15,
        Virtual = 1 << 16,
        NoScrubData = 1 << 17,
        EA = 1 << 18,
        Pinned = 1 << 19,
        Unpinned = 1 << 20,
        /// <summary>
        /// Shares bit 18 with EA, as in Windows; ToString and HasFlag cannot tell the two apart.
        /// </summary>
        RecallOnOpen = 1 << 18,
        RecallOnDataAccess = 1 << 22,

        // The names ActivityDatabase classifies journal records by; INSIDE_LOCKER is the app's own
        // bit, above the Windows ones, set on items under a locker.
        DIRECTORY = Directory,
        // The Win32 names the journal classifier, dispatcher and placeholder code read.
        FILE_ATTRIBUTE_SYSTEM = System,
        FILE_ATTRIBUTE_DIRECTORY = Directory,
        FILE_ATTRIBUTE_REPARSE_POINT = ReparsePoint,
        FILE_ATTRIBUTE_OFFLINE = Offline,
        FILE_ATTRIBUTE_PINNED = Pinned,
        FILE_ATTRIBUTE_UNPINNED = Unpinned,
        FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS = RecallOnDataAccess,
        INSIDE_LOCKER = 1 << 30,
        // The excluded pin state: both pin bits at once (see FileAttributesExtensions.IsExcluded).
        PinStateExcluded = Pinned | Unpinned,
    }
}
