/*
 * Event data for FileOpen: the full path of a tracked non-directory file, with its decoded access
 * and share lists and its create disposition.
 */
using System;
using System.Collections.Generic;
using EvriLix.FileSystem.Mounter.Arbiter;

namespace EvriLix.FileSystem.Mounter.EventArguments
{
    public class FileOpenEventArgs : EventArgs
    {
        public string FileName { get; }
        /// <summary>
        /// These three have setters, and all handlers of one event share the same instance, so a
        /// change made by one handler is seen by the handlers after it.
        /// </summary>
        public IList<WinNtFileAccess> DesiredAccess { get; set; }
        public IList<WinNtShareMode> ShareFlags { get; set; }
        public WinNtCreateDisposition CreateDisposition { get; set; }

        public FileOpenEventArgs(string fileName, IList<WinNtFileAccess> desiredAccess, IList<WinNtShareMode> shareFlags, WinNtCreateDisposition createDisposition)
        {
            FileName = fileName;
            DesiredAccess = desiredAccess;
            ShareFlags = shareFlags;
            CreateDisposition = createDisposition;
        }
    }
}
