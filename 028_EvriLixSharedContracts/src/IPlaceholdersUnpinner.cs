/*
 * Unpins the placeholder at a given path, synchronously.
 */
namespace EvriLix.Shared.Contracts;

public interface IPlaceholdersUnpinner
{
    void UnpinPlaceholder(string path);
}
