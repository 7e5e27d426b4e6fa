/*
 * The message is composed from the user id, the file count and the locker count.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class FilesWithoutContentException(int lockerCount, long filesCount, int userId)
    : Exception($"User {userId} has {filesCount} files without CS content in {lockerCount} lockers");
