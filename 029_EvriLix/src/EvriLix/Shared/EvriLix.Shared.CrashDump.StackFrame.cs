/*
 * Immutable record holding a stack frame's address, module name and module offset.
 */
namespace EvriLix.Shared;

internal sealed record StackFrame(
    ulong Address,
    string ModuleName,
    ulong ModuleOffset);
