/*
 * A leaf item: it exists when a file exists at its path and has no children.
 */
using System;
using System.Collections.Generic;
using EvriLix.SystemBase;

namespace EvriLix.FileSystem.Shared.Structure
{
    public class File : FileStructureItem
    {
        public File(string path, FileStructureItem parent = null) : base(path, parent)
        {
        }

        public override bool Exists() => IO.FileExists(Path);

        public override IEnumerable<FileStructureItem> Contents()
        {
            // Files have no contents; IsContainer is false for File, which callers can test to
            // avoid this.
            throw new InvalidOperationException();
        }
    }
}
