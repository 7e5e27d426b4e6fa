namespace EvriLix.SystemBase.Utils.Interfaces
{
    /// <summary>
    /// File system steps of the locker creation that the processes share.
    /// </summary>
    public interface IFileSystemHelper
    {
        /// <summary>
        /// Creates the directory, with any missing parents, if it does not exist, and hides it.
        /// </summary>
        void CreateHiddenDirectory(string path);
    }
}
