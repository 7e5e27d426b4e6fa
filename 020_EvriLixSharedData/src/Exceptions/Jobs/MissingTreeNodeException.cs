/*
 * Carries no data or custom message and is created only through its parameterless constructor.
 */
namespace EvriLix.Shared.Data.Exceptions.Jobs;

public class MissingTreeNodeException : Exception
{
    public MissingTreeNodeException() { }
}
