/*
 * Result of a file-structure operation, carrying the item on success or an error message and
 * failure type on failure.
 */
using EvriLix.Core.Functional;

namespace EvriLix.FileSystem.Structure
{
    public class FileStructureResult : Result<FileStructureItem>
    {
        public FileStructureResult(FileStructureItem value, bool success, string error, FileStructureFailureType type)
            : base(value, success, error)
        {
            Type = type;
        }

        public FileStructureFailureType Type { get; }

        public static FileStructureResult Ok(FileStructureItem value)
        {
            // Type is AlreadyExists even on success, so Type alone cannot tell success from
            // failure.
            return new FileStructureResult(value, true, string.Empty, FileStructureFailureType.AlreadyExists);
        }

        public static FileStructureResult Fail(string error, FileStructureFailureType type)
        {
            return new FileStructureResult(null, false, error, type);
        }
    }
}
