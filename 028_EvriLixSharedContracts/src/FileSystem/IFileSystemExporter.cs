/*
 * Exports the sync root and returns the result as a string.
 */
namespace EvriLix.Shared.Contracts.FileSystem;

public interface IFileSystemExporter
{
    string ExportSyncRoot();
}
