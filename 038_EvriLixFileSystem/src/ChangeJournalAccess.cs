using System.ComponentModel;
using System.Runtime.InteropServices;
using EvriLix.Shared;
using EvriLix.Shared.Data;
using Windows.Win32.Foundation;
using Windows.Win32.System.Ioctl;
using ChangeReason = EvriLix.Shared.Data.JournalChangeReason;

namespace EvriLix.FileSystem;

/// <summary>
/// The state of a volume's USN change journal. An ID of 0 means the volume keeps no journal.
/// </summary>
public readonly record struct JournalData(ulong ID, Usn FirstUSN, Usn NextUSN, Usn MaximumUSN);

/// <summary>
/// Reads the USN change journal of the volume whose handle it is given: its state (Data) and its
/// records from a USN on.
/// </summary>
public sealed class ChangeJournalAccess
{
    private const int ReadBufferLength = 64 * 1024;
    private readonly SafeHandleReference _driveHandleReference;

    public ChangeJournalAccess(SafeHandleReference driveHandleReference)
    {
        _driveHandleReference = driveHandleReference;
        RefreshJournalData();
    }

    public JournalData Data { get; private set; }

    /// <summary>
    /// Queries the journal again. A volume without an active journal gives an ID of 0.
    /// </summary>
    public void RefreshJournalData()
    {
        var data = default(USN_JOURNAL_DATA_V0);
        try
        {
            Win32DeviceControl.ControlWithOutput(_driveHandleReference, Win32ControlCode.QueryUsnJournal, ref data);
        }
        catch (Win32Exception e) when (e.IsWin32Error(WIN32_ERROR.ERROR_JOURNAL_NOT_ACTIVE) ||
                                       e.IsWin32Error(WIN32_ERROR.ERROR_JOURNAL_DELETE_IN_PROGRESS))
        {
            Data = default;
            return;
        }

        Data = new JournalData(data.UsnJournalID, data.FirstUsn, data.NextUsn, data.MaxUsn);
    }

    /// <summary>
    /// The records from startUsn on (inclusive) whose reasons meet reasonMask, read lazily buffer by
    /// buffer until the end of the journal, as V2 and V3 records (the ones that the callers read). returnOnlyOnClose keeps only the records written when a
    /// handle closes; timeout is handed to the read as its wait limit.
    /// </summary>
    public IEnumerable<ChangeJournalEntry> GetEntries(Usn startUsn, ChangeReason reasonMask, bool returnOnlyOnClose, TimeSpan timeout)
    {
        var input = new ReadUsnJournalData
        {
            StartUsn = startUsn.Value,
            ReasonMask = (uint)reasonMask,
            ReturnOnlyOnClose = returnOnlyOnClose ? 1u : 0u,
            Timeout = (ulong)timeout.TotalSeconds,
            BytesToWaitFor = 0,
            UsnJournalID = Data.ID,
            MinMajorVersion = 2,
            MaxMajorVersion = 3,
        };

        while (true)
        {
            var buffer = Win32DeviceControl.ControlWithInput(_driveHandleReference, Win32ControlCode.ReadUsnJournal, ref input, ReadBufferLength).ToArray();
            if (buffer.Length <= sizeof(long))
            {
                yield break;
            }

            // The buffer starts with the USN to read from next, followed by whole records.
            var nextUsn = BitConverter.ToInt64(buffer, 0);
            var offset = sizeof(long);
            while (offset < buffer.Length)
            {
                var header = MemoryMarshal.Read<USN_RECORD_COMMON_HEADER>(buffer.AsSpan(offset));
                if (header.RecordLength == 0)
                {
                    break;
                }

                var entry = ReadEntry(buffer.AsSpan(offset, (int)header.RecordLength), header.MajorVersion);
                if (entry != null)
                {
                    yield return entry;
                }

                offset += (int)header.RecordLength;
            }

            if (nextUsn == input.StartUsn)
            {
                yield break;
            }

            input.StartUsn = nextUsn;
        }
    }

    private static ChangeJournalEntry? ReadEntry(ReadOnlySpan<byte> record, ushort majorVersion)
    {
        switch (majorVersion)
        {
            case 2:
                return new ChangeJournalEntryVersion2or3(ReadRecord<USN_RECORD_V2>(record));
            case 3:
                return new ChangeJournalEntryVersion2or3(ReadRecord<USN_RECORD_V3>(record));
            default:
                return null;
        }
    }

    /// <summary>
    /// A record may end before the native struct's full size (a short file name): it is then read
    /// from a copy padded with zeros.
    /// </summary>
    private static unsafe T ReadRecord<T>(ReadOnlySpan<byte> record)
        where T : unmanaged
    {
        if (record.Length >= sizeof(T))
        {
            return MemoryMarshal.Read<T>(record);
        }

        Span<byte> padded = stackalloc byte[sizeof(T)];
        record.CopyTo(padded);
        return MemoryMarshal.Read<T>(padded);
    }

    /// <summary>
    /// READ_USN_JOURNAL_DATA_V1, the input of FSCTL_READ_USN_JOURNAL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct ReadUsnJournalData
    {
        public long StartUsn;
        public uint ReasonMask;
        public uint ReturnOnlyOnClose;
        public ulong Timeout;
        public ulong BytesToWaitFor;
        public ulong UsnJournalID;
        public ushort MinMajorVersion;
        public ushort MaxMajorVersion;
    }
}
