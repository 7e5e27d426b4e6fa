/*
 * Holds the decoded details of a crash: the exception code, name and address, where the fault
 * occurred in its module, and optional access-violation, loaded-module and stack-frame data.
 */
namespace EvriLix.Shared;

internal sealed record CrashDumpInfo(
    uint ExceptionCode,
    string ExceptionName,
    ulong ExceptionAddress,
    string? FaultingModule,
    ulong FaultingModuleBase,
    ulong FaultingModuleOffset,
    AccessViolationInfo? AccessViolation,
    IReadOnlyList<LoadedModule>? LoadedModules,
    IReadOnlyList<StackFrame>? StackFrames)
{
    /// <summary>
    /// Never actually returns null: a missing module path gives "unknown", and otherwise only the
    /// file name is kept, so C:\x\y.dll gives y.dll.
    /// </summary>
    public string? FaultingModuleFileName => FaultingModule is null ? "unknown" : Path.GetFileName(FaultingModule);
}
