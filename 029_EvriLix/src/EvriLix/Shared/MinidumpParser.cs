/*
 * Reads a Windows crash dump and returns the exception code, its name, the faulting module and
 * offset, access-violation details, the module list and a call stack, or null on any failure.
 * Parse maps the file read-only and stores the view pointer and size in static fields.
 * ParseInternal then fills the static module list, the sorted memory regions and the dynamic
 * function tables before WalkStack runs. StackWalk64 pulls memory, unwind entries and module bases
 * through three callbacks that all read this shared state, so those tables must be built first.
 * Because the state is static, every parse runs under one lock, and the state is reset after the
 * view is unmapped.
 */
using System.Collections.Concurrent;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.Diagnostics.Debug;
using EvriLix.Shared.CrashDumps;

namespace EvriLix.Shared;

#pragma warning disable CA1416 // Method is supported on Windows only

// 64-bit X64 PE minidump parser — walks the faulting thread's stack via dumpfile memory.
internal static partial class MinidumpParser
{
    /// <summary>
    /// Dumps larger than 8 GiB (8 × 1024³ bytes) are refused before mapping.
    /// </summary>
    private const long MaxDumpFileSize = 8L * 1024 * 1024 * 1024;
    /// <summary>
    /// Stops the walk after this many recorded frames, even if the unwinder could continue.
    /// </summary>
    private const int MaxStackFrames = 256;
    /// <summary>
    /// More skipped frames in a row than this ends the walk; see WalkStack.
    /// </summary>
    private const int MaxConsecutiveUnknownFrames = 16;

    /// <summary>
    /// These are the byte offsets of RSP, RBP and RIP in the captured thread context;
    /// MinContextSize keeps the 8-byte read at 248 inside the context.
    /// </summary>
    private const int ContextRspOffset = 152;
    private const int ContextRbpOffset = 160;
    private const int ContextRipOffset = 248;
    private const int MinContextSize = 256;

    /// <summary>
    /// These are offsets within the PE32+ optional header. The data directories start at 112, so
    /// the exception directory, entry 3 of 8-byte entries, lies at 112 + 3 × 8 = 136, with its size
    /// at 140.
    /// </summary>
    private const int OptHdrMagicOffset = 0;
    private const int OptHdrNumberOfRvaAndSizesOffset = 108;
    private const int OptHdrExceptionDirRvaOffset = 136;
    private const int OptHdrExceptionDirSizeOffset = 140;
    private const ushort Pe32PlusMagic = 0x020B;
    private const ushort ImageFileMachineAmd64 = 0x8664;
    private const uint PeSignature = 0x00004550;
    private const int LfanewOffset = 0x3C;
    /// <summary>
    /// A runtime-function entry is three 4-byte fields: begin RVA, end RVA and a third field this
    /// code never reads.
    /// </summary>
    private const int RuntimeFunctionSize = 12;

    /// <summary>
    /// Serializes parses, because all the working state below is static.
    /// </summary>
    private static readonly object ParseLock = new();

    /// <summary>
    /// Maps a captured virtual-address range to its bytes in the mapped file; DataPtr is valid only
    /// while the view is mapped.
    /// </summary>
    internal struct MemoryRegion
    {
        public ulong StartVa;
        public ulong Size;
        public unsafe byte* DataPtr;

        public unsafe MemoryRegion(ulong startVa, ulong size, byte* dataPtr)
        {
            StartVa = startVa;
            Size = size;
            DataPtr = dataPtr;
        }
    }

    /// <summary>
    /// This nonzero placeholder is handed to StackWalk64; the callbacks here ignore their process
    /// handle and read only from the dump.
    /// </summary>
    private static readonly HANDLE DummyProcessHandle = (HANDLE)(nint)1;

    /// <summary>
    /// Each list must be sorted by start address, because lookups binary search them. The pdata
    /// cache is keyed by module base and also stores failed lookups.
    /// </summary>
    private static List<MemoryRegion> _memoryRegions = new();
    private static List<LoadedModule> _modules = new();
    private static List<DynamicFunctionTable> _dynamicTables = new();
    private static Dictionary<ulong, PdataRange> _pdataCache = new();

