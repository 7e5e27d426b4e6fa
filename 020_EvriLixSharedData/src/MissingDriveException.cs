/*
 * Parameterless exception with a fixed message about failing to get a drive from a path.
 */
using System;

namespace EvriLix.Shared.Data;

public class MissingDriveException : Exception
{
    public MissingDriveException() : base("Failed getting drive from the provided path.")
    {
    }
}
