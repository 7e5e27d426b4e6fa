/*
 * Models a locker stored as a ".locker" directory whose "encrypted" subfolder marks it as a real
 * locker and whose decrypted content lives at DecryptedPath. Setting IsMounted starts or stops the
 * folder watcher on DecryptedPath. After a watcher event, an active locker flagged
 * DeactivateOnFilesCacheClear goes inactive after a short delay. Name and ExtendedName are cached
 * from Path until UpdateName replaces them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.FileSystem;
using EvriLix.Core.Settings;
using EvriLix.Data;
using EvriLix.Data.Events;
using EvriLix.FileSystem.FileWatcher;
using EvriLix.SharedLib;
using EvriLix.SystemBase.Utils;
using ZetaLongPaths;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace EvriLix.FileSystem.Structure.Locker
{
    public class LockerContainer : ILockerContainer
    {
        private string _name;
        private string _extendedName;
        private bool _isMounted;
        private bool _isActive;
        /// <summary>
        /// Wait between a watcher event and setting IsActive to false.
        /// </summary>
        private readonly TimeSpan _activateDelay = TimeSpan.FromMilliseconds(200);

        public string Path { get; }

        [JsonIgnore]
        public ILockerFolderUpdateListener FolderUpdateListener { get; set; }

        public bool HasLockerExtension => Path.EndsWith(".locker");

        /// <summary>
        /// Only the presence of the "encrypted" subfolder counts, not the ".locker" suffix.
        /// </summary>
        public bool IsLocker => IO.DirectoryExists(EncryptedPath);

        public bool IsCloudSyncing { get; set; }
        public bool DeactivateOnFilesCacheClear { get; set; }

        public string DecryptedPath { get; set; }
        public string NewName { get; private set; }

        public string EncryptedPath => IO.PathCombine(Path, "encrypted");

        public bool CanStartCloudSync()
        {
            ILockerFolderUpdateListener listener;
            // Allowed when no watcher is registered for this path, or when the registered one
            // reports its cache clear.
            return !FileWatchersList.List.TryGetValue(Path, out listener) || listener.IsCacheClear;
        }

        [JsonIgnore]
        public bool IsMounted
        {
            get => _isMounted;
            set
            {
                // The watcher is rewired only on an actual change, and before the field is
                // updated.
                if (_isMounted != value)
                    UpdateFileWatcher(value);

                _isMounted = value;
            }
        }

        public bool IsCloudLocker
            => Path.StartsWith(SettingsManager.CloudLockerPath, StringComparison.InvariantCultureIgnoreCase);
        
        private void UpdateFileWatcher(bool isMounted)
        {
            if (FolderUpdateListener == null) return;

            // Unsubscribing and stopping first keeps the handler from being attached twice;
            // unmounting ends here.
            FolderUpdateListener.WatcherEventFired -= AfterWatcherEventFired;
            FolderUpdateListener.Stop();
            if (!isMounted) return;

            FolderUpdateListener.StartFileSystemWatcher(DecryptedPath);
            FolderUpdateListener.WatcherEventFired += AfterWatcherEventFired;
        }

        private void AfterWatcherEventFired(object sender, WatcherEventArgs e)
        {
            if (IsActive && DeactivateOnFilesCacheClear)
            {
                // Runs on a continuation, so IsActive flips on another thread 200 ms later.
                Task.Delay(_activateDelay)
                    .ContinueWith(t => IsActive = false);
            }
        }

        public string Name
        {
            get
            {
                // Cached while non-empty, so later Path-derived names never replace a value set by
                // UpdateName.
                if (string.IsNullOrEmpty(_name))
                {
                    _name = LockerContainerPath.Unextended(IO.GetFileNameWithoutExtension(Path));
                }

                return _name;
            }
        }

        public string ExtendedName
        {
            get
            {
                if (string.IsNullOrEmpty(_extendedName))
                {
                    _extendedName = LockerContainerPath.Extended(IO.GetFileName(Path));
                }

                return _extendedName;
            }
        }
        
        /// <summary>
        /// Removes every occurrence of ExtendedName in Path, leaving the parent location.
        /// </summary>
        public string LockerLocation => Path.Replace(ExtendedName, string.Empty);
        
        public LockerContainer(string path)
        {
            // "D:\Vault" becomes "D:\Vault.locker"; the check is case-sensitive, so
            // "D:\Vault.LOCKER" gets a second suffix.
            Path = path.EndsWith(".locker") ? path : path + ".locker";
        }

        public LockerContainer(MountResult result)
        {
            Path = result.Path;
            DecryptedPath = result.DecryptedPath;
            // FolderUpdateListener is still null during construction, so no watcher starts here.
            IsMounted = result.IsMounted;
            IsActive = result.IsActive;
        }

        public bool Exists()
        {
            return IO.DirectoryExists(Path);
        }
        
        public bool IsActive
        {
            get => _isActive; 
            set
            {
                _isActive = value;
                // Activated is refreshed on every set to true, even when already active.
                if (_isActive)
                    Activated = DateTime.Now;
            }
        }

        public DateTime Activated { get; private set; }
        
        /// <summary>
        /// Path is unchanged; only the cached names and NewName follow the new name.
        /// </summary>
        public void UpdateName(string newName)
        {
            _extendedName = LockerContainerPath.Extended(newName);
            _name = LockerContainerPath.Unextended(newName);
            NewName = newName;
        }

        public async Task<IEnumerable<string>> GetLockerContentsAsync()
        {
            // Lists everything under DecryptedPath recursively and returns each entry's original
            // path.
            var lockerContents = await new Folder(DecryptedPath, null).GetContentAsync(System.IO.SearchOption.AllDirectories);
            return lockerContents.Select(item => item.OriginalPath);
        }

        public IEnumerable<string> GetLockerContents()
        {
            var lockerContents = new Folder(DecryptedPath, null).GetContent(System.IO.SearchOption.AllDirectories);
            return lockerContents.Select(item => item.OriginalPath);
        }
    }
}
