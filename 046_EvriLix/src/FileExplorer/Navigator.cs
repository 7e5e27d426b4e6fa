/*
 * Keeps browser-style back and forward history for folder navigation inside a container and maps
 * the current folder to a friendly display path. Navigate, Back and Forward all end in
 * ChangeCurrentFolder, which sets CurrentFolder and so recomputes CurrentFriendlyPath from
 * _startPath and _friendlyContainerName. It then raises FolderChanged and publishes
 * PathInsideLockerChanged on the UI dispatcher. Passing a container name to Navigate starts a new
 * container by resetting the root, the name and both stacks. A missing folder met by Back or
 * Forward resets the view to the given root, and CheckStacks prunes stale entries; StacksChanged
 * is raised only by ClearStacks and CheckStacks.
 */
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Events;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase.Utils;
using EvriLix.FileExplorer.Messages;
using EvriLix.SystemBase;
using System;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileExplorer
{
    [AppScope(Scope.Tray, true)]
    public class Navigator : INavigator
    {
        private readonly Stack<Folder> _backStack;
        private readonly Stack<Folder> _forwardStack;
        /// <summary>
        /// Root path of the current container; the part of a folder's path beyond this length is
        /// appended to _friendlyContainerName.
        /// </summary>
        private string _startPath;
        private string _friendlyContainerName;
        private Folder? _currentFolder;

        private readonly IEventAggregator _eventAggregator;
        private readonly IMelranexLogger _logger;

        public Navigator(IEventAggregator eventAggregator, IMelranexLogger logger)
        {
            _eventAggregator = eventAggregator;
            _logger = logger;

            _backStack = new Stack<Folder>();
            _forwardStack = new Stack<Folder>();
        }

        public event EventHandler<FolderChangeNavigationEventArgs>? FolderChanged;
        public event EventHandler<EventArgs>? StacksChanged;

        public bool CanGoForward => _forwardStack.Count != 0;

        public bool CanGoBackward => _backStack.Count != 0;

        public Folder? CurrentFolder
        {
            get => _currentFolder;
            // Setting this recomputes CurrentFriendlyPath, so _startPath and
            // _friendlyContainerName must already hold the new container's values.
            set
            {
                _currentFolder = value;
                string? path = IO.RemoveLongPathPrefix(_currentFolder?.Path);
                string? removeStartingPath = IO.RemoveLongPathPrefix(_startPath);
                // A path shorter than the root leaves CurrentFriendlyPath at its previous value.
                // Only lengths are compared, not whether the path actually starts with the root.
                if ((path?.Length ?? 0) < (removeStartingPath?.Length ?? 0))
                {
                    return;
                }

                // Example: root D:\Box (6 characters) and current D:\Box\Docs give the suffix
                // \Docs, so a container named Work yields Work\Docs.
                CurrentFriendlyPath = _friendlyContainerName + path?.Substring(removeStartingPath?.Length ?? 0);
            }
        }

        public string CurrentFriendlyPath { get; private set; }

        public void ClearCurrentFriendlyPath()
        {
            CurrentFriendlyPath = string.Empty;
        }

        public void Navigate(Folder folder, string? friendlyContainerName = null, Folder? navigateFolder = null)
        {
            // True when there is no current folder or the requested path differs from it; in that
            // case the forward history is discarded below, as in a browser.
            bool isSameFolder = CurrentFolder == null || folder.Path != CurrentFolder.Path;

            // A container name means a fresh start: the root becomes this folder and both
            // histories are cleared. The search-name message is published without awaiting it.
            if (friendlyContainerName!=null)
            {
                _friendlyContainerName = friendlyContainerName;
                _startPath = folder.Path;
                ClearStacks();
                _eventAggregator.PublishOnUIThreadAsync(new CurrentSearchNameMessage(friendlyContainerName));
            }

            // On the first navigation the root is this folder even when no container name is
            // given.
            if (CurrentFolder == null)
            {
                _startPath = folder.Path;
            }
           
            // navigateFolder replaces the target only after the root was taken from folder, so the
            // root stays at folder while the subfolder is shown.
            if (navigateFolder != null)
            {
                folder = navigateFolder;
            }

            if (isSameFolder)
            {
                _forwardStack.Clear();
            }

            // History grows only for moves within the same container to a different, non-blank
            // path; a container switch adds nothing because its stacks were just cleared.
            if (CurrentFolder != null &&
                CurrentFolder.Path != folder.Path &&
                !string.IsNullOrWhiteSpace(folder.Path) &&
                friendlyContainerName == null)
            {
                _backStack.Push(CurrentFolder);
            }

            ChangeCurrentFolder(folder);
        }

        public void Back(string lockerRoot)
        {
            if (!CanGoBackward)
            {
                return;
            }

            var previous = _backStack.Pop();
            // A vanished entry is dropped and the view resets to lockerRoot with both stacks
            // cleared, instead of stepping on to the next entry.
            if (!previous.Exists())
            {
                ResetToRootFolder(lockerRoot);
                return;
            }

            // The current folder moves to the forward stack; Back itself does not raise
            // StacksChanged.
            _forwardStack.Push(CurrentFolder!);
            ChangeCurrentFolder(previous);
        }

        public void Forward(string lockerRoot)
        {
            if (!CanGoForward)
            {
                return;
            }

            var next = _forwardStack.Pop();
            if (!next.Exists())
            {
                ResetToRootFolder(lockerRoot);
                return;
            }

            _backStack.Push(CurrentFolder!);
            ChangeCurrentFolder(next);
        }

        /// <summary>
        /// Used when a history entry no longer exists: clears both stacks, then shows lockerRoot as
        /// a new Folder.
        /// </summary>
        private void ResetToRootFolder(string lockerRoot)
        {
            ClearStacks();
            ChangeCurrentFolder(new Folder(lockerRoot, null));
        }

        private void ChangeCurrentFolder(Folder folder)
        {
            CurrentFolder = folder;
            RaiseFolderChanged();
        }

        private void RaiseFolderChanged()
        {
            // Calls from other threads are re-run synchronously on the UI dispatcher, so handlers
            // get the event on that thread and the caller waits for them.
            var dispatcher = System.Windows.Application.Current.Dispatcher;
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(RaiseFolderChanged);
                return;
            }

            FolderChanged?.Invoke(this, new FolderChangeNavigationEventArgs(CurrentFolder, CurrentFriendlyPath));
            _eventAggregator.PublishOnUIThreadAsync(new PathInsideLockerChanged()
            {
                Path = CurrentFolder.Path,
                FriendlyPath = CurrentFriendlyPath,
            });
        }

        public void ClearStacks()
        {
            _forwardStack.Clear();
            _backStack.Clear();
            StacksChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes stale entries from the top of both stacks, then raises StacksChanged even when
        /// nothing was removed.
        /// </summary>
        public void CheckStacks()
        {
            CheckStack(_forwardStack);
            CheckStack(_backStack);
            StacksChanged?.Invoke(this, EventArgs.Empty);
        }

        private void CheckStack(Stack<Folder> stackToCheck)
        {
            try
            {
                // Pops while the top folder no longer exists or matches the current path ignoring
                // case; it stops at the first good entry, so stale entries deeper down remain.
                while ((stackToCheck.Count > 0
                        && !stackToCheck.Peek().Exists())
                       || (stackToCheck.Count > 0
                           && _currentFolder!.Path.EqualsIgnoringCase(stackToCheck.Peek().Path)))
                {
                    stackToCheck.Pop();
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and swallowed, leaving the stack partly pruned.
                _logger.Error("Failed checking stack: ", ex);
            }
        }
    }
}
