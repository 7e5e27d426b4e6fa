/*
 * Exception naming the drive whose NTFS change journal is inactive, exposing it as Drive and
 * wrapping the underlying cause.
 */
using System;

namespace EvriLix.Shared.Data;

public class JournalNotActiveException : Exception
{
    public string Drive { get; }

    public JournalNotActiveException(string drive, Exception innerException)
        : base($"The NTFS change journal is not active on drive {drive}.", innerException)
    {
        Drive = drive;
    }
}
