/*
 * Icon bytes for one indexed item, identified by its cloud id and relative path.
 */
using System;

namespace EvriLix.Data.FileIndex
{
    public class FileIconChanges
    {
        public Guid CloudID { get; set; }
        public string RelativePath { get; set; }
        public byte[] IconData { get; set; }
    }
}