    /// <summary>
    /// Codes not listed here fall back to hex text in GetExceptionName.
    /// </summary>
    private static readonly Dictionary<uint, string> ExceptionCodeNames = new()
    {
        [0xC0000005] = "ACCESS_VIOLATION",
        [0xC0000017] = "NO_MEMORY",
        [0xC000001D] = "ILLEGAL_INSTRUCTION",
        [0xC0000025] = "NONCONTINUABLE_EXCEPTION",
        [0xC000008C] = "ARRAY_BOUNDS_EXCEEDED",
        [0xC000008D] = "FLOAT_DENORMAL_OPERAND",
        [0xC000008E] = "FLOAT_DIVIDE_BY_ZERO",
        [0xC0000090] = "FLOAT_INVALID_OPERATION",
        [0xC0000091] = "FLOAT_OVERFLOW",
        [0xC0000094] = "INTEGER_DIVIDE_BY_ZERO",
        [0xC0000095] = "INTEGER_OVERFLOW",
        [0xC0000096] = "PRIVILEGED_INSTRUCTION",
        [0xC00000FD] = "STACK_OVERFLOW",
        [0xC0000135] = "DLL_NOT_FOUND",
        [0xC0000138] = "ORDINAL_NOT_FOUND",
        [0xC0000139] = "ENTRYPOINT_NOT_FOUND",
        [0xC0000142] = "DLL_INIT_FAILED",
        [0xC0000194] = "POSSIBLE_DEADLOCK",
        [0xC0000374] = "HEAP_CORRUPTION",
        [0xC00002C9] = "STACK_BUFFER_OVERRUN",
        [0xE0434352] = "CLR_EXCEPTION",
        [0xE0434F4D] = "COM_EXCEPTION",
    };

    /// <summary>
    /// Returns null rather than throwing. Reparse points and oversized files are rejected up front,
    /// and any exception during parsing is swallowed.
    /// </summary>
    public static CrashDumpInfo? Parse(string filePath)
    {
        try
        {
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
                return null;

            if (fileInfo.Length > MaxDumpFileSize)
                return null;

            lock (ParseLock)
            {
                return ParseWithMemoryMapping(filePath, fileInfo.Length);
            }
        }
        catch
        {
            return null;
        }
    }

