/*
 * Parameterless exception with no custom message, so the base default message applies.
 */
namespace EvriLix.Shared.Data.Exceptions.Jobs;

public class InvalidTreeNodeTypeException : Exception
{
    public InvalidTreeNodeTypeException() { }
}
