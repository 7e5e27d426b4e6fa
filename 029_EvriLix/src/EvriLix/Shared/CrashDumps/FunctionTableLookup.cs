using System.Runtime.InteropServices;

using MinidumpParser;
using EvriLix.Shared;

namespace EvriLix.Shared.CrashDumps;

/// <summary>
/// Parses PE binaries to extract .pdata (function table) sections and validates
/// whether a given RVA falls within a known function's code range.
/// </summary>
/// <remarks>
/// <para>
/// Pe files can be retrieved from disk, or from memory
/// </para>
/// <para>
/// <b>Disk-first strategy:</b> The lookup first attempts to locate and read the
/// binary's <c>.pdata</c> section directly from disk. This avoids dependence on
/// memory snapshot completeness.
/// </para>
/// <para>
/// <b>Memory fallback:</b> If the binary is not found on disk (e.g., it was
/// deleted after the dump was taken, or the module was loaded from a path that
/// no longer exists), the parser falls back to locating the <c>.pdata</c> data
/// within the crash dump's captured memory.
/// </para>
/// <para>
/// <b>Caching:</b> Function tables are cached per module path. The disk cache and
/// memory cache are separate, since the disk and memory content may differ
/// (e.g., relocations applied in-memory).
/// </para>
/// <para>
/// <b>Stack validation strategy:</b> For each stack frame (except the topmost),
/// the return address in the frame should always be the address immediately after
/// the instruction that triggered the call, since the instruction that triggered the
/// call is the last instruction executed in that function.
/// As such, we can validate how likely it is that our frame is real by checking that
/// the return address is within the bounds of a function known from .pdata, and that
/// the bytes before the return address encode a CALL instruction.
/// </para>
/// </remarks>
internal sealed class FunctionTableLookup
{
    /// <summary>Set of known code ranges for a single PE binary.</summary>
    /// <param name="Begins">Start RVAs of each function, sorted ascending.</param>
    /// <param name="Ends">One-past-the-end RVA for each function (exclusive).</param>
    /// <remarks>
    /// RUNTIME_FUNCTION entries on x64 use <c>BeginAddress</c> and <c>EndAddress</c>.
    /// </remarks>
    private sealed record FunctionTable(uint[] Begins, uint[] Ends);

    private DumpMemoryReader _memory;

    private Dictionary<string, ulong>? _moduleBaseAddresses;

    /// <summary>
    /// Sets the memory context used for locating modules and their metadata in the minidump.
    /// </summary>
    /// <param name="memory">The <see cref="DumpMemoryReader"/> for reading crash-dump memory.</param>
    /// <param name="moduleBaseAddresses">A dictionary mapping module paths to their loaded base addresses in the dump.</param>
    /// <remarks>
    /// Call before validating any frames.
    /// </remarks>
    public void SetDumpMemory(
        DumpMemoryReader memory,
        Dictionary<string, ulong> moduleBaseAddresses)
    {
        _memory = memory;
        _moduleBaseAddresses = moduleBaseAddresses;
    }

    /// <summary>
    /// Checks whether <paramref name="rva"/> falls inside any known function in
    /// the specified module binary and follows a CALL instruction.
    /// </summary>
    /// <remarks>
    /// The search checks both on-disk and in-memory function tables. When the
    /// binary has no readable .pdata at all, the function range check passes.
    /// </remarks>
    public bool IsValidReturnAddress(string modulePath, uint rva)
    {
        if (!IsInFunction(modulePath, rva))
        {
            return false;
        }

        return IsAfterCallInstruction(modulePath, rva);
    }

    private bool IsInFunction(string modulePath, uint rva)
    {
        var diskTable = GetDiskTable(modulePath);

        // The disk table is tried first. The memory table is only loaded when the disk table is
        // absent or misses the rva.
        if (diskTable is not null && ContainsRva(diskTable, rva))
        {
            return true;
        }

        var memTable = GetMemoryTable(modulePath);

        if (memTable is not null && ContainsRva(memTable, rva))
        {
            return true;
        }

        // A failed search only counts as a rejection when some table was found. With no table from
        // either source, the range check passes.
        return diskTable is null && memTable is null;
    }

