namespace EvriLix.Shared.Data;

public enum JournalTag : byte
{
    /// <summary>
    /// Stored in a byte; Unknown is 0, the default.
    /// </summary>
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
    AttrChange = 11
}
