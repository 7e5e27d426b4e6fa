/*
 * Flag enums and control-code values named for USN change journal operations.
 */
namespace EvriLix.FileSystem;

[Flags]
public enum ChangeJournalFlags : uint
{
    None = 0x00000000,
    TrackModifiedRangesEnable = 0x00000001,
}

[Flags]
public enum SourceInformation
{
    SourceInfoNotSpecified = 0,
    DataManagement = 1,
    AuxiliaryData = 2,
    ReplicationManagement = 4,
    ClientReplicationManagement = 8,
}

/// <summary>
/// Control codes, each named for the USN journal operation it is sent with.
/// </summary>
internal enum Win32ControlCode : uint
{
    CreateUsnJournal = 590055,
    DeleteUsnJournal = 590072,
    QueryUsnJournal = 590068,
    ReadUsnJournal = 590011,
    ReadUnprivilegedUsnJournal = 590763,
    TrackModifiedRanges = 590580,
}
