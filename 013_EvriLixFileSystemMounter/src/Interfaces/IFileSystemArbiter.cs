/*
 * Events a file system arbiter exposes for file and folder activity on a mount. EvriLixFSArbiter
 * implements them and passes full paths that join the mount point with the name the file system
 * reported.
 */
using System;
using EvriLix.FileSystem.Mounter.EventArguments;

namespace EvriLix.FileSystem.Mounter.Interfaces
{
    public interface IFileSystemArbiter
    {
        event EventHandler<FileOpenEventArgs> FileOpen;

        event EventHandler<FileCreateEventArgs> FileCreate;

        event EventHandler<FolderCreateEventArgs> FolderCreate;

        event EventHandler<FileChangeEventArgs> FileChange;

        event EventHandler<FileCloseEventArgs> FileClose;

        event EventHandler<FileReadEventArgs> FileRead;

        event EventHandler<FileWriteEventArgs> FileWrite;

        event EventHandler<FileMoveEventArgs> FileMove;

        event EventHandler<FileDeleteEventArgs> FileDelete;

        event EventHandler<FolderDeleteEventArgs> FolderDelete;
    }
}
