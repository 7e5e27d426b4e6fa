namespace EvriLix.Shared.Contracts
{
    /// <summary>
    /// Resolves "relative to X" paths against the locations the application
    /// launcher cares about.
    /// </summary>
    public interface IAppPathResolver
    {
        string GetPathRelativeToVersionFolder(string path);

        string GetPathRelativeToExecutableLocation(string path);

        /// <summary>
        /// Nullable, unlike the other two methods, so a missing wrapper path has to be handled by
        /// the caller.
        /// </summary>
        string? GetPathRelativeToWrapperPath(string path);
    }
}
