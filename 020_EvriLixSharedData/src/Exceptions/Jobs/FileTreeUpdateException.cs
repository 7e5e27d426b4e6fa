/*
 * Built either from a message alone or by wrapping an inner exception under a fixed message.
 */
namespace EvriLix.Shared.Data.Exceptions.Jobs;

public class FileTreeUpdateException : Exception
{
    public FileTreeUpdateException(string message)
        : base(message) { }

    public FileTreeUpdateException(Exception inner)
        : base("File tree update failed.", inner) { }
}
