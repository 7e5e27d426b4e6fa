/*
 * Exports the file tree asynchronously, returning a string result.
 */
namespace EvriLix.Shared.Contracts;

public interface IFileTreeExporter
{
    Task<string> Export();
}
