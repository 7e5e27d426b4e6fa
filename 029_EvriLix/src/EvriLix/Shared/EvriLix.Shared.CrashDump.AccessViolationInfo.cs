/*
 * Immutable record pairing an access-violation kind with an address; records compare by value.
 */
using EvriLix.Shared.CrashDumps;
namespace EvriLix.Shared;

internal sealed record AccessViolationInfo(
    AccessViolationKind Kind,
    ulong Address);
