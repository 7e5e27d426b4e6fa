/*
 * Outcome of a file action: a status plus, optionally, the structure items that were imported,
 * which stay null when none are given.
 */
using FileActionStatus = EvriLix.Data.Client.Enums.FileActionStatus;
using System.Collections.Generic;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.Services
{
    public class FileActionResult
    {
        public FileActionStatus Status { get; set; }

        public IEnumerable<FileStructureItem> ImportedItems { get; set; }

        public FileActionResult(FileActionStatus status, IEnumerable<FileStructureItem> importedItems = null)
        {
            Status = status;
            ImportedItems = importedItems;
        }
    }
}
