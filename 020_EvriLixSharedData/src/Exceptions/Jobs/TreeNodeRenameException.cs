/*
 * Either parameterless, or wraps an inner exception while setting the message to an empty string.
 */
namespace EvriLix.Shared.Data.Exceptions.Jobs;

public class TreeNodeRenameException : Exception
{
    public TreeNodeRenameException() { }

    public TreeNodeRenameException(Exception innerException)
        : base(string.Empty, innerException) { }
}
