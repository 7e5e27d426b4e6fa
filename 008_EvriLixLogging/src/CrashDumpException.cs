/*
 * An exception that carries a crash-dump description and the dump file name alongside its message,
 * both set once at construction and read-only afterwards.
 */
using System;
using EvriLix.Shared;

namespace EvriLix.Logging;

sealed class CrashDumpException : Exception
{
    public CrashDumpInfo CrashInfo { get; }
    public string DumpFileName { get; }

    public CrashDumpException(string message, CrashDumpInfo crashInfo, string dumpFileName)
        : base(message)
    {
        CrashInfo = crashInfo;
        DumpFileName = dumpFileName;
    }
}
