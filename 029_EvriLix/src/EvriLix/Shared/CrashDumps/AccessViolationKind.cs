/*
 * Classifies an access violation as a read, a write, a DEP execute, or unknown.
 */
namespace EvriLix.Shared.CrashDumps;

internal enum AccessViolationKind
{
    Unknown = -1,
    Read = 0,
    Write = 1,
    ExecuteDep = 8
}
