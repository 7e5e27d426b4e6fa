/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class StorageFixingStartedException : Exception
{
    public StorageFixingStartedException(string message) : base(message)
    {
    }
}
