/*
 * Carries the folder reached by a navigation change together with its display path, both set once
 * in the constructor.
 */
using EvriLix.FileSystem.Shared.Structure;
using System;

namespace EvriLix.FileSystem.Shared
{
    public class FolderChangeNavigationEventArgs : EventArgs
    {
        public Folder Folder { get; }
        public string FriendlyPath { get; }

        public FolderChangeNavigationEventArgs(Folder folder, string friendlyPath)
        {
            Folder = folder;
            FriendlyPath = friendlyPath;
        }
    }
}
