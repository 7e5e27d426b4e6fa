/*
 * Carries the folder and its friendly path string as event data for a folder-change navigation
 * event.
 */
using System;
using EvriLix.FileSystem.Structure;

namespace EvriLix.FileSystem
{
    public class FolderChangeNavigationEventArgs: EventArgs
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
