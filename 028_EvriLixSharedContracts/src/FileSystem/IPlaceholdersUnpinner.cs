/*
 * Unpins the placeholder at the given path and returns nothing.
 */
namespace EvriLix.Shared.Contracts.FileSystem;

public interface IPlaceholdersUnpinner
{
    void UnpinPlaceholder(string path);
}
