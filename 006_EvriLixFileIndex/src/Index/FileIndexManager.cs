/*
 * Keeps the in-memory index of one mounted locker, keyed by each file's relative path. CreateIndex
 * must run first: it initializes the persisted index data, replaces the dictionary, broadcasts all
 * files as added and publishes FileIndexCreated. The add, update and remove calls then change
 * single entries, but only when their mount path matches the indexed one. Each broadcasts its
 * change, and add and update also publish a mediator event. ClearIndex resets the mount path and
 * cancels the token those publications carry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Index.Events;
using EvriLix.FileIndex.Index.Services;
using EvriLix.FileIndex.Metadata.Services;

namespace EvriLix.FileIndex.Index
{
    public class FileIndexManager : IFileIndexManager
    {
        private readonly IMediator _mediator;
        private readonly IIndexDataService _indexDataService;
        private readonly IFileIndexChangeBroadcaster _fileIndexChangeBroadcaster;

        /// <summary>
        /// Set by CreateIndex and reset to null by ClearIndex. Every single-file change compares
        /// against it, so events for another locker, or for an unmounted one, are ignored.
        /// </summary>
        private string _mountPath;

        /// <summary>
        /// Normalized relative path to decrypted file as a key, index file as a value
        /// </summary>
        private ConcurrentDictionary<string, IndexFile> _files = new ConcurrentDictionary<string, IndexFile>();

        /// <summary>
        /// Created anew by each CreateIndex and cancelled by ClearIndex. Its token goes with every
        /// publication, so handlers that check it, such as the metadata merge, stop once the index
        /// is cleared.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public FileIndexManager(
            IMediator mediator,
            IIndexDataService indexDataService,
            IFileIndexChangeBroadcaster fileIndexChangeBroadcaster)
        {
            _mediator = mediator;
            _indexDataService = indexDataService;
            _fileIndexChangeBroadcaster = fileIndexChangeBroadcaster;
        }

        /// <summary>
        /// Use without await to return immediately, otherwise it will await the underlying file indexing operation
        /// </summary>
        public async Task CreateIndex(IEnumerable<IndexFile> files, string mountPath, string lockerPath)
        {
            // Runs first so the data service has the locker path and key pair before the
            // FileIndexCreated handlers load the stored index.
            await _indexDataService.Initialize(lockerPath);
            _mountPath = mountPath;
            // ToDictionary throws if two files share a RelativePath.
            _files = new ConcurrentDictionary<string, IndexFile>(files.ToDictionary(x => x.RelativePath));
            _cancellationTokenSource = new CancellationTokenSource();

            var fileIndexChanges = new FileIndexChanges
            {
                MountPath = mountPath,
                AddedFiles = files.ToArray(),
            };
            _fileIndexChangeBroadcaster.BroadcastIfObserved(fileIndexChanges);

            // With MediatR's default publisher this await lasts until the handlers finish, so
            // awaiting CreateIndex also waits for them.
            await _mediator.Publish(new FileIndexCreated(mountPath), _cancellationTokenSource.Token);
        }

        public IEnumerable<IndexFile> ObserveLockerFiles(string mountPath, string pathFilter, string fileNameFilter)
        {
            _fileIndexChangeBroadcaster.SetupFilters(mountPath, pathFilter, fileNameFilter);

            if (mountPath != _mountPath)
            {
                return Array.Empty<IndexFile>();
            }

            return _files.Values;
        }

        public async Task AddLocalFile(string mountPath, IndexFile addedFile)
        {
            if (mountPath != _mountPath)
            {
                return;
            }

            // TryAdd returns false for a path that is already indexed; in that case nothing is
            // broadcast or published.
            if (_files.TryAdd(addedFile.RelativePath, addedFile))
            {
                var fileIndexChanges = new FileIndexChanges
                {
                    MountPath = mountPath,
                    AddedFiles = new[] { addedFile },
                };
                _fileIndexChangeBroadcaster.BroadcastIfObserved(fileIndexChanges);

                await _mediator.Publish(new FileAddedToFileIndex(mountPath, addedFile), _cancellationTokenSource.Token);
            }
        }

        public async Task UpdateLocalFile(string mountPath, IndexFile updatedFile)
        {
            if (mountPath != _mountPath)
            {
                return;
            }

            // The indexer inserts or overwrites, so an update for a path not yet indexed adds it,
            // while still being broadcast as an update.
            _files[updatedFile.RelativePath] = updatedFile;

            var fileIndexChanges = new FileIndexChanges
            {
                MountPath = mountPath,
                UpdatedFiles = new[] { updatedFile },
            };
            _fileIndexChangeBroadcaster.BroadcastIfObserved(fileIndexChanges);

            await _mediator.Publish(new FileUpdatedInFileIndex(mountPath, updatedFile), _cancellationTokenSource.Token);
        }

        public Task RemoveLocalFile(string mountPath, string pathWithinLocker)
        {
            if (mountPath != _mountPath)
            {
                return Task.CompletedTask;
            }

            // Unlike add and update, removal publishes no mediator event and finishes
            // synchronously.
            if (_files.TryRemove(pathWithinLocker, out var removedFile))
            {
                var fileIndexChanges = new FileIndexChanges
                {
                    MountPath = mountPath,
                    RemovedFiles = new[] { removedFile },
                };
                _fileIndexChangeBroadcaster.BroadcastIfObserved(fileIndexChanges);
            }

            return Task.CompletedTask;
        }

        public Dictionary<string, IndexFile> GetCurrentIndex()
        {
            return new Dictionary<string, IndexFile>(_files);
        }

        /// <summary>
        /// Must follow CreateIndex, because before that _cancellationTokenSource is null.
        /// </summary>
        public void ClearIndex()
        {
            _mountPath = null;
            _files.Clear();
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }
    }
}