    /// <summary>
    /// Checks whether the instruction immediately preceding the return address is
    /// a CALL instruction (<c>E8</c> = near relative CALL).
    /// </summary>
    /// <remarks>
    /// On x64, a near relative CALL is encoded as <c>E8 rel32</c> (5 bytes).
    /// Indirect CALLs take many forms:
    /// <c>FF 15 /2</c> (RIP-relative indirect call),
    /// <c>FF 10–D7</c> (indirect register call, REX.W extended registers)...
    /// </remarks>
    private bool IsAfterCallInstruction(string modulePath, uint rva)
    {
        // The read covers the six bytes just before the return address, which is the longest
        // encoding checked below. When rva is under 6, the read starts at 0 and is shorter, so the
        // length guards below must hold.
        byte[]? preceding = TryReadCodeBytes(modulePath, rva >= 6 ? rva - 6 : 0, rva);

        if (preceding is null)
        {
            // Can't read the preceding bytes — pass rather than reject
            // based on missing memory data.
            return true;
        }

        int len = preceding.Length;

        // E8 rel32 is five bytes, so a direct CALL starts five bytes before the return address.
        // Only the opcode is checked; the displacement is not.
        if (len >= 5 && preceding[len - 5] == 0xE8)
        {
            return true;
        }

        // FF 15 disp32 is six bytes, so this RIP-relative indirect CALL starts six bytes before
        // the return address.
        if (len >= 6 && preceding[len - 6] == 0xFF && preceding[len - 5] == 0x15)
        {
            return true;
        }

        // FF with a ModRM of D0–D7 (mod 11, reg 2) is a two-byte CALL through a register, for
        // example FF D0 for a call through RAX.
        if (len >= 2 && preceding[len - 2] == 0xFF && (preceding[len - 1] & 0xF8) == 0xD0)
        {
            return true;
        }

        // This accepts any final byte whose reg field is 2 after FF, whatever its mod and r/m
        // bits. A match here does not prove a two-byte instruction actually began at that FF.
        if (len >= 2 && preceding[len - 2] == 0xFF && (preceding[len - 1] & 0b111000) == 0b10000)
        {
            return true;
        }

        // A 0x41 REX prefix extends the register to R8–R15, for example 41 FF D0 for a call
        // through R8.
        if (len >= 3 && preceding[len - 3] == 0x41 && preceding[len - 2] == 0xFF &&
            (preceding[len - 1] & 0xF8) == 0xD0)
        {
            return true;
        }

        // This matches any REX prefix from 0x40 to 0x4F followed by FF, then accepts a reg field
        // of 2 or a ModRM of D0–D7.
        if (len >= 3 && (preceding[len - 3] & 0xF0) == 0x40 && preceding[len - 2] == 0xFF)
        {
            byte modrm = preceding[len - 1];

            if ((modrm & 0b111000) == 0b010000 || (modrm & 0b11111000) == 0b11010000)
            {
                return true;
            }
        }

        return false;
    }

    private unsafe byte[]? TryReadCodeBytes(string modulePath, uint startRva, uint endRva)
    {
        if (endRva <= startRva)
        {
            return null;
        }

        // endRva is greater than startRva here, so the difference is positive. This file only asks
        // for up to six bytes.
        int length = (int)(endRva - startRva);

        if (_moduleBaseAddresses != null && _moduleBaseAddresses.TryGetValue(modulePath, out ulong baseAddr))
        {
            ulong vaAddr = baseAddr + startRva;

            // This copies the bytes out of dump memory so the result does not depend on the
            // pointer staying valid.
            if (_memory.TryGetPointer(vaAddr, (uint)length, out byte* ptr))
            {
                byte[] result = new byte[length];

                for (int i = 0; i < length; i++)
                {
                    result[i] = ptr[i];
                }

                return result;
            }
        }

        return null;
    }

    private FunctionTable? GetDiskTable(string modulePath)
    {
        // A failed load is cached as null, so a missing or unreadable module is not retried on
        // each frame.
        if (!_diskCache.TryGetValue(modulePath, out var table))
        {
            table = TryLoadFromDisk(modulePath);
            _diskCache[modulePath] = table;
        }

        return table;
    }

    private FunctionTable? GetMemoryTable(string modulePath)
    {
        // Missing memory tables are also cached as null, once per module path and ignoring case.
        if (!_memoryCache.TryGetValue(modulePath, out var table))
        {
            table = TryLoadFromMemory(modulePath);
            _memoryCache[modulePath] = table;
        }

        return table;
    }

    private static FunctionTable? TryLoadFromDisk(string modulePath)
    {
        try
        {
            // FileShare.ReadWrite|Delete: the binary may still be locked by the
            // process being dumped, even if the dump was taken after crash.
            using var fs = new FileStream(modulePath,
                FileMode.Open, FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete);
            using var reader = new BinaryReader(fs);
            return ParsePdataFromDisk(fs, reader);
        }
        catch
        {
            // Not readable is sometimes expected, so fall back to memory later
            return null;
        }
    }

