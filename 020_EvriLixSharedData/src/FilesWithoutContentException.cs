/*
 * Exception whose message reports a user's file and locker counts; none are kept as properties.
 */
using System;

namespace EvriLix.Shared.Data;

public class FilesWithoutContentException : Exception
{
    public FilesWithoutContentException(int lockerCount, long filesCount, int userId)
        : base($"User {userId} has {filesCount} files without CS content in {lockerCount} lockers")
    {
    }
}
