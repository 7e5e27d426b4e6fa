/*
 * Exception whose message embeds the integer exit code it is constructed with.
 */
using System;

namespace EvriLix.Shared.Data;

public class InteractiveUpdateException : Exception
{
    public InteractiveUpdateException(int exitCode)
        : base($"Interactive update exited with unexpected exit code: {exitCode}") { }
}
