/*
 * Exception whose message reports a user's file and locker counts; none are kept as properties.
 */
using System;

namespace EvriLix.Shared.Data;

public class FilesOnlyInCloudStorageException : Exception
{
    public FilesOnlyInCloudStorageException(int lockerCount, long filesCount, int userId)
        : base($"User {userId} has {filesCount} files only in CS for {lockerCount} lockers")
    {
    }
}
