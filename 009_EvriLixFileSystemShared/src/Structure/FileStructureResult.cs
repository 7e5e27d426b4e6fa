/*
 * Pairs a Result carrying an item with the kind of failure.
 */
using EvriLix.Core.Functional;

namespace EvriLix.FileSystem.Shared.Structure
{
    public class FileStructureResult : Result<FileStructureItem>
    {
        public FileStructureFailureType Type { get; }

        public FileStructureResult(FileStructureItem value, bool success, string error, FileStructureFailureType type) : base(value, success, error)
        {
            Type = type;
        }

        public static FileStructureResult Ok(FileStructureItem value)
        {
            // A success result still needs a type, so it is given AlreadyExists; on success this
            // value carries no failure meaning.
            return new FileStructureResult(value, true, string.Empty, FileStructureFailureType.AlreadyExists);
        }

        public static FileStructureResult Fail(string error, FileStructureFailureType type)
        {
            return new FileStructureResult(null, false, error, type);
        }
    }
}
