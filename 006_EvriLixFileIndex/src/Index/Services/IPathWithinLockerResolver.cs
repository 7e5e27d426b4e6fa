namespace EvriLix.FileIndex.Index.Services
{
    public interface IPathWithinLockerResolver
    {
        /// <summary>
        /// Converts a full path into a path relative to the locker mount path.
        /// </summary>
        string GetPathWithinLocker(string fullPath, string mountPath);

        /// <summary>
        /// Situational use when mountPath cannot be supplied. Do not use. Use overload with both parameters.
        /// </summary>
        string GetPathWithinLocker(string fullPath);
    }
}
