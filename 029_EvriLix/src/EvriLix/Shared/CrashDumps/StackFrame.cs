namespace EvriLix.Shared.CrashDumps;

/// <summary>
/// Module fields are null or unset when the address falls outside every loaded module.
/// </summary>
internal sealed record StackFrame(
    ulong Address,         // Instruction pointer
    string? ModuleName,    // e.g., "evrilix.exe"
    ulong ModuleOffset     // Offset within the module
);