    private static unsafe CrashDumpInfo? ParseWithMemoryMapping(string filePath, long fileLength)
    {
        // Passing a maximum size of zero and mapping zero bytes covers the whole file at its
        // current length.
        using var handle = File.OpenHandle(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

        using var fileMapping = PInvoke.CreateFileMapping(
            handle,
            lpFileMappingAttributes: null,
            flProtect: Windows.Win32.System.Memory.PAGE_PROTECTION_FLAGS.PAGE_READONLY,
            dwMaximumSizeHigh: 0,
            dwMaximumSizeLow: 0,
            lpName: null);

        var baseAddress = PInvoke.MapViewOfFile(
            fileMapping,
            Windows.Win32.System.Memory.FILE_MAP.FILE_MAP_READ,
            dwFileOffsetHigh: 0,
            dwFileOffsetLow: 0,
            dwNumberOfBytesToMap: 0);

        // A failed MapViewOfFile yields a null base, which becomes a null result.
        if (baseAddress.Value == null)
            return null;

        try
        {
            _pBase = (byte*)baseAddress.Value;
            _fileSize = fileLength;
            return ParseInternal();
        }
        finally
        {
            PInvoke.UnmapViewOfFile(baseAddress);
            _pBase = null;
            _fileSize = 0;
            _memoryRegions = new List<MemoryRegion>();
            _modules = new List<LoadedModule>();
            _dynamicTables = new List<DynamicFunctionTable>();
            _pdataCache = new Dictionary<ulong, PdataRange>();
        }
    }

    private static unsafe byte* _pBase;
    private static long _fileSize;

    /// <summary>
    /// Without an exception stream there is no faulting thread, so the dump yields null; the size
    /// check guards the struct copy that follows.
    /// </summary>
    private static unsafe CrashDumpInfo? ParseInternal()
    {
        MINIDUMP_DIRECTORY* pDirEntries;
        void* pExceptionData;
        uint exceptionSize;
        if (!PInvoke.MiniDumpReadDumpStream(_pBase, 6 /* ExceptionStream */, &pDirEntries, &pExceptionData, &exceptionSize))
            return null;

        if (exceptionSize < (uint)sizeof(MINIDUMP_EXCEPTION_STREAM))
            return null;

        var exStream = *(MINIDUMP_EXCEPTION_STREAM*)pExceptionData;
        var exRecord = exStream.ExceptionRecord;
        uint exceptionCode = exRecord.ExceptionCode;
        ulong exceptionAddress = exRecord.ExceptionAddress;

        // Modules, memory regions and dynamic tables must all be loaded before WalkStack, because
        // its callbacks read them.
        _modules = ReadModuleList();
        BuildMemoryRegions();
        BuildDynamicFunctionTables();

        var frames = WalkStack(exStream);

        var exceptionName = GetExceptionName(exceptionCode);
        var (module, moduleBase) = FindModule(exceptionAddress);
        // The offset is zero when the exception address lies in no listed module.
        var offset = module is not null ? exceptionAddress - moduleBase : 0UL;

        var accessViolation = ExtractAccessViolation(exRecord);

        return new CrashDumpInfo(
            exceptionCode,
            exceptionName,
            exceptionAddress,
            FaultingModule: module,
            FaultingModuleBase: moduleBase,
            FaultingModuleOffset: offset,
            AccessViolation: accessViolation,
            LoadedModules: _modules,
            StackFrames: frames
        );
    }

    /// <summary>
    /// Returns an empty list when the thread context is too small, lies past the end of the file or
    /// has RIP equal to zero.
    /// </summary>
    private static unsafe List<StackFrame> WalkStack(MINIDUMP_EXCEPTION_STREAM exStream)
    {
        var frames = new List<StackFrame>();

        uint ctxRva = exStream.ThreadContext.Rva;
        uint ctxSize = exStream.ThreadContext.DataSize;
        if (ctxSize < MinContextSize || (ulong)ctxRva + ctxSize > (ulong)_fileSize)
            return frames;

        byte* pCtx = _pBase + ctxRva;

        ulong rip = *(ulong*)(pCtx + ContextRipOffset);
        ulong rsp = *(ulong*)(pCtx + ContextRspOffset);
        ulong rbp = *(ulong*)(pCtx + ContextRbpOffset);

        if (rip == 0)
            return frames;

        // StackWalk64 writes updated registers into its context record, so it gets a private copy
        // instead of the read-only mapped view.
        fixed (byte* pContextBuffer = new byte[(int)ctxSize])
        {
            System.Buffer.MemoryCopy(pCtx, pContextBuffer, ctxSize, ctxSize);

            var sf = new STACKFRAME64();
            sf.AddrPC.Offset = rip;
            sf.AddrPC.Mode = ADDRESS_MODE.AddrModeFlat;
            sf.AddrFrame.Offset = rbp;
            sf.AddrFrame.Mode = ADDRESS_MODE.AddrModeFlat;
            sf.AddrStack.Offset = rsp;
            sf.AddrStack.Mode = ADDRESS_MODE.AddrModeFlat;

            ulong prevPc = 0;
            int repeatCount = 0;
            int consecutiveUnknownFrames = 0;

            while (frames.Count < MaxStackFrames)
            {
                if (!PInvoke.StackWalk64(
                    MachineType: ImageFileMachineAmd64,
                    hProcess: DummyProcessHandle,
                    hThread: (HANDLE)(nint)exStream.ThreadId,
                    StackFrame: &sf,
                    ContextRecord: pContextBuffer,
                    ReadMemoryRoutine: ReadMemoryCallback,
                    FunctionTableAccessRoutine: FunctionTableAccessCallback,
                    GetModuleBaseRoutine: GetModuleBaseCallback,
                    TranslateAddress: null))
                    break; // stack walk complete (end of stack or can't continue)

                ulong pc = sf.AddrPC.Offset;
                if (pc == 0)
                    break;

                // The same PC may repeat at most three times in a row; on the fourth identical PC,
                // repeatCount reaches 3 and the walk ends.
                if (pc == prevPc)
                {
                    repeatCount++;
                    if (repeatCount > 2)
                        break;
                }
                else
                {
                    repeatCount = 0;
                }
                prevPc = pc;

                var (moduleName, moduleBase) = FindFrameOrigin(pc);

                // The first frame is always kept. Later frames with no known origin or no unwind
                // entry are not recorded but are still walked past, and the 17th such frame in a
                // row ends the walk.
                if (frames.Count > 0 && (moduleName is null || !HasRuntimeFunctionFor(pc)))
                {
                    consecutiveUnknownFrames++;
                    if (consecutiveUnknownFrames > MaxConsecutiveUnknownFrames)
                        break;

                    // A zero return address ends the walk, even for a frame that was not recorded.
                    if (sf.AddrReturn.Offset == 0)
                        break;

                    continue;
                }

                consecutiveUnknownFrames = 0;
                // For JIT frames the base is the dynamic table's base, so the offset is relative
                // to that table.
                var offset = moduleName is not null ? pc - moduleBase : 0;
                frames.Add(new StackFrame(pc, moduleName, offset));

                if (sf.AddrReturn.Offset == 0)
                    break;
            }
        }

        return frames;
    }

    /// <summary>
    /// Succeeds only when the whole request lies inside one captured region, and then reports the
    /// full size as read; it never returns a partial copy.
    /// </summary>
    private static unsafe Windows.Win32.Foundation.BOOL ReadMemoryCallback(
        HANDLE hProcess,
        ulong baseAddress,
        void* buffer,
        uint size,
        uint* bytesRead)
    {
        try
        {
            if (!TryGetMemoryPointer(baseAddress, size, out var src))
                return false;

            System.Buffer.MemoryCopy(src, buffer, size, size);

            if (bytesRead != null)
                *bytesRead = size;

            return true;
        }
        catch
        {
            return false;
        }
    }

    // A frame address found in both a static module and a dynamic table resolves to the static one, which is checked first.
    private static unsafe void* FunctionTableAccessCallback(HANDLE hProcess, ulong addrBase)
    {
        try
        {
            // Returns a pointer into the mapped dump to the 12-byte entry covering addrBase, or
            // null when neither source has one.
            var (_, modBase) = FindModule(addrBase);
            if (modBase != 0 &&
                TryFindRuntimeFunctionInModule(modBase, addrBase, out var fromStatic))
                return fromStatic;

            if (TryFindRuntimeFunctionInDynamicTable(addrBase, out var fromJit))
                return fromJit;

            return null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the module base, else the base of the dynamic table whose range holds the address,
    /// else 0.
    /// </summary>
    private static ulong GetModuleBaseCallback(HANDLE hProcess, ulong address)
    {
        var (_, baseAddr) = FindModule(address);
        if (baseAddr != 0)
            return baseAddr;

        return FindDynamicTableBase(address);
    }

    /// <summary>
    /// Uses the same lookup order as FunctionTableAccessCallback; WalkStack uses it to decide
    /// whether a frame is kept.
    /// </summary>
    private static unsafe bool HasRuntimeFunctionFor(ulong addr)
    {
        var (_, modBase) = FindModule(addr);
        if (modBase != 0 && TryFindRuntimeFunctionInModule(modBase, addr, out _))
            return true;

        return TryFindRuntimeFunctionInDynamicTable(addr, out _);
    }

    private static unsafe bool TryFindRuntimeFunctionInModule(ulong modBase, ulong addr, out byte* entry)
    {
        entry = null;
        if (!TryGetPdataRange(modBase, out var range))
            return false;

        if (!TryGetMemoryPointer(range.PdataVa, range.PdataSize, out var arrayStart))
            return false;

        // The entry count is the directory size divided by 12, and the searched RVA is the address
        // minus the module base.
        return TryBinarySearchRuntimeFunction(
            arrayStart,
            range.PdataSize / RuntimeFunctionSize,
            (uint)(addr - modBase),
            out entry);
    }

    private static unsafe bool TryFindRuntimeFunctionInDynamicTable(ulong addr, out byte* entry)
    {
        entry = null;
        var idx = FindDynamicTableIndex(addr);
        if (idx < 0)
            return false;

        var table = _dynamicTables[idx];
        return TryBinarySearchRuntimeFunction(
            table.EntriesPtr,
            table.EntryCount,
            (uint)(addr - table.BaseAddress),
            out entry);
    }

    /// <summary>
    /// Requires entries sorted by begin RVA and not overlapping, with end exclusive. For entries
    /// [0x1000,0x1080) and [0x1080,0x1100) and rva 0x1090, the first probe (m = 0) moves lo to 1,
    /// and the probe at m = 1 matches.
    /// </summary>
    private static unsafe bool TryBinarySearchRuntimeFunction(byte* entriesPtr, uint entryCount, uint rva, out byte* entry)
    {
        entry = null;
        int lo = 0;
        int hi = (int)entryCount - 1;
        while (lo <= hi)
        {
            int m = lo + (hi - lo) / 2;
            byte* e = entriesPtr + (m * RuntimeFunctionSize);
            uint begin = *(uint*)(e + 0);
            uint end = *(uint*)(e + 4);
            if (rva < begin)
                hi = m - 1;
            else if (rva >= end)
                lo = m + 1;
            else
            {
                entry = e;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// MaxAddress is inclusive here, unlike the exclusive ends used for modules and regions; the
    /// tables must be sorted by MinAddress.
    /// </summary>
    private static int FindDynamicTableIndex(ulong address)
    {
        int lo = 0;
        int hi = _dynamicTables.Count - 1;
        while (lo <= hi)
        {
            int m = lo + (hi - lo) / 2;
            var table = _dynamicTables[m];
            if (address < table.MinAddress)
                hi = m - 1;
            else if (address > table.MaxAddress)
                lo = m + 1;
            else
                return m;
        }

        return -1;
    }

    private static ulong FindDynamicTableBase(ulong address)
    {
        var idx = FindDynamicTableIndex(address);
        return idx >= 0 ? _dynamicTables[idx].BaseAddress : 0;
    }

    // Resolves both static modules and dynamic function tables for frame attribution.
    private static (string? Origin, ulong Base) FindFrameOrigin(ulong address)
    {
        var (module, moduleBase) = FindModule(address);
        if (module is not null)
            return (module, moduleBase);

        var idx = FindDynamicTableIndex(address);
        return idx >= 0 ? ("(JIT code)", _dynamicTables[idx].BaseAddress) : (null, 0UL);
    }

    // Walks PE headers at modBase to find the exception directory (.pdata).
    // Validates signature, machine, magic before reading data directories.
    private static unsafe bool TryGetPdataRange(ulong modBase, out PdataRange range)
    {
        // A cached entry of size zero records an earlier failure, so bad headers are parsed only
        // once per module.
        if (_pdataCache.TryGetValue(modBase, out var cached))
        {
            range = cached;
            return cached.PdataSize != 0;
        }

        range = default;

        if (!TryGetMemoryPointer(modBase + LfanewOffset, 4, out var pLfanew))
            return CacheMiss(modBase);

        int e_lfanew = *(int*)pLfanew;
        if (e_lfanew < 0)
            return CacheMiss(modBase);

        // These 24 bytes cover the 4-byte PE signature and the 20-byte file header, whose machine
        // field is at offset 4.
        if (!TryGetMemoryPointer(modBase + (uint)e_lfanew, 24, out var pHdr))
            return CacheMiss(modBase);

        if (*(uint*)(pHdr + 0) is not PeSignature)
            return CacheMiss(modBase);

        if (*(ushort*)(pHdr + 4) is not ImageFileMachineAmd64)
            return CacheMiss(modBase);

        // The optional header follows at +24, and 144 bytes reach the end of the exception
        // directory's size field at 140.
        if (!TryGetMemoryPointer(modBase + (uint)e_lfanew + 24, 144, out var pOptHdr))
            return CacheMiss(modBase);

        if (*(ushort*)(pOptHdr + OptHdrMagicOffset) is not Pe32PlusMagic)
            return CacheMiss(modBase);

        // The exception directory is data directory 3, so at least four entries must be declared.
        if (*(uint*)(pOptHdr + OptHdrNumberOfRvaAndSizesOffset) <= 3)
            return CacheMiss(modBase);

        uint dirRva = *(uint*)(pOptHdr + OptHdrExceptionDirRvaOffset);
        uint dirSize = *(uint*)(pOptHdr + OptHdrExceptionDirSizeOffset);
        if (dirRva == 0 || dirSize == 0)
            return CacheMiss(modBase);

        // The directory RVA is relative to the module base, which gives the absolute address of
        // its entries.
        range = new PdataRange(modBase + dirRva, dirSize);
        _pdataCache[modBase] = range;
        return true;

        // Records a zero-size range so later lookups fail straight from the cache.
        static bool CacheMiss(ulong modBase)
        {
            _pdataCache[modBase] = default;
            return false;
        }
    }

    /// <summary>
    /// The whole span [va, va + size) must fit in the one region holding va; a read that crosses
    /// into an adjacent region fails even if that region is also captured.
    /// </summary>
    private static unsafe bool TryGetMemoryPointer(ulong va, uint size, out byte* ptr)
    {
        ptr = null;
        var idx = FindRegionIndex(va);
        if (idx < 0)
            return false;

        var r = _memoryRegions[idx];
        if (va + size > r.StartVa + r.Size)
            return false;

        ptr = r.DataPtr + (va - r.StartVa);
        return true;
    }

    /// <summary>
    /// Regions are half-open ranges and must be sorted and not overlapping for this search to find
    /// them.
    /// </summary>
    private static int FindRegionIndex(ulong va)
    {
        int lo = 0, hi = _memoryRegions.Count - 1;
        while (lo <= hi)
        {
            int mid = lo + (hi - lo) / 2;
            var r = _memoryRegions[mid];
            if (va < r.StartVa) hi = mid - 1;
            else if (va >= r.StartVa + r.Size) lo = mid + 1;
            else return mid;
        }

        return -1;
    }

    // Builds the dynamic function tables (JIT code unwind data) from the function table stream.
    // Each descriptor is followed by its native descriptor, its RUNTIME_FUNCTION entries and an alignment pad.
    private static unsafe void BuildDynamicFunctionTables()
    {
        _dynamicTables = new List<DynamicFunctionTable>();

        MINIDUMP_DIRECTORY* pDirEntries;
        void* pStreamData;
        uint streamSize;
        if (!PInvoke.MiniDumpReadDumpStream(_pBase, 13 /* FunctionTableStream */, &pDirEntries, &pStreamData, &streamSize))
            return;

        byte* p = (byte*)pStreamData;
        // The header is six 4-byte fields, hence the 24-byte minimum.
        if (streamSize < 24) return;

        uint headerSize = *(uint*)(p + 0x0);
        uint descriptorSize = *(uint*)(p + 0x4);
        uint nativeDescriptorSize = *(uint*)(p + 0x8);
        uint tableEntrySize = *(uint*)(p + 0xC);
        uint numTables = *(uint*)(p + 0x10);
        uint headerAlignPad = *(uint*)(p + 0x14);

        // Entries must have the 12-byte stride the searches assume, and each descriptor must hold
        // the 32 bytes read from it.
        if (tableEntrySize != RuntimeFunctionSize || descriptorSize < 32) return;

        byte* pEntry = p + headerSize + headerAlignPad;
        byte* pEnd = p + streamSize;

        for (uint i = 0; i < numTables; i++)
        {
            if (pEntry + descriptorSize > pEnd)
                break;

            ulong minAddr = *(ulong*)(pEntry + 0x0);
            ulong maxAddr = *(ulong*)(pEntry + 0x8);
            ulong baseAddr = *(ulong*)(pEntry + 0x10);
            uint entryCount = *(uint*)(pEntry + 0x18);
            uint entriesAlignPad = *(uint*)(pEntry + 0x1C);

            // The native descriptor is skipped unread; the entries start right after it.
            pEntry += descriptorSize + nativeDescriptorSize;
            byte* pEntriesPtr = pEntry;

            long entriesBytes = entryCount * (long)tableEntrySize;
            if (pEntry + entriesBytes > pEnd)
                break;

            // Tables with no entries are not added, but the pointer still advances past them.
            if (entryCount > 0)
            {
                _dynamicTables.Add(new DynamicFunctionTable(
                    minAddress: minAddr,
                    maxAddress: maxAddr,
                    baseAddress: baseAddr,
                    entriesPtr: pEntriesPtr,
                    entryCount: entryCount
                ));
            }

            pEntry += entriesBytes + entriesAlignPad;
        }

        // FindDynamicTableIndex binary searches on MinAddress, so this sort is required.
        _dynamicTables.Sort((a, b) => a.MinAddress.CompareTo(b.MinAddress));
    }

    private static unsafe void BuildMemoryRegions()
    {
        _memoryRegions = new List<MemoryRegion>();

        MINIDUMP_DIRECTORY* pDirEntries;
        void* pStreamData;
        uint streamSize;

        // Type 9 (Memory64ListStream): each range has StartOfMemoryRange + DataSize, listed after NumberOfMemoryRanges + BaseRva at struct+16.
        // Ranges are packed contiguously from baseRva: range_i starts at baseRva + sum(DataSize 0..i-1).
        if (PInvoke.MiniDumpReadDumpStream(_pBase, 9 /* Memory64ListStream */, &pDirEntries, &pStreamData, &streamSize))
        {
            // With a streamSize of 48, (48 − 16) / 16 = 2 descriptors fit, so a larger declared
            // count is cut to 2.
            if (streamSize >= 16)
            {
                ulong nRanges = *(ulong*)pStreamData;
                long baseRva = *(long*)((byte*)pStreamData + 8);
                byte* pRange = (byte*)pStreamData + 16;
                long currentRva = baseRva;

                ulong maxRanges = (streamSize - 16UL) / 16UL;
                if (nRanges > maxRanges)
                    nRanges = maxRanges;

                for (ulong i = 0; i < nRanges; i++)
                {
                    ulong startVa = *(ulong*)(pRange + i * 16);
                    ulong size = *(ulong*)(pRange + i * 16 + 8);
                    // Stops at the first range that would run past the end of the file, because
                    // every later range's offset builds on this one.
                    if (currentRva < 0 || currentRva > _fileSize || size > (ulong)(_fileSize - currentRva))
                        break;
                    _memoryRegions.Add(new MemoryRegion(startVa, size, _pBase + currentRva));
                    currentRva += (long)size;
                }
            }
        }
        else if (PInvoke.MiniDumpReadDumpStream(_pBase, 5 /* MemoryListStream */, &pDirEntries, &pStreamData, &streamSize))
        {
            // The older list is read only when no 64-bit list exists. Each 16-byte descriptor
            // holds a start address (8 bytes), a data size (4 bytes) and a file RVA (4 bytes).
            uint count = streamSize >= 4 ? *(uint*)pStreamData : 0;
            byte* pRange = (byte*)pStreamData + 4;
            uint maxCount = streamSize >= 4 ? (streamSize - 4) / 16 : 0;
            if (count > maxCount)
                count = maxCount;
            for (uint i = 0; i < count; i++)
            {
                ulong startVa = *(ulong*)(pRange + i * 16 + 0);
                uint size = *(uint*)(pRange + i * 16 + 8);
                uint rva = *(uint*)(pRange + i * 16 + 12);
                // Each range carries its own RVA, so a range outside the file is skipped on its
                // own rather than ending the loop.
                if ((ulong)rva + size <= (ulong)_fileSize)
                    _memoryRegions.Add(new MemoryRegion(startVa, size, _pBase + rva));
            }
        }

        // Sorted by start address for FindRegionIndex; overlapping captures are not merged.
        _memoryRegions.Sort((a, b) => a.StartVa.CompareTo(b.StartVa));
    }

    /// <summary>
    /// Module ranges are half-open, [BaseAddress, BaseAddress + Size). Returns (null, 0) when no
    /// module contains the address, and requires _modules sorted by base.
    /// </summary>
    private static (string? Name, ulong Base) FindModule(ulong address)
    {
        int lo = 0, hi = _modules.Count - 1;
        while (lo <= hi)
        {
            int mid = lo + (hi - lo) / 2;
            var m = _modules[mid];
            if (address < m.BaseAddress) hi = mid - 1;
            else if (address >= m.BaseAddress + m.Size) lo = mid + 1;
            else return (m.Name, m.BaseAddress);
        }

        return (null, 0);
    }

    /// <summary>
    /// The length prefix counts bytes and is clamped to 4096. The text is UTF-16, so at most 2048
    /// characters are read; strings that fall outside the file read as "unknown".
    /// </summary>
    private static unsafe string ReadMinidumpString(uint rva)
    {
        const uint maxStringBytes = 4096;
        if ((ulong)rva + 4 > (ulong)_fileSize)
            return "unknown";

        byte* p = _pBase + rva;
        uint byteLength = *(uint*)p;
        if (byteLength > maxStringBytes)
            byteLength = maxStringBytes;

        if ((ulong)rva + 4 + byteLength > (ulong)_fileSize)
            return "unknown";

        return Marshal.PtrToStringUni((nint)(p + 4), (int)(byteLength / 2)) ?? "unknown";
    }

    private static string GetExceptionName(uint code)
    {
        if (ExceptionCodeNames.TryGetValue(code, out var name))
            return name;
        // For example, code 0xABCD becomes "0x0000ABCD".
        return $"0x{code:X8}";
    }

    /// <summary>
    /// Returns details only for an access violation that carries at least the operation type and
    /// the faulting address.
    /// </summary>
    private static AccessViolationInfo? ExtractAccessViolation(MINIDUMP_EXCEPTION exRecord)
    {
        if (exRecord.ExceptionCode != 0xC0000005)
            return null;

        if (exRecord.NumberParameters < 2)
            return null;

        ulong operationType = exRecord.ExceptionInformation[0];
        ulong faultingAddress = exRecord.ExceptionInformation[1];

        var kind = operationType switch
        {
            0 => AccessViolationKind.Read,
            1 => AccessViolationKind.Write,
            8 => AccessViolationKind.ExecuteDep,
            _ => AccessViolationKind.Unknown,
        };

        return new AccessViolationInfo(kind, faultingAddress);
    }

    /// <summary>
    /// A zero PdataSize, as in the default value, marks a cached failure.
    /// </summary>
    private readonly struct PdataRange
    {
        public readonly ulong PdataVa;
        public readonly uint PdataSize;

        public PdataRange(ulong pdataVa, uint pdataSize)
        {
            PdataVa = pdataVa;
            PdataSize = pdataSize;
        }
    }

    /// <summary>
    /// Describes one JIT function table; EntriesPtr points into the mapped dump, and the address
    /// range includes MaxAddress.
    /// </summary>
    private readonly struct DynamicFunctionTable
    {
        public readonly ulong MinAddress;
        public readonly ulong MaxAddress;
        public readonly ulong BaseAddress;
        public readonly unsafe byte* EntriesPtr;
        public readonly uint EntryCount;

        public unsafe DynamicFunctionTable(ulong minAddress, ulong maxAddress, ulong baseAddress, byte* entriesPtr, uint entryCount)
        {
            MinAddress = minAddress;
            MaxAddress = maxAddress;
            BaseAddress = baseAddress;
            EntriesPtr = entriesPtr;
            EntryCount = entryCount;
        }
    }
}

#pragma warning restore CA1416
