/*
 * Shows Windows open, folder-picker and save dialogs and stops the user from browsing into or
 * inside lockers. Each public method first resets the shared fields that steer OnFolderChanging
 * (close on locker, deselect, error text) and then shows its dialog, so the calls rely on running
 * one at a time. When a locker is opened in a dialog, the navigation is cancelled and its path is
 * remembered. If the selection changed within the last 600 ms and closing is enabled, the dialog
 * is closed and that path becomes the result.
 */
using EvriLix.Application.InputSimulation;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Languages;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAPICodePack.Dialogs;
using EvriLix.Data.Client.Contracts;

namespace EvriLix.Services
{
    [AppScope(Scope.SingleInstance)]
    public class FileDialogService : IFileDialogService
    {
        private readonly IMessageDialogService _messageDialogService;
        /// <summary>
        /// Locker path taken from an attempt to open a locker; returned when the dialog closes
        /// without OK.
        /// </summary>
        private string _dbClickSelectedItemPath;
        private bool _closeDialogOnLockerSelect;
        private bool _deselectIfLocker;
        /// <summary>
        /// Time after a selection change during which opening a locker counts as choosing it.
        /// </summary>
        private readonly TimeSpan _selectionChangeDelay = TimeSpan.FromMilliseconds(600);
        private bool _selectionChanged;
        private string _errorMessage;
        /// <summary>
        /// Start folder when no path is given; only a successful GetFolder updates it.
        /// </summary>
        private string _mostRecentOpenedFolderPath = PathConstants.DesktopPath;

        public FileDialogService(IMessageDialogService messageDialogService)
        {
            _messageDialogService = messageDialogService;
        }

        /// <summary>
        /// GetFiles never closes on a locker, so only OK yields paths.
        /// </summary>
        public string[] GetFiles(string title, bool multiselect = true, string openPath = null)
        {
            _closeDialogOnLockerSelect = false;
            _deselectIfLocker = false;

            _errorMessage = string.Empty;

            var dialog = new CommonOpenFileDialog
            {
                Title = title,
                EnsureFileExists = true,
                EnsurePathExists = true,
                Multiselect = multiselect,
                EnsureValidNames = false,
                InitialDirectory = openPath ?? _mostRecentOpenedFolderPath
            };
            dialog.FolderChanging += OnFolderChanging;

            var result = dialog.ShowDialog();
            // Cancel or close gives an empty array, not null.
            return result != CommonFileDialogResult.Ok ? Array.Empty<string>() : dialog.FileNames.ToArray();
        }

        /// <summary>
        /// Returns the folders picked with OK, or the locker path when OnFolderChanging closed the
        /// dialog instead.
        /// </summary>
        public string[] GetFolders(string title, string openPath = null, bool closeDialogIfLocker = true)
        {
            _dbClickSelectedItemPath = string.Empty;
            _closeDialogOnLockerSelect = closeDialogIfLocker;
            _deselectIfLocker = false;

            _errorMessage = string.Empty;

            var dialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                EnsureValidNames = true,
                EnsureFileExists = true,
                EnsurePathExists = true,
                Multiselect = true,
                Title = title,
                InitialDirectory = openPath ?? _mostRecentOpenedFolderPath,
            };
            dialog.SelectionChanged += Dialog_SelectionChanged;
            dialog.FolderChanging += OnFolderChanging;

            var filesList = new List<string>();

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                filesList.AddRange(dialog.FileNames);
            else if (!string.IsNullOrWhiteSpace(_dbClickSelectedItemPath))
                filesList.Add(_dbClickSelectedItemPath);

            return filesList.ToArray();
        }

        private void Dialog_SelectionChanged(object sender, EventArgs e)
        {
            _selectionChanged = true;

            // The flag drops back after 600 ms on a continuation; opening a locker must follow
            // within that time to count as choosing it.
            Task.Delay(_selectionChangeDelay)
                .ContinueWith(t => _selectionChanged = false);
        }

