/*
 * Declares ten file system notification events: file open, create, change, read, write, move,
 * close and delete, plus folder create and delete. Each event has its own event-args type, so
 * handlers get data specific to that event.
 */
using System;
using EvriLix.FileSystem.EventArguments;

namespace EvriLix.FileSystem.Interfaces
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
