/*
 * The message reports the given locker version string as passed, without parsing it.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class UnsupportedLockerException(string version)
    : Exception($"Unsupported locker detected. Locker version is {version}.");
