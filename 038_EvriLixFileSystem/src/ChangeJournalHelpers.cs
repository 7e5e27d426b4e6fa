/*
 * Reduces a raw journal reason bit set to the coarser FileJournalChangeType flags. Rename, create,
 * delete, attribute and reparse-point bits each map to their own flag and are removed from a
 * working copy. Whatever is left after a final mask is reported as a data change.
 */
using EvriLix.Shared.Data;
using ChangeReason = EvriLix.Shared.Data.JournalChangeReason;

namespace EvriLix.FileSystem;

public static class ChangeJournalHelpers
{
    public static FileJournalChangeType MapChangesEnum(ChangeReason reason)
    {
        var changes = FileJournalChangeType.None;
        // rest starts as the reason with its highest bit cleared. Each handled flag is then taken
        // out of it, so that only unclassified bits can reach the Data check.
        var rest = reason & unchecked((ChangeReason)int.MaxValue);
        if (reason.HasFlag((ChangeReason.RenameNewName)))
        {
            changes |= FileJournalChangeType.Renamed;
            // XOR clears the bit here only because the HasFlag check above just proved that it is
            // set.
            rest ^= ChangeReason.RenameNewName;
        }

        if (reason.HasFlag(ChangeReason.RenameOldName))
        {
            // The old-name half of a rename is removed without adding a flag, so it alone never
            // produces a change.
            rest ^= ChangeReason.RenameOldName;
        }

        if (reason.HasFlag(ChangeReason.FileCreate))
        {
            changes |= FileJournalChangeType.Created;
            rest ^= ChangeReason.FileCreate;
        }

        if (reason.HasFlag(ChangeReason.FileDelete))
        {
            changes |= FileJournalChangeType.Deleted;
            rest ^= ChangeReason.FileDelete;
        }

        // From here on, checks test rest instead of reason and clear bits with explicit masks.
        if (rest.HasFlag(ChangeReason.BasicInfoChange))
        {
            changes |= FileJournalChangeType.AttributesChanged;
            rest &= unchecked((ChangeReason)0xffff7fff); // remove BasicInfoChange flag
        }

        if (rest.HasFlag(ChangeReason.ReparsePointChange))
        {
            changes |= FileJournalChangeType.LinkChanged;
            rest &= unchecked((ChangeReason)0xffefffff); // remove ReparsePointChange flag
        }

        // For example, FileCreate | RenameNewName yields Created | Renamed, and rest is empty
        // here, so Data is not added.
        rest &= unchecked((ChangeReason)0xff90b38f); // Remove all flags that we don't care about
        if (rest != 0)
        {
            changes |= FileJournalChangeType.Data;
        }

        return changes;
    }
}
