/*
 * Turns the arbiter's file operation events under one watched folder into change notifications and
 * periodic batch summaries. Each handler drops paths outside the folder and passes a
 * FileSystemChangeArgs to FileSystemEventTriggered. That method skips sync and temporary files and
 * drops repeats of a change and path still held in a per-instance MemoryCache. It then counts the
 * change and caches it briefly. File creations are held back until their entry expires or the file
 * is closed, and writes in between postpone them. When an expiry empties the cache,
 * OnRemovedFromCache raises the summary events and resets the counts. Stop unsubscribes and drops
 * the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Reflection;
using System.Text;
using System.Threading;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.Contracts;
using EvriLix.Data.Events;
using EvriLix.FileSystem.Mounter.Arbiter;
using EvriLix.FileSystem.Mounter.EventArguments;
using EvriLix.FileSystem.Mounter.Interfaces;
using IO = EvriLix.SystemBase.IO;
using WatcherChangeTypes = EvriLix.Data.Enums.FileSystemChangeType;

namespace EvriLix.FileSystem {
    public class LockerFolderUpdateListener : ILockerFolderUpdateListener {
        private const long IdleTimeThreshold = 60;
        private readonly IFileSystemArbiter _arbiter;
        private MemoryCache _memCache;
        private readonly CacheItemPolicy _cacheItemPolicy;
        /// <summary>
        /// Lifetime of each cache entry in milliseconds; only a positive constructor argument
        /// replaces the default of 1000.
        /// </summary>
        private int _cacheExpirationMs = 1000;
        /// <summary>
        /// One counter per change type, with All summing the others; replaced whole by
        /// ResetWatcherChanges after each batch.
        /// </summary>
        private ConcurrentDictionary<WatcherChangeTypes, ulong> _watcherChangeCounts;
        /// <summary>
        /// Paths whose next change is treated as an ignored move; only the keys are used, and each
        /// key is removed on its first match.
        /// </summary>
        private ConcurrentDictionary<string, bool> _ignoreFiles = new ConcurrentDictionary<string, bool>();
        private DateTime _lastFiredEventTimestamp = DateTime.MinValue;
        private long _lastReadTimestamp;
        /// <summary>
        /// Lets only one expiry callback at a time raise and reset the batch.
        /// </summary>
        private SemaphoreSlim _eventSemaphore = new SemaphoreSlim(1, 1);
        private string _monitoringPath;
        /// <summary>
        /// Stays true only while every change cached since the last batch came from the ignore
        /// list.
        /// </summary>
        private bool _cachedAllIgnoredFiles = true;
        /// <summary>
        /// Starts true so the first StartFileSystemWatcher call subscribes to the arbiter and
        /// creates the cache.
        /// </summary>
        private bool _disposed = true;

        public event EventHandler<WatcherEventArgs> WatcherEventFired;

        public event EventHandler<WatcherEventArgs> WatcherExceptIgnoredFilesEventFired;

        public event EventHandler<FileSystemChangeArgs> FileSystemChanged;

        public event EventHandler<FileSystemChangeArgs> FileSystemExceptIgnoredChanged;

        // Predicate that indicates whether the settings allow for
        //  addition of regular file changes to the memory cache
        // Will return true if CanAddToMemCache not set
        public Func<bool> CanAddToMemCache { get; set; }

        /// <summary>
        /// Gates the batch events on the last batch time through the IsExpired extension; starts at
        /// DateTime.MinValue.
        /// </summary>
        private bool FireEvent => _lastFiredEventTimestamp.IsExpired();

        /// <summary>
        /// True while the last read under the folder, or the last start, lies at most 60 timestamp
        /// units back; a read at 1000 keeps it true until 1060.
        /// </summary>
        public bool IsActivelyUsed => DateTime.Now.ToUnixTimestamp() - _lastReadTimestamp <= IdleTimeThreshold;

        /// <summary>
        /// A missing cache gives false, since a null count never equals 0.
        /// </summary>
        public bool IsCacheClear => _memCache?.GetCount() == 0;

        public LockerFolderUpdateListener(IFileSystemArbiter arbiter, int cacheExpiration = 0) {
            _arbiter = arbiter;

            // Zero or negative values keep the 1000 ms default.
            if (cacheExpiration > 0) {
                _cacheExpirationMs = cacheExpiration;
            }

            // Adjusts the cache library's static expiration bucket interval before this instance
            // creates any cache.
            SetCustomCache();
            // One policy object is shared by every add; its AbsoluteExpiration is set just before
            // each AddOrGetExisting call.
            _cacheItemPolicy = new CacheItemPolicy {RemovedCallback = OnRemovedFromCache};
        }

        public void StartFileSystemWatcher(string monitoringPath) {
            ValidatePath(monitoringPath);

            // Initializes only after construction or Stop, so repeated starts don't subscribe the
            // handlers twice.
            if (_disposed) {
                Initialize();
            }

            // Stored without the long-path prefix because StartsWithMonitoringPath strips it from
            // incoming paths before comparing.
            _monitoringPath = IO.RemoveLongPathPrefix(monitoringPath);
            _disposed = false;
        }

        private void Initialize() {
            _lastReadTimestamp = DateTime.Now.ToUnixTimestamp();
            _memCache = new MemoryCache(Guid.NewGuid().ToString());
            ResetWatcherChanges();

            _arbiter.FileCreate += FileCreated;
            _arbiter.FolderCreate += FolderCreated;
            _arbiter.FileClose += FileClosed;
            _arbiter.FileMove += FileMoved;
            _arbiter.FileDelete += FileDeleted;
            _arbiter.FolderDelete += FolderDeleted;
            _arbiter.FileRead += FileRead;
            _arbiter.FileWrite += FileWritten;
        }

        public void Stop() {
            _arbiter.FileCreate -= FileCreated;
            _arbiter.FolderCreate -= FolderCreated;
            _arbiter.FileClose -= FileClosed;
            _arbiter.FileMove -= FileMoved;
            _arbiter.FileDelete -= FileDeleted;
            _arbiter.FolderDelete -= FolderDeleted;
            _arbiter.FileRead -= FileRead;
            _arbiter.FileWrite -= FileWritten;
            // The cache is copied to a local and disposed on TaskRunner, while the field is
            // cleared at once so handlers see null and skip cache work.
            var cache = _memCache;
            if (cache != null) {
                TaskRunner.Run(cache.Dispose);
            }
            _memCache = null;
            _disposed = true;
        }

        private void ResetWatcherChanges() {
            // The old dictionary is cleared, then a new one holding a zero for every enum value
            // replaces it atomically, so readers never see a missing key.
            _watcherChangeCounts?.Clear();
            var changes = new ConcurrentDictionary<WatcherChangeTypes, ulong>();
            foreach (var changeType in EnumExtensions.GetValues<WatcherChangeTypes>()) {
                changes.GetOrAdd(changeType, 0);
            }

            Interlocked.Exchange(ref _watcherChangeCounts, changes);
        }

        private void FileCreated(object sender, FileCreateEventArgs e) {
            if (!StartsWithMonitoringPath(e.FileName)) return;
            FireFileSystemEvent(WatcherChangeTypes.Created, e.FileName);
        }

        private void FolderCreated(object sender, FolderCreateEventArgs e) {
            if (!StartsWithMonitoringPath(e.FileName)) return;
            FireFileSystemEvent(WatcherChangeTypes.Created, e.FileName);
        }

        private void FileClosed(object sender, FileCloseEventArgs e) {
            if (!StartsWithMonitoringPath(e.FileName)) return;

            // Only closes of handles opened with write, append or extended-attribute write access
            // count as a change.
            if (e.DesiredAccess.Contains(WinNtFileAccess.FILE_WRITE_DATA) ||
                e.DesiredAccess.Contains(WinNtFileAccess.FILE_APPEND_DATA) ||
                e.DesiredAccess.Contains(WinNtFileAccess.FILE_WRITE_EA)) {
                FireFileSystemEvent(WatcherChangeTypes.Changed, e.FileName);
            }

            // Closing a file ends its pending creation: the entry is removed and the creation
            // raised right away instead of on expiry; Remove reports
            // CacheEntryRemovedReason.Removed, which OnRemovedFromCache ignores, so it is not
            // raised twice.
            var cacheKey = GetCacheKey(WatcherChangeTypes.Created, e.FileName);

            var item = _memCache?.Get(cacheKey) as FileSystemChangeArgs;

            if (item == null) return;

            _memCache.Remove(cacheKey);

            if (FileSystemChanged != null) {
                TaskRunner.Run(FileSystemChanged.Invoke, this, item);
            }
        }

        private void FileMoved(object sender, FileMoveEventArgs e) {
            // don't care about move/renames outside watched directory
            if (!StartsWithMonitoringPath(e.DestinationName)) return;
            // Only renames inside one folder pass, compared case-insensitively; a move between
            // folders raises nothing.
            if (!ParentDirectoriesEqual(e.SourceName, e.DestinationName)) return;
            FireFileRenameEvent(e.SourceName, e.DestinationName);
        }

        private void FileDeleted(object sender, FileDeleteEventArgs e) {
            if (!StartsWithMonitoringPath(e.FileName)) return;
            FireFileSystemEvent(WatcherChangeTypes.Deleted, e.FileName);
        }

        private void FolderDeleted(object sender, FolderDeleteEventArgs e) {
            if (!StartsWithMonitoringPath(e.FolderName)) return;
            FireFileSystemEvent(WatcherChangeTypes.Deleted, e.FolderName);
        }

        private void FileRead(object sender, FileReadEventArgs e) {
            if (!StartsWithMonitoringPath(e.FileName)) return;
            _lastReadTimestamp = DateTime.Now.ToUnixTimestamp();
        }

        private void FileWritten(object sender, FileWriteEventArgs e) {
            // When an entry for a pending creation is found, it is re-added with a fresh
            // expiration, so continued writes keep deferring the creation event until they stop or
            // the file is closed.
            var cacheKey = GetCacheKey(WatcherChangeTypes.Created, e.FileName);

            var item = _memCache?.Get(cacheKey) as FileSystemEventArgs;

            if (item == null) return;

            _memCache.Remove(cacheKey);

            _cacheItemPolicy.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(_cacheExpirationMs);
            _memCache.AddOrGetExisting(cacheKey, item, _cacheItemPolicy);
        }

        private bool IsIgnoredPath(string filePath) {
            try {
                // TryRemove both tests and consumes, so one ignore entry covers a single change
                // event; a later change on the same path counts as normal.
                if (_ignoreFiles.TryRemove(filePath, out _)) {
                    return true;
                }

                return false;
            } catch (Exception) {
                return false;
            }
        }

        private bool StartsWithMonitoringPath(string filePath) {
            try {
                filePath = IO.RemoveLongPathPrefix(filePath);
                // Any failure, such as a null path or an unset _monitoringPath, counts as outside
                // the folder.
                return filePath.StartsWith(_monitoringPath);
            } catch (Exception) {
                return false;
            }
        }

        private bool ParentDirectoriesEqual(string sourcePath, string destinationPath) {
            try {
                sourcePath = IO.RemoveLongPathPrefix(sourcePath);
                destinationPath = IO.RemoveLongPathPrefix(destinationPath);
                return IO.GetDirectoryName(sourcePath)
                    .EqualsIgnoringCase(IO.GetDirectoryName(destinationPath));
            } catch (Exception) {
                return false;
            }
        }

        private void FireFileSystemEvent(WatcherChangeTypes type, string fileName) {
            try {
                // Paths go out with the long-path prefix, and so do the cache keys built from
                // them; the handler runs on TaskRunner so the arbiter's callback is not held up.
                var finalFilePath = IO.AddLongPathPrefix(fileName);
                TaskRunner.Run(FileSystemEventTriggered, this,
                    new FileSystemChangeArgs(type, finalFilePath));
            } catch (Exception) {
                // ignored
            }
        }

        private void FireFileRenameEvent(string originalFileName, string newFileName) {
            try {
                var finalFilePath = IO.AddLongPathPrefix(newFileName);
                var oldFilePath = IO.AddLongPathPrefix(originalFileName);
                TaskRunner.Run(FileSystemEventTriggered, this,
                    new FileSystemChangeArgs(WatcherChangeTypes.Renamed, finalFilePath, oldFilePath));
            } catch (Exception) {
                // ignored
            }
        }

        private void FileSystemEventTriggered(object s, FileSystemChangeArgs e) {
            // We don't need to check temporary (.locker/.sync) files as the active watcher should do that
            if (e.FullPath.IsSyncFile() || e.FullPath.IsTemporaryFile()) return;

            // Deleted on path P gives the key "<hash>-Deleted-P"; while that entry lives, repeats
            // of the same change on P are dropped without being counted.
            var cacheKey = GetCacheKey(e.ChangeType, e.FullPath);
            if (_memCache?.Get(cacheKey) != null) return;

            // Folder creations and every other change type are raised at once; file creations wait
            // for cache expiry or the file's close.
            if (e.ChangeType != WatcherChangeTypes.Created || IO.IsFolder(e.FullPath)) {
                FileSystemChanged?.Invoke(s, e);
            }

            try {
                // One Created and two Deleted give Created 1, Deleted 2 and All 3; failures here
                // are swallowed.
                _watcherChangeCounts[e.ChangeType]++;
                if (e.ChangeType != WatcherChangeTypes.All) _watcherChangeCounts[WatcherChangeTypes.All]++;
            } catch (Exception) {
                // ignored
            }

            // When the setting refuses, the change is counted but not cached, so a file creation
            // is never raised, the ignore list is not consulted and no batch follows from it.
            if (CanAddToMemCache != null && !CanAddToMemCache.Invoke()) return;

            // ignored move is when we move/add new files to watched folder
            var ignoredMove = IsIgnoredPath(e.FullPath);

            // regular add/delete file operation triggered otherwise
            if (!ignoredMove) {
                FileSystemExceptIgnoredChanged?.Invoke(s, e);
            }

            // Two ignored moves keep it true; one ordinary change after them makes it false until
            // the batch resets it.
            _cachedAllIgnoredFiles &= ignoredMove;

            // Caching the args suppresses duplicates for the expiration window and leads to
            // OnRemovedFromCache when the entry expires.
            _cacheItemPolicy.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(_cacheExpirationMs);
            _memCache?.AddOrGetExisting(cacheKey, e, _cacheItemPolicy);
        }

        private async void OnRemovedFromCache(CacheEntryRemovedArguments args) {
            // Only expiry counts; explicit removals from FileClosed and FileWritten end here.
            if (args.RemovedReason != CacheEntryRemovedReason.Expired) return;

            // Deferred file creations are raised here.
            if (args.CacheItem.Value is FileSystemChangeArgs item &&
                item.ChangeType == WatcherChangeTypes.Created && !IO.IsFolder(item.FullPath)) {
                FileSystemChanged?.Invoke(this, item);
            }

            // The batch fires only when this expiry empties the cache, after the expiration window
            // has passed with no new changes; a null cache gives null and also returns.
            if (_memCache?.GetCount() != 0) return;

            try {
                await _eventSemaphore.WaitAsync();
                // Returning inside try still releases the semaphore in finally.
                if (!FireEvent) return;

                // Skipped when every change since the last batch was an ignored move; each event
                // receives its own copy of the counts, so the reset below does not alter them.
                if (!_cachedAllIgnoredFiles) {
                    WatcherExceptIgnoredFilesEventFired?.Invoke(this, new WatcherEventArgs(new Dictionary<WatcherChangeTypes, ulong>(_watcherChangeCounts)));
                }

                WatcherEventFired?.Invoke(this, new WatcherEventArgs(new Dictionary<WatcherChangeTypes, ulong>(_watcherChangeCounts)));
                _lastFiredEventTimestamp = DateTime.Now;
                ResetWatcherChanges();
                _cachedAllIgnoredFiles = true;
            } finally {
                _eventSemaphore.Release();
            }
        }

        private void ValidatePath(string path) {
            if (string.IsNullOrEmpty(path)) {
                throw new ArgumentNullException(nameof(path), "Path supplied to FileSystemWatcher cannot be null or empty");
            }

            if (!IO.DirectoryExists(path)) {
                throw new ArgumentException($"Path {path} supplied to FileSystemWatcher doesn't exist");
            }
        }

        /// <summary>
        /// The instance hash code keeps the keys of different listeners apart.
        /// </summary>
        private string GetCacheKey(WatcherChangeTypes changeType, string fullPath) => $"{GetHashCode()}-{changeType}-{fullPath}";

        public void AddFileToIgnoreList(string path) {
            AddFilesToIgnoreList(new List<string> {path});
        }

        public void AddFilesToIgnoreList(IEnumerable<string> paths) {
            try {
                // Every path is stored with an unused false value; failures are swallowed.
                _ignoreFiles.AddRange(paths.Select(p => new KeyValuePair<string, bool>(p, false)));
            } catch {
                // ignored
            }
        }

        private void SetCustomCache() {
            string assemblyName = "System.Runtime.Caching, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";

            // Reflection sets the cache library's private static _tsPerBucket to 100 ms; GetType
            // throws if the type is not found, because throwOnError is true.
            Type cacheExpiresType = Type.GetType("System.Runtime.Caching.CacheExpires, " + assemblyName, true, true);
            FieldInfo fi = cacheExpiresType.GetField("_tsPerBucket", BindingFlags.Static | BindingFlags.NonPublic);
            try {
                fi.SetValue(null, TimeSpan.FromMilliseconds(100));
            } catch (FieldAccessException) {
                // .NET (not .NET Framework) keeps a static readonly field read-only once its type
                // is initialized: the caches then keep their own bucket interval.
            }
        }

        protected virtual void Dispose(bool disposing) {
            // Already stopped or never started: nothing to do.
            if (_disposed) return;
            if (disposing) {
                // Stop runs on TaskRunner, so unsubscribing may finish after Dispose returns.
                TaskRunner.Run(Stop);
            }

            _disposed = true;
        }

        public void Dispose() {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        ~LockerFolderUpdateListener() {
            // The finalizer path only marks the instance disposed; it does not unsubscribe.
            Dispose(false);
        }

        /// <summary>
        /// Calls to this method happen only in builds that define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private void OutputWatcherCounts() {
            var sb = new StringBuilder();
            sb.AppendLine($"({GetType().Name}/{GetHashCode()}//{_memCache?.GetType().Name}/{_memCache?.GetHashCode()}) Files change events:");
            try {
                foreach (var count in new Dictionary<WatcherChangeTypes, ulong>(_watcherChangeCounts)) {
                    sb.AppendLine($"{count.Key}: {count.Value}");
                }
            } catch {
            }
        }
    }
}