        private void OnFolderChanging(object sender, CommonFileDialogFolderChangeEventArgs e)
        {
            // Opening a locker is always cancelled, and its path is kept for the caller.
            if (e.Folder.IsLocker())
            {
                _dbClickSelectedItemPath = e.Folder;
                e.Cancel = true;
                if (_closeDialogOnLockerSelect && _selectionChanged)
                {
                    // Closing this way makes ShowDialog return a non-OK result; the early return
                    // keeps _dbClickSelectedItemPath set so the caller can return it.
                    DialogCloser.CloseDialog();
                    return;
                }
            }
            else if (e.Folder.IsInLocker())
            {
                // Folders inside a locker are blocked without recording a path.
                e.Cancel = true;
            }

            if (e.Cancel)
            {
                // The warning text is set by GetFolder and Save; an empty text shows nothing.
                if (!string.IsNullOrWhiteSpace(_errorMessage))
                {
                    _messageDialogService.ShowWarningMessage(_errorMessage, string.Empty);
                }

                // Only Save sets this flag; it then sends Alt+N, Left, Space and Backspace to the
                // dialog as simulated keys.
                if (_deselectIfLocker)
                {
                    KeyboardSimulation.SendKeyDown(KeyCode.ALT);
                    KeyboardSimulation.SendKeyPress(KeyCode.KEY_N);
                    KeyboardSimulation.SendKeyUp(KeyCode.ALT);

                    KeyboardSimulation.SendKeyPress(KeyCode.LEFT);
                    KeyboardSimulation.SendKeyPress(KeyCode.SPACE_BAR);
                    KeyboardSimulation.SendKeyPress(KeyCode.BACKSPACE);
                }
            }

            // Cleared after every change that does not close the dialog, so only a locker opened
            // right before closing survives.
            _dbClickSelectedItemPath = string.Empty; // Reset value
            _selectionChanged = false;
        }

        /// <summary>
        /// errorMessage is shown whenever navigation into or inside a locker is cancelled; only OK
        /// updates the remembered folder, to the parent of the chosen path.
        /// </summary>
        public Option<string> GetFolder(string title, string defaultFileName, bool closeDialogIfLocker = true,
            string location = default, string errorMessage = default)
        {
            _dbClickSelectedItemPath = string.Empty;
            _closeDialogOnLockerSelect = closeDialogIfLocker;
            _deselectIfLocker = false;
            _errorMessage = errorMessage;

            var dialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                EnsureValidNames = true,
                EnsureFileExists = true,
                EnsurePathExists = true,
                Multiselect = false,
                Title = title,
                DefaultFileName = defaultFileName,
                InitialDirectory = location ?? _mostRecentOpenedFolderPath,
                RestoreDirectory = true,
            };
            dialog.SelectionChanged += Dialog_SelectionChanged;
            dialog.FolderChanging += OnFolderChanging;

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // For example, choosing C:\Data\Work stores C:\Data as the next start folder.
                _mostRecentOpenedFolderPath = IO.GetDirectoryName(dialog.FileName);
                return (Option<string>) dialog.FileName;
            }

            if (!string.IsNullOrWhiteSpace(_dbClickSelectedItemPath))
            {
                return (Option<string>) _dbClickSelectedItemPath;
            }

            return Option<string>.None;
        }

        /// <summary>
        /// Entering a locker shows the CannotOverrideExistingLocker warning and sends the simulated
        /// keys; the dialog never closes on a locker, so only OK returns a path.
        /// </summary>
        public Option<string> Save(string title, string initialDir, string fileName)
        {
            _closeDialogOnLockerSelect = false;
            _deselectIfLocker = true;
            _errorMessage = Strings.CannotOverrideExistingLocker;

            var dialog = new CommonSaveFileDialog
            {
                Title = title,
                DefaultFileName = fileName,
                InitialDirectory = initialDir
            };
            dialog.FolderChanging += OnFolderChanging;

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                return (Option<string>)dialog.FileName;
            }
            else
            {
                return Option<string>.None;
            }
        }
    }
}
