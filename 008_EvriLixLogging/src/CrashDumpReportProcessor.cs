using Bugsnag.Payload;

namespace EvriLix.Logging;

/// <summary>
/// Adds what was read from a crash dump to the report that CrashDumpReporter sends for it.
/// </summary>
class CrashDumpReportProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess() => true;

    public void UpdateReport(Report report)
    {
        if (report.OriginalException is not CrashDumpException crashDump)
        {
            return;
        }

        var info = crashDump.CrashInfo;
        var metadata = report.Event.Metadata;
        metadata[BugsnagConstants.CRASH_DUMP_FILE] = crashDump.DumpFileName;
        metadata[BugsnagConstants.CRASH_DUMP_EXCEPTION_CODE] = $"0x{info.ExceptionCode:X8} {info.ExceptionName}";
        metadata[BugsnagConstants.CRASH_DUMP_EXCEPTION_ADDRESS] = $"0x{info.ExceptionAddress:X}";
        metadata[BugsnagConstants.CRASH_DUMP_FAULTING_MODULE] = info.FaultingModuleFileName;
        metadata[BugsnagConstants.CRASH_DUMP_FAULTING_MODULE_OFFSET] = $"0x{info.FaultingModuleOffset:X}";

        if (info.AccessViolation != null)
        {
            metadata[BugsnagConstants.CRASH_DUMP_ACCESS_VIOLATION] = $"{info.AccessViolation.Kind} at 0x{info.AccessViolation.Address:X}";
        }

        if (info.LoadedModules != null)
        {
            metadata[BugsnagConstants.CRASH_DUMP_LOADED_MODULES] = string.Join(Environment.NewLine,
                info.LoadedModules.Select(m => $"{Path.GetFileName(m.Name)} {m.Version} 0x{m.BaseAddress:X}"));
        }

        if (info.StackFrames != null)
        {
            metadata[BugsnagConstants.CRASH_DUMP_STACK_FRAMES] = string.Join(Environment.NewLine,
                info.StackFrames.Select(f => $"0x{f.Address:X} {f.ModuleName ?? "?"}+0x{f.ModuleOffset:X}"));
        }
    }
}
