/*
 * None is 0 and the default; KeepBoth is 1.
 */
namespace ralveria;

public enum ConflictResolutionStrategy
{
    None = 0,

    KeepBoth = 1,
}
