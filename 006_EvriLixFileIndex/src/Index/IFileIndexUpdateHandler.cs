using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Index
{
    /// <summary>
    /// File index update handler abstraction.
    /// </summary>
    public interface IFileIndexUpdateHandler
    {
        /// <summary>
        /// Send event with updated file list.
        /// </summary>
        /// <param name="changes">Updated file list.</param>
        void FilesChanged(FileIndexChanges changes);
    }
}
