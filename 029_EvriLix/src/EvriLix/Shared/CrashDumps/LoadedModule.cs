namespace EvriLix.Shared.CrashDumps;

// https://learn.microsoft.com/en-us/windows/win32/api/dbghelp/ns-dbghelp-minidump_module
internal sealed record LoadedModule(
    string Name,
    ulong BaseAddress,
    uint Size,
    Version? Version);
