/*
 * Parameterless exception with a fixed message about a path match whose locker IDs differ.
 */
using System;

namespace EvriLix.Shared.Data;

public class LockerIdMismatchException : Exception
{
    public LockerIdMismatchException() : base("Trying to replace the file with a matching path, however, locker ids do not match.")
    {
    }
}
