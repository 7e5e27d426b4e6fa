/*
 * Models a locker container directory whose path ends in .locker. Its encrypted data lives in an
 * encrypted subfolder, and a separate decrypted path is used while it is mounted. Changing
 * IsMounted rewires the attached folder update listener to watch the decrypted path. After that,
 * watcher events can clear IsActive after a short delay when DeactivateOnFilesCacheClear is set.
 * Names are derived lazily from the path and cached until UpdateName replaces them, and the
 * contents methods list the original paths of everything under the decrypted folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Settings;
using EvriLix.Data;
using EvriLix.Data.Contracts;
using EvriLix.FileSystem.Shared.FileWatcher;
using EvriLix.SystemBase;

namespace EvriLix.FileSystem.Shared.Structure.Locker
{
    public class LockerContainer : ILockerContainer
    {
        private string _name;
        private string _extendedName;
        /// <summary>
        /// Pause between a watcher event and clearing IsActive, 200 ms.
        /// </summary>
        private readonly TimeSpan _activateDelay = TimeSpan.FromMilliseconds(200);
        public string Path { get; }
        private bool _isMounted;
        private bool _isActive;

        [JsonIgnore]
        public ILockerFolderUpdateListener FolderUpdateListener { get; set; }
        public bool HasLockerExtension => !string.IsNullOrWhiteSpace(Path) && Path.EndsWith(".locker");
        /// <summary>
        /// IsLocker tests for the encrypted subfolder, whereas Exists tests Path itself.
        /// </summary>
        public bool IsLocker => SystemBase.IO.DirectoryExists(EncryptedPath);
        public bool IsCloudSyncing { get; set; }
        public bool DeactivateOnFilesCacheClear { get; set; }
        public string DecryptedPath { get; set; }

        public string EncryptedPath => SystemBase.IO.PathCombine(Path, "encrypted");

        /// <summary>
        /// Allowed when no listener is registered for this Path in the global watcher list, or when
        /// the registered one reports its cache as clear.
        /// </summary>
        public bool CanStartCloudSync()
        {
            return !FileWatchersList.List.TryGetValue(Path, out var updateListener) || updateListener.IsCacheClear;
        }

        [JsonIgnore]
        public bool IsMounted
        {
            get => _isMounted;
            // The watcher is rewired only when the value actually changes, so assigning the same
            // value twice does not restart it.
            set
            {
                if (_isMounted != value) UpdateFileWatcher(value);
                _isMounted = value;
            }
        }

        /// <summary>
        /// Case-insensitive prefix match against the configured cloud locker root.
        /// </summary>
        public bool IsCloudLocker => Path.StartsWith(SettingsManager.CloudLockerPath, StringComparison.InvariantCultureIgnoreCase);

        public LockerContainer(string path)
        {
            path.NotNull(nameof (path));

            // Example: C:\x\box.zip becomes C:\x\box.locker, while a path already ending in
            // .locker (case-sensitive check) is kept as given.
            if (path.EndsWith(".locker"))
            {
                Path = path;
            }
            else
            {
                var fileInfo = SystemBase.IO.FileInfo(path);
                var newFileName = $"{fileInfo.NameWithoutExtension}.locker";
                Path = SystemBase.IO.PathCombine(fileInfo.DirectoryName!, newFileName);
            }
        }

        public LockerContainer(MountResult result)
        {
            Path = result.Path;
            DecryptedPath = result.DecryptedPath;
            // FolderUpdateListener is still null inside this constructor, so setting IsMounted
            // here starts no watcher; watching begins only when IsMounted changes after a listener
            // is assigned.
            IsMounted = result.IsMounted;
            IsActive = result.IsActive;
        }

        private void UpdateFileWatcher(bool isMounted)
        {
            if (FolderUpdateListener == null)
            {
                return;
            }

            // The handler is unsubscribed and the watcher stopped before any restart, so a remount
            // does not add a second handler.
            FolderUpdateListener.WatcherEventFired -= AfterWatcherEventFired;
            FolderUpdateListener.Stop();

            if (isMounted)
            {
                FolderUpdateListener.StartFileSystemWatcher(DecryptedPath);
                FolderUpdateListener.WatcherEventFired += AfterWatcherEventFired;
            }
        }

        public bool Exists()
        {
            return SystemBase.IO.DirectoryExists(Path);
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                if (_isActive)
                {
                    // Activated is stamped with local time on every assignment of true, even if
                    // IsActive was already true; assigning false leaves it unchanged.
                    Activated = DateTime.Now;
                }
            }
        }

        public DateTime Activated { get; private set; }

        private void AfterWatcherEventFired(object sender, Data.Events.WatcherEventArgs e)
        {
            if (IsActive && DeactivateOnFilesCacheClear)
            {
                // The continuation is not awaited, so IsActive turns false asynchronously, roughly
                // 200 ms after the event.
                Task.Delay(_activateDelay)
                    .ContinueWith(t => IsActive = false);
            }
        }

        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                {
                    // Cached on first read; an empty result is recomputed on the next access.
                    _name = LockerContainerPath.Unextended(SystemBase.IO.GetFileNameWithoutExtension(Path));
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
                    _extendedName = LockerContainerPath.Extended(SystemBase.IO.GetFileName(Path));
                }

                return _extendedName;
            }
        }

        /// <summary>
        /// String.Replace removes every occurrence of ExtendedName anywhere in Path, not only the
        /// trailing segment.
        /// </summary>
        public string LockerLocation => Path.Replace(ExtendedName, string.Empty);

        /// <summary>
        /// Replaces both cached names without touching Path, so Name and ExtendedName may then
        /// differ from what Path alone would give.
        /// </summary>
        public void UpdateName(string newName)
        {
            _extendedName = LockerContainerPath.Extended(newName);
            _name = LockerContainerPath.Unextended(newName);
        }

        public async Task<IEnumerable<string>> GetLockerContentsAsync()
        {
            var folder = new Folder(DecryptedPath);
            var folderContent = await folder.GetContentAsync(System.IO.SearchOption.AllDirectories);
            
            // Only each item's OriginalPath is kept; the Select is deferred and runs when the
            // caller enumerates the result.
            var contentOriginalNames = folderContent.Select(item => item.OriginalPath);

            return contentOriginalNames;
        }

        public IEnumerable<string> GetLockerContents()
        {
            var folder = new Folder(DecryptedPath);
            var folderContent = folder.GetContent(System.IO.SearchOption.AllDirectories);

            var contentOriginalNames = folderContent.Select(item => item.OriginalPath);

            return contentOriginalNames;
        }
    }
}
