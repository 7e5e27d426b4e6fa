/*
 * Empty class with no fields or members, so only its type carries meaning.
 */
namespace EvriLix.Readonly
{
    public class RemoveFreemiumStatusMessage
    {
    }
}
