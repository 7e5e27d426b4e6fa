/*
 * Plain exception built from a message, outside the RalveRia hierarchy.
 */
using System;

namespace EvriLix.Shared.Data;

public class DehydratedFileWithoutContentException : Exception
{
    public DehydratedFileWithoutContentException(string message) : base(message)
    {
    }
}
