/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class StorageFixingFinishedException : Exception
{
    public StorageFixingFinishedException(string message) : base(message)
    {
    }
}