    private static FunctionTable? ParsePdataFromDisk(FileStream fs, BinaryReader reader)
    {
        if (fs.Length < 64)
        {
            return null;
        }

        // Read e_lfanew at offset 0x3C — file offset of the "PE\0\0" signature.
        fs.Seek(0x3C, SeekOrigin.Begin);
        int peOffset = reader.ReadInt32();

        // The first 24 bytes from the PE signature must be in the file: 4 signature bytes plus the
        // 20-byte COFF header.
        if (peOffset < 0 || peOffset + 24 > fs.Length)
        {
            return null;
        }

        fs.Seek(peOffset, SeekOrigin.Begin);

        // "PE\0\0"
        uint peSignature = reader.ReadUInt32();

        if (peSignature != 0x00004550u)
        {
            return null;
        }

        // Machine should be AMD64
        ushort machine = reader.ReadUInt16();

        if (machine != 0x8664)
        {
            return null;
        }

        ushort numSections = reader.ReadUInt16();

        // TimeDateStamp, PointerToSymbolTable, NumberOfSymbols (12 bytes), skipped.
        fs.Seek(12, SeekOrigin.Current);

        // SizeOfOptionalHeader — needed to find section headers.
        ushort sizeOfOptHeader = reader.ReadUInt16();

        // Characteristics (2 bytes), skipped.
        fs.Seek(2, SeekOrigin.Current);

        // Optional header begins here. First 2 bytes = Magic (0x020B = PE32+).
        long optHeaderStart = fs.Position;
        ushort magic = reader.ReadUInt16();

        if (magic != 0x020B)
        {
            return null;
        }

        // Need at least 144 bytes to reach the Exception Table entry on PE32+.
        if (optHeaderStart + 144 > fs.Length)
        {
            return null;
        }

        // Data directories start at optHeaderStart + 112 for PE32+.
        // Entry 3 (Exception Table) is at dataDirBase + 3×8 = 136.
        fs.Seek(optHeaderStart + 108, SeekOrigin.Begin);
        uint numberOfDataDirectories = reader.ReadUInt32();

        // The Exception Table is directory index 3, so at least four directory entries must exist.
        if (numberOfDataDirectories <= 3)
        {
            return null;
        }

        fs.Seek(optHeaderStart + 112 + 3 * 8, SeekOrigin.Begin);

        // Exception Table directory entry is an 8-byte RVA/Size pair.
        uint rva = reader.ReadUInt32();
        uint size = reader.ReadUInt32();

        if (rva == 0 || size == 0)
        {
            return null;
        }

        // Now we have list of sections immediately after the optional header
        long sectionTableOffset = optHeaderStart + sizeOfOptHeader;
        uint fileOffset = 0;

        // Iterate each section and check if exception table section is in it
        for (int i = 0; i < numSections; i++)
        {
            // Section name and VirtualSize (12 bytes) — skipped.
            fs.Seek(sectionTableOffset + i * 40 + 12, SeekOrigin.Begin);
            uint virtualAddress = reader.ReadUInt32();
            uint sizeOfRawData = reader.ReadUInt32();
            uint rawDataPointer = reader.ReadUInt32();

            // Check if exception table is in this section
            if (rva >= virtualAddress && rva - virtualAddress + size <= sizeOfRawData)
            {
                // For example, rva 0x5000 in a section at VirtualAddress 0x4000 with
                // PointerToRawData 0x3000 gives file offset 0x4000.
                fileOffset = rva - virtualAddress + rawDataPointer;
                break;
            }
        }

        // Zero doubles as "not found". A computed offset of 0 would also be treated as missing.
        if (fileOffset == 0)
        {
            return null;
        }

        // Each RUNTIME_FUNCTION entry is 12 bytes: begin, end, and unwind info RVA. Trailing bytes
        // short of a full entry are ignored.
        int count = (int)(size / 12);
        if (count == 0)
        {
            return null;
        }

        // PDATA entries are 12 bytes each; all of them must fit in the file
        if (fileOffset + size > (uint)fs.Length)
        {
            return null;
        }

        fs.Seek(fileOffset, SeekOrigin.Begin);

        var begins = new uint[count];
        var ends = new uint[count];
        for (int i = 0; i < count; i++)
        {
            begins[i] = reader.ReadUInt32();
            ends[i] = reader.ReadUInt32();
            // The unwind info RVA is read only to step to the next entry.
            _ = reader.ReadUInt32();
        }

        return new FunctionTable(begins, ends);
    }

