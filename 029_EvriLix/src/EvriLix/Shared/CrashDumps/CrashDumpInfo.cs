/*
 * Carries one crash's exception details, faulting module location, access violation, loaded
 * modules and optional stack frames.
 */
namespace EvriLix.Shared.CrashDumps;

// https://learn.microsoft.com/en-us/windows/win32/api/minidumpapiset/ns-minidumpapiset-minidumpexceptioninformation
internal sealed record CrashDumpInfo(
    uint ExceptionCode,
    string ExceptionName,
    ulong ExceptionAddress,
    string? FaultingModule,
    ulong FaultingModuleBase,
    ulong FaultingModuleOffset,
    AccessViolationInfo? AccessViolation,
    IReadOnlyList<LoadedModule> LoadedModules,
    IReadOnlyList<StackFrame>? StackFrames)
{
    /// <summary>
    /// Strips any directory from the faulting module path, and falls back to "unknown" when no
    /// module was identified.
    /// </summary>
    public string FaultingModuleFileName => FaultingModule != null ? Path.GetFileName(FaultingModule) : "unknown";
}
