using Windows.Win32;
using Windows.Win32.System.Diagnostics.Debug;

namespace EvriLix.Shared;

internal static partial class MinidumpParser
{
    private const int ModuleListStream = 4;

    // MINIDUMP_MODULE: BaseOfImage (8), SizeOfImage (4), CheckSum (4), TimeDateStamp (4), ModuleNameRva (4),
    // VS_FIXEDFILEINFO (52, file version at +8 and +12), CvRecord (8), MiscRecord (8), Reserved0/1 (16).
    private const int MinidumpModuleSize = 108;
    private const int ModuleSizeOffset = 8;
    private const int ModuleNameRvaOffset = 20;
    private const int ModuleFileVersionMsOffset = 24 + 8;
    private const int ModuleFileVersionLsOffset = 24 + 12;

    // Reads the dump's module list, sorted by base address as FindModule's binary search expects.
    private static unsafe List<LoadedModule> ReadModuleList()
    {
        var modules = new List<LoadedModule>();

        MINIDUMP_DIRECTORY* pDirEntries;
        void* pStreamData;
        uint streamSize;
        if (!PInvoke.MiniDumpReadDumpStream(_pBase, ModuleListStream, &pDirEntries, &pStreamData, &streamSize) || streamSize < 4)
            return modules;

        byte* pList = (byte*)pStreamData;
        uint count = Math.Min(*(uint*)pList, (streamSize - 4) / MinidumpModuleSize);
        for (uint i = 0; i < count; i++)
        {
            byte* pModule = pList + 4 + i * MinidumpModuleSize;
            uint versionMs = *(uint*)(pModule + ModuleFileVersionMsOffset);
            uint versionLs = *(uint*)(pModule + ModuleFileVersionLsOffset);
            modules.Add(new LoadedModule(
                ReadMinidumpString(*(uint*)(pModule + ModuleNameRvaOffset)),
                *(ulong*)pModule,
                *(uint*)(pModule + ModuleSizeOffset),
                new Version((int)(versionMs >> 16), (int)(versionMs & 0xFFFF), (int)(versionLs >> 16), (int)(versionLs & 0xFFFF))));
        }

        modules.Sort((a, b) => a.BaseAddress.CompareTo(b.BaseAddress));
        return modules;
    }
}
