/*
 * Exports the file tree asynchronously and returns a string or null.
 */
namespace EvriLix.Shared.Contracts.FileTreeManager;

public interface IFileTreeExporter
{
    Task<string?> Export();
}
