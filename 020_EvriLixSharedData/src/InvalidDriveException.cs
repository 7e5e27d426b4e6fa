/*
 * Parameterless exception with a fixed message about an unexpected drive.
 */
using System;

namespace EvriLix.Shared.Data;

public class InvalidDriveException : Exception
{
    public InvalidDriveException() : base("Drive did not match the expected pattern.")
    {
    }
}
