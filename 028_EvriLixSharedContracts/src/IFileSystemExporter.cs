namespace EvriLix.Shared.Contracts;

/// <summary>
/// Allows to save the file system directory structure to the file.
/// </summary>
public interface IFileSystemExporter
{
    /// <summary>
    /// Saves directory structure to the file.
    /// </summary>
    /// <returns>
    /// The path of the file the structure was saved to.
    /// </returns>
    string ExportSyncRoot();
}
