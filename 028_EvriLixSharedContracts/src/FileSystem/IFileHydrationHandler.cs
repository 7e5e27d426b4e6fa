/*
 * Evaluates hydration for one file path and returns nothing.
 */
namespace EvriLix.Shared.Contracts.FileSystem;

public interface IFileHydrationHandler
{
    void EvaluateHydrationForPath(string filePath);
}
