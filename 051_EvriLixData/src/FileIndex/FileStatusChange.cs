/*
 * One item's status change, identified by cloud id and relative path. Its defaults are Guid.Empty,
 * an empty path and NoStatus.
 */
using System;
using EvriLix.Data.Enums;

namespace EvriLix.Data.FileIndex
{
    public class FileStatusChange
    {
        public Guid CloudId { get; set; } = Guid.Empty;
        public string RelativePath { get; set; } = string.Empty;
        public IndexItemType ItemType { get; set; }
        public FileStatus Status { get; set; } = FileStatus.NoStatus;
    }
}
