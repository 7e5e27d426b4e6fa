/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class StorageFixingForFileWithContentException : Exception
{
    public StorageFixingForFileWithContentException(string message) : base(message)
    {
    }
}
