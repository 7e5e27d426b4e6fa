/*
 * Pins the placeholder at the given path and returns nothing.
 */
namespace EvriLix.Shared.Contracts.FileSystem;

public interface IPlaceholdersPinner
{
    void PinPlaceholder(string path);
}
