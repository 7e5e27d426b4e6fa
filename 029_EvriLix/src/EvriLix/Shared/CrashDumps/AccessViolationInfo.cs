namespace EvriLix.Shared.CrashDumps;

/// <summary>
/// Address is the target of the faulting access, not the faulting instruction.
/// </summary>
internal sealed record AccessViolationInfo(
    AccessViolationKind Kind,
    ulong Address // The address the program tried to access
);
