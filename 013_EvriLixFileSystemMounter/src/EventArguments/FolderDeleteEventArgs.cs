/*
 * Event data for FolderDelete: the full path of the directory passed to the delete call.
 */
using System;

namespace EvriLix.FileSystem.Mounter.EventArguments
{
    public class FolderDeleteEventArgs : EventArgs
    {
        public string FolderName { get; }

        public FolderDeleteEventArgs(string folderName)
        {
            FolderName = folderName;
        }
    }
}
