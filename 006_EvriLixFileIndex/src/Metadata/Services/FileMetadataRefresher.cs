/*
 * Refreshes metadata for index files in parallel and then announces the result. Each file gets its
 * own Task.Run, which reloads metadata from the file system and, when no thumbnail is set yet,
 * tries to set one as the icon. After every task finishes, it publishes FileIndexMetadataRefreshed
 * and hands the same files to the change broadcaster, marked as updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Index.Services;
using EvriLix.FileIndex.Metadata.Events;

namespace EvriLix.FileIndex.Metadata.Services
{
    public class FileMetadataRefresher : IFileMetadataRefresher
    {
        private readonly IMediator _mediator;
        private readonly IFileMetadataFetcher _fileMetadataFetcher;
        private readonly IFileIndexChangeBroadcaster _fileIndexChangeBroadcaster;

        public FileMetadataRefresher(IMediator mediator,
                                     IFileMetadataFetcher fileMetadataFetcher,
                                     IFileIndexChangeBroadcaster fileIndexChangeBroadcaster)
        {
            _mediator = mediator;
            _fileMetadataFetcher = fileMetadataFetcher;
            _fileIndexChangeBroadcaster = fileIndexChangeBroadcaster;
        }

        public async Task RefreshMetadata(IndexFile file, string mountPath, CancellationToken cancellationToken)
        {
            // The single-file overload wraps the file in a one-element array, so it publishes and
            // broadcasts exactly as a batch does.
            await RefreshMetadata(new[] { file }, mountPath, cancellationToken);
        }

        public async Task RefreshMetadata(IEnumerable<IndexFile> files, string mountPath, CancellationToken cancellationToken)
        {
            var filesToRefresh = files.ToArray();
            var refreshingProcesses = filesToRefresh.Select(file => Task.Run(async () =>
            {
                    // The check runs inside each task, so a task that was already queued when
                    // cancellation arrived stops before touching its file.
                    cancellationToken.ThrowIfCancellationRequested();
                    await RefreshSingleFile(file, mountPath);
            }, cancellationToken));

            try
            {
                await Task.WhenAll(refreshingProcesses);
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (TaskCanceledException)
            {
                // A cancelled refresh task makes WhenAll throw TaskCanceledException. Returning
                // here skips both the notification and the broadcast.
                return;
            }
            
            await _mediator.Publish(new FileIndexMetadataRefreshed(mountPath), cancellationToken);
            // The broadcaster only forwards these files if the mount path and filters match what
            // it currently observes.
            _fileIndexChangeBroadcaster.BroadcastIfObserved(new FileIndexChanges { MountPath = mountPath, UpdatedFiles = filesToRefresh });
        }

        private async Task RefreshSingleFile(IndexFile file, string mountPath)
        {
            _fileMetadataFetcher.RefreshMetadataFromFileSystem(file, mountPath);
            if (!file.IsThumbnailSet)
            {
                await _fileMetadataFetcher.TrySettingThumbnailAsIcon(file, mountPath);
            }
        }
    }
}
