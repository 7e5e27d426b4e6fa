namespace EvriLix.Shared.Contracts.AppPath;

/// <summary>
/// Contract for resolving paths relative to the application executable.
/// </summary>
public interface IAppPathResolver
{
    /// <summary>
    /// Gets a path relative to the parent directory of the versioned folder.
    /// </summary>
    /// <param name="path">The relative path to resolve.</param>
    /// <returns>The absolute path.</returns>
    string GetPathRelativeToVersionFolder(string path);

    /// <summary>
    /// Gets a path relative to the executable location.
    /// </summary>
    /// <param name="path">The relative path to resolve.</param>
    /// <returns>The absolute path.</returns>
    string GetPathRelativeToExecutableLocation(string path);

    /// <summary>
    /// Gets a path relative to the wrapper path.
    /// </summary>
    /// <param name="path">The relative path to resolve.</param>
    /// <returns>The absolute path.</returns>
    string GetPathRelativeToWrapperPath(string path);
}
