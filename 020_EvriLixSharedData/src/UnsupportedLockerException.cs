/*
 * Exception whose message embeds the given version string; a null version concatenates as empty.
 */
using System;

namespace EvriLix.Shared.Data;

public class UnsupportedLockerException : Exception
{
    public UnsupportedLockerException(string version) : base(
        "Unsupported locker detected. Locker version is " + version + "."
    ) { }
}
