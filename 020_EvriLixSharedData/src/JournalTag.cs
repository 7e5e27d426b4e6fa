/*
 * One-byte tags for journal records, each with an explicit value, so reordering members leaves
 * stored tag values unchanged.
 */
namespace EvriLix.Shared.Data;

/// <summary>
/// Backed by byte, so any new tag must stay within 0 to 255.
/// </summary>
public enum JournalTag : byte
{
    Unknown = 0,
    DeletedTracked = 1,
    DeletedUntracked = 2,
    PlaceholderDir = 3,
    PlaceholderFile = 4,
    NewDir = 5,
    NewFile = 6,
    Moved = 7,
    Renamed = 8,
    Updated = 9,
    CfOp = 10,
    AttrChange = 11,

    // The tags ActivityDatabase.ClassifyTag gives journal records.
    LockerItemDeleted = 12,
    NonLockerItemDeleted = 13,
    LockerFolderCreated = 14,
    LockerFileAdded = 15,
    NonLockerFolderCreated = 16,
    NonLockerFileAdded = 17,
    RenameSourcePath = 18,
    RenameTargetPath = 19,
    BasicInfoChanged = 20,
    SecurityAttributesChanged = 21,
    DataChanged = 22,
    Uncategorized = 23
}
