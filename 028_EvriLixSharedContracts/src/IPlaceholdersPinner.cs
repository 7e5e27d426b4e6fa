/*
 * Pins the placeholder at a given path, synchronously.
 */
namespace EvriLix.Shared.Contracts;

public interface IPlaceholdersPinner
{
    void PinPlaceholder(string path);
}