    private unsafe FunctionTable? TryLoadFromMemory(string modulePath)
    {
        if (_moduleBaseAddresses == null ||
            !_moduleBaseAddresses.TryGetValue(modulePath, out ulong baseAddr))
        {
            return null;
        }

        // Same PE layout logic as ParsePdataFromDisk() but over the dump's captured
        // memory regions.  MiniDump normally snapshots enough committed memory to
        // include loaded PE headers and sections.

        try
        {
            if (!_memory.TryGetPointer(baseAddr + 0x3C, 4, out byte* lfanew))
            {
                return null;
            }

            // e_lfanew at 0x3C holds the offset from the image base to the PE signature.
            int peOffset = *(int*)lfanew;

            if (peOffset < 0)
            {
                return null;
            }

            if (!_memory.TryGetPointer(baseAddr + (uint)peOffset, 4, out byte* sig))
            {
                return null;
            }

            if (*(uint*)sig != 0x00004550u)
            {
                return null;
            }

            ulong peSigAddr = baseAddr + (uint)peOffset + 4;

            // This covers the 4-byte signature plus the 16 bytes of the COFF header up to
            // SizeOfOptionalHeader. The machine field is the first value after the signature.
            if (!_memory.TryGetPointer(peSigAddr, 4 + 16, out byte* basicPeHeader))
            {
                return null;
            }

            ushort machine = *(ushort*)(basicPeHeader);

            if (machine != 0x8664)
            {
                return null;
            }

            // The optional header is assumed to follow the 20-byte COFF header directly. Its Magic
            // is not checked here.
            ulong optHeaderVA = peSigAddr + 4 + 16;

            if (!_memory.TryGetPointer(optHeaderVA + 0x6C, 4, out byte* numDD))
            {
                return null;
            }

            // This matches the disk check: index 3 needs at least four directory entries.
            if (*(uint*)numDD < 0x4)
            {
                return null;
            }

            const int optionalHeaderDataDirRvaOffset = 3 * 8;

            if (!_memory.TryGetPointer(optHeaderVA + 0x70 + optionalHeaderDataDirRvaOffset,
                8, out byte* exceptionTablePtr))
            {
                return null;
            }

            const int dataDirRvaOffset = 0;
            uint rva = *(uint*)exceptionTablePtr;

            const int dataDirRvaAndSizeSize = 4;
            const int dataDirSizeOffset = dataDirRvaOffset + dataDirRvaAndSizeSize;
            uint size = *(uint*)(exceptionTablePtr + dataDirSizeOffset);

            if (rva == 0 || size == 0)
            {
                return null;
            }

            int count = (int)(size / 12);
            if (count == 0)
            {
                return null;
            }

            // A loaded image is laid out by RVA, so the table is read at base plus rva with no
            // section-to-file mapping.
            ulong rvaVa = baseAddr + rva;

            // The whole table must be captured in the dump. A partial capture yields no table at
            // all.
            if (!_memory.TryGetPointer(rvaVa, size, out byte* dirPtr))
            {
                return null;
            }

            var begins = new uint[count];
            var ends = new uint[count];

            for (var i = 0; i < count; i++)
            {
                byte* entryPtr = dirPtr + (i * 12);

                begins[i] = *(uint*)entryPtr;
                ends[i] = *(uint*)(entryPtr + 4);
            }

            return new FunctionTable(begins, ends);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Binary search to determine if <paramref name="rva"/> falls inside any function.</summary>
    /// <remarks>
    /// Both arrays are sorted by <c>Begins</c> ascending. Binary search finds
    /// the insertion point in O(log n) where n is the number of functions in the binary
    /// (typically 10–1000). A linear scan would be O(n) per frame.
    /// </remarks>
    private static bool ContainsRva(FunctionTable table, uint rva)
    {
        uint[] begins = table.Begins;
        uint[] ends = table.Ends;

        int lo = 0;
        // An empty table gives hi = -1, so the loop never runs and the result is false.
        int hi = begins.Length - 1;

        // This relies on the entries being sorted by begin address and not overlapping. Otherwise
        // a containing function could be skipped.
        while (lo <= hi)
        {
            int mid = lo + (hi - lo) / 2;

            if (rva < begins[mid])
            {
                hi = mid - 1;
            }
            else if (rva >= ends[mid])
            {
                lo = mid + 1;
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    private readonly Dictionary<string, FunctionTable?> _diskCache =
        new Dictionary<string, FunctionTable?>(StringComparer.OrdinalIgnoreCase);

    private readonly Dictionary<string, FunctionTable?> _memoryCache =
        new Dictionary<string, FunctionTable?>(StringComparer.OrdinalIgnoreCase);
}
