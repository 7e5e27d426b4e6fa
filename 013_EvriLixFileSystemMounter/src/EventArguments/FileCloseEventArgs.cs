/*
 * Event data for FileClose, raised when a tracked handle that was written to is closed. The
 * access, share and disposition values are those recorded when the file was opened.
 */
using System;
using System.Collections.Generic;
using EvriLix.FileSystem.Mounter.Arbiter;

namespace EvriLix.FileSystem.Mounter.EventArguments
{
    public class FileCloseEventArgs : EventArgs
    {
        public string FileName { get; }
        /// <summary>
        /// These three have setters, and all handlers of one event share the same instance, so a
        /// change made by one handler is seen by the handlers after it.
        /// </summary>
        public IList<WinNtFileAccess> DesiredAccess { get; set; }
        public IList<WinNtShareMode> ShareFlags { get; set; }
        public WinNtCreateDisposition CreateDisposition { get; set; }

        public FileCloseEventArgs(string fileName, IList<WinNtFileAccess> desiredAccess, IList<WinNtShareMode> shareFlags, WinNtCreateDisposition createDisposition)
        {
            FileName = fileName;
            DesiredAccess = desiredAccess;
            ShareFlags = shareFlags;
            CreateDisposition = createDisposition;
        }
    }
}
