// Stand-in for Windows API Code Pack's Microsoft.WindowsAPICodePack.Dialogs (no served package): only what 046's
// FileDialogService calls. The pickers are the framework's own WPF dialogs (OpenFileDialog, OpenFolderDialog,
// SaveFileDialog), which show the same Windows common item dialogs; those report no folder or selection changes
// while open, so FolderChanging and SelectionChanged are never raised.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonFileDialogFolderChangeEventArgs : CancelEventArgs
    {
        public CommonFileDialogFolderChangeEventArgs(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }
    }

    public abstract class CommonFileDialog
    {
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultFileName { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool RestoreDirectory { get; set; }
        public IEnumerable<string> FileNames { get; private set; } = Array.Empty<string>();
        public string FileName => FileNames.FirstOrDefault();

        public event EventHandler<CommonFileDialogFolderChangeEventArgs> FolderChanging;
        public event EventHandler SelectionChanged;

        public CommonFileDialogResult ShowDialog()
        {
            var names = Show();
            FileNames = names ?? Array.Empty<string>();
            return names == null ? CommonFileDialogResult.Cancel : CommonFileDialogResult.Ok;
        }

        /// <summary>The chosen paths, or null when the dialog was cancelled.</summary>
        protected abstract string[] Show();

        protected T Setup<T>(T dialog) where T : FileDialog
        {
            dialog.Title = Title;
            dialog.InitialDirectory = InitialDirectory;
            dialog.FileName = DefaultFileName ?? string.Empty;
            dialog.CheckPathExists = EnsurePathExists;
            dialog.ValidateNames = EnsureValidNames;
            dialog.RestoreDirectory = RestoreDirectory;
            return dialog;
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }

        protected override string[] Show()
        {
            if (IsFolderPicker)
            {
                var folders = new OpenFolderDialog { Title = Title, InitialDirectory = InitialDirectory, Multiselect = Multiselect };
                return folders.ShowDialog() == true ? folders.FolderNames : null;
            }

            var files = Setup(new OpenFileDialog { Multiselect = Multiselect, CheckFileExists = EnsureFileExists });
            return files.ShowDialog() == true ? files.FileNames : null;
        }
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        protected override string[] Show()
        {
            var file = Setup(new SaveFileDialog());
            return file.ShowDialog() == true ? new[] { file.FileName } : null;
        }
    }
}
