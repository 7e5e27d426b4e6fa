/*
 * Describes one explorer entry for display: name, folder, sync status and error, icon, opacity and
 * renaming state; NewName is the only writable member.
 */
using System;
using System.Windows.Media;
using EvriLix.Data.Enums;

namespace EvriLix.UIControls.Interfaces {
    /// <summary>
    /// Code that uses this interface still compiles, but with a warning.
    /// </summary>
    [Obsolete("To be removed with proper new File Index implementation.")]
    public interface IExplorerItem {
        string Name { get; }
        string FolderPath { get; }
        FileStatus SyncStatus { get; }
        bool IsFolder { get; }
        string SyncError { get; }
        ImageSource Icon { get; }
        double Opacity { get; }
        bool IsNameTruncated { get; }
        bool Renaming { get; }
        string NewName { get; set; }
    }
}
