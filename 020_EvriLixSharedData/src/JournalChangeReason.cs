namespace EvriLix.Shared.Data;

/// <summary>
/// The raw reason bits of a change journal record (the USN_REASON_* flags).
/// </summary>
[Flags]
public enum JournalChangeReason : uint
{
    None = 0,
    DataOverwrite = 0x00000001,
    DataExtend = 0x00000002,
    DataTruncation = 0x00000004,
    FileCreate = 0x00000100,
    FileDelete = 0x00000200,
    RenameOldName = 0x00001000,
    RenameNewName = 0x00002000,
    BasicInfoChange = 0x00008000,
    ReparsePointChange = 0x00100000,
    Close = 0x80000000,
    All = 0xFFFFFFFF,
}
