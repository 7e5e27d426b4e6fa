/*
 * Abstract base for change journal entries that records the entry's format version.
 */
using System;

namespace EvriLix.FileSystem.ChangeJournal;

public abstract class ChangeJournalEntry
{
    public Version Version { get; }

    protected ChangeJournalEntry(ushort majorVersion, ushort minorVersion)
    {
        // Versions 2.0, 3.0 and 4.0 reuse one shared static instance each, and any other pair gets
        // a new Version object.
        Version = (majorVersion, minorVersion) switch
        {
            (2, 0) => Version2,
            (3, 0) => Version3,
            (4, 0) => Version4,
            _ => new Version(majorVersion, minorVersion),
        };
    }

    private static readonly Version Version2 = new(2, 0);
    private static readonly Version Version3 = new(3, 0);
    private static readonly Version Version4 = new(4, 0);
}
