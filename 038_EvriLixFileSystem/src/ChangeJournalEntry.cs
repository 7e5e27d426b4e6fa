/*
 * Holds the format version shared by every change journal entry type, and defines a read-only
 * offset and length pair copied from a native USN record extent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Windows.Win32.System.Ioctl;

namespace EvriLix.FileSystem;

public abstract class ChangeJournalEntry
{
    private static readonly Version Version2 = new(2, 0);
    private static readonly Version Version3 = new(3, 0);
    private static readonly Version Version4 = new(4, 0);

    public Version Version { get; }

    protected ChangeJournalEntry(ushort majorVersion, ushort minorVersion)
    {
        // Versions 2.0, 3.0 and 4.0 reuse shared static instances so that each entry does not
        // allocate its own Version; any other pair gets a new instance.
        this.Version = (majorVersion, minorVersion) switch
        {
            (2, 0) => Version2,
            (3, 0) => Version3,
            (4, 0) => Version4,
            _ => new Version(majorVersion, minorVersion),
        };
    }
}

[StructLayout(LayoutKind.Auto)]
public readonly struct ChangeJournalEntryExtent
{
    internal ChangeJournalEntryExtent(USN_RECORD_EXTENT extent)
    {
        this.Offset = extent.Offset;
        this.Length = extent.Length;
    }

    public long Offset { get; }
    public long Length { get; }

    public override string ToString()
    {
        return $"Offset: {Offset}, Length: {Length}";
    }
}
