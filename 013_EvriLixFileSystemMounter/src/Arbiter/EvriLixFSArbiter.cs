/*
 * Turns file system callbacks from the CryptFSArbiterManaged base into .NET events that carry full
 * paths, built by joining the mount point with the callback's file name. Calls for the root name
 * "\\" go straight to the base class and raise nothing. PostCreateFile records each opened
 * non-directory file in a table keyed by its handle. PreWriteFile marks that record as written,
 * PreCloseFile removes it and raises FileClose only if it was written to, and PreUnmounted drops
 * the records still held for a mount point. Reads, moves and deletes raise their events directly,
 * without consulting the table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Alphaleonis.Win32.Filesystem;
using Path = Alphaleonis.Win32.Filesystem.Path;
using EvriLix.Core.Extensions;
using EvriLix.FileSystem.Mounter.EventArguments;
using EvriLix.FileSystem.Mounter.Interfaces;
using EvriLix.SystemBase;

namespace EvriLix.FileSystem.Mounter.Arbiter
{
    public class EvriLixFSArbiter : CryptFSArbiterManaged, IFileSystemArbiter
    {
        /// <summary>
        /// Per-handle state shared between PostCreateFile, PreWriteFile, PreCloseFile and
        /// PreUnmounted. Being a ConcurrentDictionary, it lets these hooks add, flag and remove
        /// entries without extra locking.
        /// </summary>
        private readonly ConcurrentDictionary<uint, FileOperationData> _operationHandles = new ConcurrentDictionary<uint, FileOperationData>();

        public event EventHandler<FileOpenEventArgs> FileOpen;

        public event EventHandler<FileCreateEventArgs> FileCreate;
        public event EventHandler<FileChangeEventArgs> FileChange;
        public event EventHandler<FileCloseEventArgs> FileClose;
        public event EventHandler<FileReadEventArgs> FileRead;
        public event EventHandler<FileWriteEventArgs> FileWrite;
        public event EventHandler<FileMoveEventArgs> FileMove;
        public event EventHandler<FileDeleteEventArgs> FileDelete;

        public event EventHandler<FolderCreateEventArgs> FolderCreate;
        public event EventHandler<FolderDeleteEventArgs> FolderDelete;

        /// <summary>
        /// Each On... method raises its event only when a handler is attached, with this arbiter as
        /// sender. Handlers run synchronously inside the file system callback, so slow handlers
        /// delay the file operation.
        /// </summary>
        protected void OnFileOpen(string fileName, IList<WinNtFileAccess> desiredAccess, IList<WinNtShareMode> shareFlags, WinNtCreateDisposition createDisposition)
        {
            FileOpen?.Invoke(this, new FileOpenEventArgs(fileName, desiredAccess, shareFlags, createDisposition));
        }

        protected void OnFileCreate(string fileName)
        {
            FileCreate?.Invoke(this, new FileCreateEventArgs(fileName));
        }

        protected void OnFileChange(string fileName)
        {
            FileChange?.Invoke(this, new FileChangeEventArgs(fileName));
        }

        protected void OnFileClose(string fileName, IList<WinNtFileAccess> desiredAccess, IList<WinNtShareMode> shareFlags, WinNtCreateDisposition createDisposition)
        {
            FileClose?.Invoke(this, new FileCloseEventArgs(fileName, desiredAccess, shareFlags, createDisposition));
        }

        protected void OnFileRead(string fileName, uint numberOfBytesToRead, long offset)
        {
            FileRead?.Invoke(this, new FileReadEventArgs(fileName, numberOfBytesToRead, offset));
        }

        protected void OnFileWrite(string fileName, uint numberOfBytesToWrite, long offset)
        {
            FileWrite?.Invoke(this, new FileWriteEventArgs(fileName, numberOfBytesToWrite, offset));
        }

        protected void OnFileMove(string sourceName, string destinationName)
        {
            FileMove?.Invoke(this, new FileMoveEventArgs(sourceName, destinationName));
        }

        protected void OnFileDelete(string fileName)
        {
            FileDelete?.Invoke(this, new FileDeleteEventArgs(fileName));
        }

        protected void OnFolderCreate(string fileName)
        {
            FolderCreate?.Invoke(this, new FolderCreateEventArgs(fileName));
        }

        protected void OnFolderDelete(string folderName)
        {
            FolderDelete?.Invoke(this, new FolderDeleteEventArgs(folderName));
        }

        public override void PostCreateFile(CryptFSDokanFileInfoProxy Context, uint NtStatus, string FileName, bool PathExists, uint DesiredAccess, uint FileAttributes, uint ShareAccess, uint CreateDisposition, uint CreateOptions)
        {
            // The root itself is left to the base class and produces no events or table entry.
            if (FileName.EqualsIgnoringCase("\\"))
            {
                base.PostCreateFile(Context, NtStatus, FileName, PathExists, DesiredAccess, FileAttributes, ShareAccess, CreateDisposition, CreateOptions);

                return;
            }

            // A zero handle has nothing to track, so neither create nor open events are raised.
            if (Context.FileHandle is 0)
            {
                return;
            }

            // A colon marks a stream name such as file:stream; these opens are ignored entirely.
            if (FileName.IndexOf(':') != -1)
            {
                return;
            }

            var filePath = PathCombine(Context.MountPoint, FileName);

            // Raw values 1 to 5 map to named members; any other value gives an unnamed member that
            // matches none of the creating cases below.
            var createDispositionFlag = (WinNtCreateDisposition)(int)CreateDisposition;

            // Only dispositions that can create something are considered; OPEN_EXISTING never
            // raises a create event.
            if (createDispositionFlag == WinNtCreateDisposition.CREATE_ALWAYS
                || createDispositionFlag == WinNtCreateDisposition.CREATE_NEW
                || createDispositionFlag == WinNtCreateDisposition.OPEN_ALWAYS
                || createDispositionFlag == WinNtCreateDisposition.TRUNCATE_EXISTING)
            {
                // A create event needs both a path that did not exist before and a zero status.
                // For example, OPEN_ALWAYS on an existing file gives only FileOpen, while on a
                // missing file it gives FileCreate and then FileOpen.
                if (!PathExists && (NtStatus is 0))
                {
                    if (Context.IsDirectory)
                    {
                        OnFolderCreate(filePath);
                    }
                    else
                    {
                        OnFileCreate(filePath);
                    }
                }
            }

            // Directories get create events but no tracking entry and no FileOpen.
            if (Context.IsDirectory)
            {
                return;
            }

            var desiredAccessFlags = AccessFlagsFromUInt(DesiredAccess);
            var shareFlags = ShareFlagsFromUInt(ShareAccess);

            // The stored name stays relative, with the mount point kept beside it. If the handle
            // is already present, TryAdd keeps the first entry, but FileOpen is still raised.
            _operationHandles.TryAdd(Context.FileHandle, new FileOperationData(FileName, Context.MountPoint, desiredAccessFlags, shareFlags, createDispositionFlag));

            OnFileOpen(filePath, desiredAccessFlags, shareFlags, createDispositionFlag);
        }

        public override bool PreCloseFile(CryptFSDokanFileInfoProxy Context, string FileName)
        {
            if (FileName.EqualsIgnoringCase("\\"))
            {
                return base.PreCloseFile(Context, FileName);
            }

            // Directory, zero-handle and untracked handles close without an event; every non-root
            // branch returns true.
            if (Context.IsDirectory)
            {
                return true;
            }

            if (Context.FileHandle == 0u)
            {
                return true;
            }

            // Removing the entry here ends tracking for the handle, so a later reuse of the same
            // handle number starts fresh.
            _operationHandles.TryRemove(Context.FileHandle, out var operationData);

            if (operationData is null)
            {
                return true;
            }

            // Closes of handles that were only read, or never touched, raise nothing.
            if (operationData.WrittenTo)
            {
                OnFileClose(PathCombine(Context.MountPoint, FileName), operationData.DesiredAccess, operationData.ShareFlags, operationData.CreateDisposition);
            }

            return true;
        }

        public override bool PreReadFile(CryptFSDokanFileInfoProxy Context, ref uint NtStatus, string FileName, nuint Buffer, uint NumberOfBytesToRead, ref uint NumberOfBytesRead, long Offset)
        {
            if (FileName.EqualsIgnoringCase("\\"))
            {
                return base.PreReadFile(Context, ref NtStatus, FileName, Buffer, NumberOfBytesToRead, ref NumberOfBytesRead, Offset);
            }

            // Raised for every non-root read, including handles that PostCreateFile did not track,
            // with the requested byte count rather than the count actually read.
            OnFileRead(PathCombine(Context.MountPoint, FileName), NumberOfBytesToRead, Offset);

            return true;
        }

        public override bool PreWriteFile(CryptFSDokanFileInfoProxy Context, ref uint NtStatus, string FileName, nuint Buffer, uint NumberOfBytesToWrite, ref uint NumberOfBytesWritten, long Offset)
        {
            if (FileName.EqualsIgnoringCase("\\"))
            {
                return base.PreWriteFile(Context, ref NtStatus, FileName, Buffer, NumberOfBytesToWrite, ref NumberOfBytesWritten, Offset);
            }

            // The write event comes first; the written flag is then set only if the handle was
            // tracked, which excludes stream names and zero handles.
            OnFileWrite(PathCombine(Context.MountPoint, FileName), NumberOfBytesToWrite, Offset);

            _operationHandles.TryGetValue(Context.FileHandle, out var operationData);

            if (operationData != null)
            {
                operationData.WrittenTo = true;
            }

            return true;
        }

        public override void PostMoveFile(CryptFSDokanFileInfoProxy Context, uint NtStatus, string FileName, string NewFileName, bool ReplaceIfExisting)
        {
            if (FileName.EqualsIgnoringCase("\\"))
            {
                base.PostMoveFile(Context, NtStatus, FileName, NewFileName, ReplaceIfExisting);

                return;
            }

            // Both names are joined to the same mount point. The event is raised whatever NtStatus
            // reports.
            OnFileMove(PathCombine(Context.MountPoint, FileName), PathCombine(Context.MountPoint, NewFileName));
        }

        public override void PostDeleteFile(CryptFSDokanFileInfoProxy Context, uint NtStatus, string FileName)
        {
            if (FileName.EqualsIgnoringCase("\\"))
            {
                base.PostDeleteFile(Context, NtStatus, FileName);

                return;
            }

            // Raised whatever NtStatus reports, so a failed delete still produces FileDelete.
            OnFileDelete(PathCombine(Context.MountPoint, FileName));
        }

        public override void PostDeleteDirectory(CryptFSDokanFileInfoProxy Context, uint NtStatus, string FileName)
        {
            if (FileName.EqualsIgnoringCase("\\"))
            {
                base.PostDeleteDirectory(Context, NtStatus, FileName);

                return;
            }

            // Same as file delete: the event fires regardless of NtStatus.
            OnFolderDelete(PathCombine(Context.MountPoint, FileName));
        }

        public override bool PreMounted(CryptFSDokanFileInfoProxy Context, ref uint NtStatus)
        {
            return base.PreMounted(Context, ref NtStatus);
        }

        public override bool PreUnmounted(CryptFSDokanFileInfoProxy Context, ref uint NtStatus)
        {
            // clean up
            foreach (var keyValuePair in _operationHandles)
            {
                // The comparison is ordinal and case-sensitive. ConcurrentDictionary allows
                // removal while it is being enumerated.
                if (keyValuePair.Value.MountPoint.Equals(Context.MountPoint))
                {
                    _operationHandles.TryRemove(keyValuePair.Key, out var _);
                }
            }

            return base.PreUnmounted(Context, ref NtStatus);
        }

        /// <summary>
        /// Decodes a raw access mask into the list of named WinNtFileAccess values whose bits are
        /// set; bits with no named value are dropped.
        /// </summary>
        private IList<WinNtFileAccess> AccessFlagsFromUInt(uint desiredAccess)
        {
            var list = new List<WinNtFileAccess>();

            foreach (var flag in EnumExtensions.GetValues<WinNtFileAccess>())
            {
                // Example: 0x83 yields FILE_READ_DATA, FILE_WRITE_DATA and FILE_READ_ATTRIBUTES.
                if ((desiredAccess & (uint)flag) > 0)
                {
                    list.Add(flag);
                }
            }

            return list;
        }

        /// <summary>
        /// Same decoding for share modes. Example: 3 yields FILE_SHARE_READ and FILE_SHARE_WRITE.
        /// </summary>
        private IList<WinNtShareMode> ShareFlagsFromUInt(uint shareAccess)
        {
            var list = new List<WinNtShareMode>();

            foreach (var flag in EnumExtensions.GetValues<WinNtShareMode>())
            {
                // FILE_SHARE_NONE is zero, so it never passes this test; a share mask of 0 gives
                // an empty list.
                if ((shareAccess & (uint)flag) > 0)
                {
                    list.Add(flag);
                }
            }

            return list;
        }

        /// <summary>
        /// Strips one leading separator from each part before combining, so "\\docs\\a.txt" is
        /// passed on as "docs\\a.txt" and is not treated as rooted.
        /// </summary>
        private string PathCombine(params string[] args)
        {
            for (var i = 0; i < args.Length; i++)
            {
                // Normalize path
                if (args[i].Length >= 2 && (args[i].StartsWith(Path.DirectorySeparator) || args[i].StartsWith(Path.AltDirectorySeparator)))
                {
                    // A part of length one, such as a bare "\\", is left unchanged by the length
                    // check.
                    args[i] = args[i].Substring(1);
                }
            }

            return IO.PathCombine(args);
        }

        [Conditional("ARBITER_LOG")]
        private void Log(string text)
        {
        }
    }
}
