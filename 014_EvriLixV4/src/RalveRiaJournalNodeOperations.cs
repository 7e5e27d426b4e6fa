/*
 * Adapts the ralveria journal engine's node calls to the EvriLix node contracts. Each method
 * converts its arguments with Mapping, calls ralveria.Journal inside WithTokenRefresh from the
 * RalveRiaWrapper base, calls EnsureSuccess on the result, and maps engine nodes back to Node
 * using the injected journalInfo. Longer calls return a RalveRiaOperation: its Progress comes from
 * a RalveRiaProgressWrapper attached to the engine transaction, and its Operation delegate does
 * nothing until invoked. Caller cancellation reaches the engine by registering the transaction's
 * Cancel on the token. Add, update and force-refresh run sync barrier checks at named points, and
 * local-mark methods validate the optional local name before reaching the engine.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.Shared.Core;

namespace EvriLix.V4;

/// <summary>
/// The primary-constructor parameters are captured for the lifetime of the instance. journalInfo is
/// passed to every Mapping.ToNode call, and syncBarrier is consulted only by AddNode, UpdateNode
/// and ForceRefreshLocalState. The class serves both the shared contract interface and the V4 one.
/// </summary>
internal class RalveRiaJournalNodeOperations(
    ITokenRenewService tokenRenewService,
    IRalveRiaJournalInfo journalInfo,
    ISyncBarrier syncBarrier) : RalveRiaWrapper(tokenRenewService), IRalveRiaJournalNodeOperations, EvriLix.Shared.Contracts.V4.IRalveRiaJournalNodeOperations
{
    /// <summary>
    /// The progress listener is created once per returned operation, so every invocation of
    /// Operation reports through the same Progress.
    /// </summary>
    public RalveRiaOperation<Node> AddNode(NodeDestination nodeDestination, FileContent? fileContent, CancellationToken cancellationToken = default)
    {
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation<Node>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                // This barrier check runs before the content stream is touched; if it throws, no
                // reader exists and the finally block has nothing to dispose.
                await syncBarrier.CheckAsync(SyncBarrierPoint.BeforeRalveRiaAddNode, cancellationToken).ConfigureAwait(false);

                // The reader is declared outside the try so the finally block can dispose it, and
                // it stays null when no content is supplied.
                RalveRiaDataReader? contentReader = null;
                try
                {
                    // Rewinds the caller's stream so the engine reads the content from its start,
                    // whatever position the stream was left at.
                    fileContent?.Content.Seek(0, SeekOrigin.Begin);
                    // The ??= stores the new reader in contentReader as it is built, which lets
                    // the finally block find and dispose it.
                    var nlFileContent = fileContent is null
                        ? null
                        : new ralveria.FileContent(contentReader ??= new RalveRiaDataReader(fileContent.Content), fileContent.Thumbnail, null);

                    // The ! tells the compiler to treat the mapped destination as non-null at this
                    // call.
                    var nlTransaction = ralveria.Journal.AddNode(
                        Mapping.ToNlNodeDestination(nodeDestination)!,
                        nlFileContent);

                    nlTransaction.AttachProgressListener(progressListener);

                    // The registration lasts until the try block ends, so a cancel request during
                    // that span calls Cancel on the engine transaction.
                    using var registration = cancellationToken.Register(nlTransaction.Cancel);
                    var addedNode = await nlTransaction.Result().ConfigureAwait(false);
                    // EnsureSuccess runs before GetValue, so a failed add surfaces as an exception
                    // rather than as a value.
                    addedNode.EnsureSuccess();

                    var node = Mapping.ToNode(addedNode.GetValue(), journalInfo);

                    // The after-barrier is reached only once the engine result succeeded and was
                    // mapped, so a failed add skips it.
                    await syncBarrier.CheckAsync(SyncBarrierPoint.AfterRalveRiaAddNode, cancellationToken).ConfigureAwait(false);

                    return node;
                }
                finally
                {
                    // Disposes the reader wrapper whether the add succeeds, fails, is cancelled or
                    // the after-barrier throws.
                    contentReader?.Dispose();
                }
            }).ConfigureAwait(false)
        };
    }

    /// <summary>
    /// Follows the same steps as AddNode, using its own barrier points, and identifies the target
    /// by reference.
    /// </summary>
    public RalveRiaOperation<Node> UpdateNode(NodeReference nodeReference, NodeDestination? nodeDestination, FileContent? fileContent, CancellationToken cancellationToken = default)
    {
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation<Node>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                await syncBarrier.CheckAsync(SyncBarrierPoint.BeforeRalveRiaUpdateNode, cancellationToken).ConfigureAwait(false);

                RalveRiaDataReader? contentReader = null;
                try
                {
                    fileContent?.Content.Seek(0, SeekOrigin.Begin);
                    var nlFileContent = fileContent is null
                        ? null
                        : new ralveria.FileContent(contentReader ??= new RalveRiaDataReader(fileContent.Content), fileContent.Thumbnail, null);

                    // Either part can be left out: a null destination is passed as null instead of
                    // being mapped, and null file content likewise yields null engine content.
                    var nlTransaction = ralveria.Journal.UpdateNode(
                        Mapping.ToNlNodeReference(nodeReference),
                        nodeDestination == null ? null : Mapping.ToNlNodeDestination(nodeDestination),
                        nlFileContent);

                    nlTransaction.AttachProgressListener(progressListener);

                    using var registration = cancellationToken.Register(nlTransaction.Cancel);
                    var updatedNode = await nlTransaction.Result().ConfigureAwait(false);
                    updatedNode.EnsureSuccess();

                    var node = Mapping.ToNode(updatedNode.GetValue(), journalInfo);

                    await syncBarrier.CheckAsync(SyncBarrierPoint.AfterRalveRiaUpdateNode, cancellationToken).ConfigureAwait(false);

                    return node;
                }
                finally
                {
                    contentReader?.Dispose();
                }
            }).ConfigureAwait(false)
        };
    }

    /// <summary>
    /// Content is written directly into the caller's stream; when the stream is seekable, a retried
    /// attempt rewinds and truncates it to where the first attempt started writing.
    /// </summary>
    public RalveRiaOperation DownloadContent(NodeReference nodeReference, Stream stream, CancellationToken cancellationToken = default)
    {
        var progressListener = new RalveRiaProgressWrapper();
        // startPosition is captured by the Operation closure and shared by every invocation of it.
        // The first invocation records the position, and later ones restore it. Example: the
        // stream is at 100 and a first attempt writes 40 bytes before failing; the next invocation
        // seeks to 100 and sets the length to 100, discarding those 40 bytes.
        long? startPosition = null;
        return new RalveRiaOperation
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                // A non-seekable stream is neither rewound nor truncated, so bytes written by an
                // earlier attempt stay in it.
                if (stream.CanSeek)
                {
                    if (startPosition is { } start)
                    {
                        stream.Seek(start, SeekOrigin.Begin);
                        stream.SetLength(start);
                    }
                    else
                    {
                        startPosition = stream.Position;
                    }
                }
                // The engine writes the content through a data writer over the caller's stream;
                // this method buffers nothing itself.
                var nlTransaction = ralveria.Journal.DownloadContent(Mapping.ToNlNodeReference(nodeReference), Mapping.ToDataWriter(stream));
                nlTransaction.AttachProgressListener(progressListener);
                using var registration = cancellationToken.Register(nlTransaction.Cancel);
                var downloadResult = await nlTransaction.Result().ConfigureAwait(false);
                downloadResult.EnsureSuccess();
            }).ConfigureAwait(false)
        };
    }

    /// <summary>
    /// The operation completes once the batch transaction succeeds and yields a lazy sequence of
    /// per-thumbnail tasks. A failure for one thumbnail is thrown only from its own task.
    /// </summary>
    public RalveRiaOperation<IEnumerable<Task<RalveRiaThumbnail>>> DownloadThumbnails(List<NodeReference> references, CancellationToken cancellationToken = default)
    {
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation<IEnumerable<Task<RalveRiaThumbnail>>>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                // References are mapped in order into a new list, and an empty list is passed to
                // the engine unchanged.
                var nlTransaction = ralveria.Journal.DownloadThumbnails(references.Select(Mapping.ToNlNodeReference).ToList());
                nlTransaction.AttachProgressListener(progressListener);

                using var registration = cancellationToken.Register(nlTransaction.Cancel);
                var downloadResult = await nlTransaction.Result().ConfigureAwait(false);
                downloadResult.EnsureSuccess();

                var thumbnailList = downloadResult.GetValue();

                // make sure they complete before GC cleans up
                async Task<RalveRiaThumbnail> DownloadThumbnailTask(Task<ralveria.Result<ralveria.Thumbnail>> task)
                {
                    var result = await task.ConfigureAwait(false);
                    // A failed thumbnail result throws here, so the wrapping task faults for that
                    // thumbnail alone.
                    result.EnsureSuccess();
                    var ralveRiaThumbnail = Mapping.ToRalveRiaThumbnail(result.GetValue());
                    // Referencing nlTransaction after the await keeps it reachable until each
                    // thumbnail task has finished.
                    GC.KeepAlive(nlTransaction);
                    return ralveRiaThumbnail;
                }

                // Select is lazy, so DownloadThumbnailTask runs only when the sequence is
                // enumerated. Enumerating it twice creates a second set of wrapper tasks over the
                // same engine tasks.
                return thumbnailList.Select(DownloadThumbnailTask);
            }).ConfigureAwait(false)
        };
    }

    /// <summary>
    /// Returns a plain Task with no progress or cancellation, and maps every engine node with
    /// journalInfo.
    /// </summary>
    public Task<Node[]> ListNodesRaw(Guid journalId, Guid parentId)
    {
        return WithTokenRefresh(async () =>
        {
            var result = await ralveria.Journal.ListNodes(
                Mapping.ToUuid(journalId),
                Mapping.ToUuid(parentId)).ConfigureAwait(false);
            result.EnsureSuccess();
            var nodes = result.GetValue();
            return nodes.SelectToArray(nlNode => Mapping.ToNode(nlNode, journalInfo));
        });
    }

    public Task<Node?> FindNodeRaw(Guid journalId, Guid nodeId)
    {
        return WithTokenRefresh(async () =>
        {
            var result = await ralveria.Journal.FindNode(Mapping.ToUuid(journalId),
                Mapping.ToUuid(nodeId)).ConfigureAwait(false);
            result.EnsureSuccess();
            var node = result.GetValue();
            // A null engine value yields null rather than an exception, provided EnsureSuccess
            // passed.
            return node is not null
                ? Mapping.ToNode(node, journalInfo)
                : null;
        });
    }

    public Task<Node[]> FindNodesByNameRaw(Guid journalId, string nodeName, Guid parentId)
    {
        return WithTokenRefresh(async () =>
        {
            var result = await ralveria.Journal.FindNodesByName(Mapping.ToUuid(journalId), nodeName,
                Mapping.ToUuid(parentId)).ConfigureAwait(false);
            result.EnsureSuccess();
            var nodeResult = result.GetValue();
            return nodeResult.SelectToArray(nlNode => Mapping.ToNode(nlNode, journalInfo));
        });
    }

    public RalveRiaOperation<TracedNode> TraceNodeRaw(Guid journalId, Guid nodeId, CancellationToken cancellationToken)
    {
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation<TracedNode>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                var transaction = ralveria.Journal.TraceNode(
                    Mapping.ToUuid(journalId),
                    Mapping.ToUuid(nodeId));

                transaction.AttachProgressListener(progressListener);

                using var registration = cancellationToken.Register(transaction.Cancel);

                var tracedResult = await transaction.Result().ConfigureAwait(false);
                tracedResult.EnsureSuccess();
                var traced = tracedResult.GetValue();
                // ConnectivityRequired is raised as an exception instead of being returned in a
                // TracedNode, and the message carries both ids.
                if (traced?.Resolution is ralveria.TraceResolution.ConnectivityRequired)
                {
                    throw new ConnectivityRequiredException(
                        $"TraceNode requires network connectivity (journal={journalId}, node={nodeId})");
                }

                // When the engine returns no trace, the null resolution falls through to the
                // default arm and is reported as InPlace.
                var resolution = MapTraceResolution(traced?.Resolution);
                // The node is null when the trace or its node is null. A null trace therefore
                // produces a TracedNode of null with InPlace.
                var node = traced?.Node is { } nlNode ? Mapping.ToNode(nlNode, journalInfo) : null;

                return new TracedNode(node, resolution);
            }).ConfigureAwait(false)
        };
    }

    /// <summary>
    /// Unknown or null engine values map to InPlace.
    /// </summary>
    static TraceResolution MapTraceResolution(ralveria.TraceResolution? resolution) => resolution switch
    {
        ralveria.TraceResolution.InPlace => TraceResolution.InPlace,
        ralveria.TraceResolution.SoftDeleted => TraceResolution.SoftDeleted,
        ralveria.TraceResolution.HardDeleted => TraceResolution.HardDeleted,
        ralveria.TraceResolution.Moved => TraceResolution.Moved,
        ralveria.TraceResolution.Mounted => TraceResolution.Mounted,
        ralveria.TraceResolution.Restored => TraceResolution.Restored,
        ralveria.TraceResolution.LostAccess => TraceResolution.LostAccess,
        ralveria.TraceResolution.NotFound => TraceResolution.NotFound,
        ralveria.TraceResolution.ConnectivityRequired => TraceResolution.ConnectivityRequired,
        _ => TraceResolution.InPlace,
    };

    /// <summary>
    /// The call has no cancellation token or progress, and it maps each ancestor through
    /// journalInfo.
    /// </summary>
    public Task<Node[]> GetNodeAncestorsRaw(Guid journalId, Guid nodeId)
    {
        return WithTokenRefresh(async () =>
        {
            var ancestorsResult = await ralveria.Journal.GetNodeAncestors(Mapping.ToUuid(journalId),
                Mapping.ToUuid(nodeId)).ConfigureAwait(false);
            ancestorsResult.EnsureSuccess();
            var ancestors = ancestorsResult.GetValue();
            // The null-conditional passes a null engine list through as null instead of mapping
            // it.
            return ancestors?.SelectToArray(node => Mapping.ToNode(node, journalInfo));
        });
    }

    public Task ForceRefreshLocalState(CancellationToken cancellationToken = default)
    {
        return WithTokenRefresh(async () =>
        {
            // Only the before-barrier applies here, and the transaction gets no progress listener.
            await syncBarrier.CheckAsync(SyncBarrierPoint.BeforeRalveRiaForceRefresh, cancellationToken).ConfigureAwait(false);

            var nlTransaction = ralveria.Journal.ForceRefreshLocalState();

            using var registration = cancellationToken.Register(nlTransaction.Cancel);
            try
            {
                var result = await nlTransaction.Result().ConfigureAwait(false);
                result.EnsureSuccess();
            }
            catch (RalveRiaOperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(cancellationToken);
            }
        });
    }

    // MARK: - Local marks

    public Task MarkNode(NodeReference nodeReference, LocalNodeInfo localNodeInfo, string? localName = null)
    {
        // Validation runs synchronously before WithTokenRefresh, so an invalid name throws from
        // this call itself rather than from the returned task.
        ValidateLocalName(localName);
        return WithTokenRefresh(async () =>
        {
            // The local info is serialized into a buffer inside the delegate, so the buffer is
            // rebuilt each time the delegate runs.
            var buffer = LocalNodeInfo.ToBuffer(localNodeInfo);
            (await ralveria.Journal.MarkNode(Mapping.ToNlNodeReference(nodeReference), buffer, localName)
                .ConfigureAwait(false)).EnsureSuccess();
        });
    }

    public Task MarkMountedNode(NodeReference mountReference, NodeReference mountedRootReference, LocalNodeInfo localNodeInfo, string? localName = null)
    {
        // Uses the same name rules as MarkNode, and passes both the mount reference and the
        // mounted root reference to the engine.
        ValidateLocalName(localName);
        return WithTokenRefresh(async () =>
        {
            var buffer = LocalNodeInfo.ToBuffer(localNodeInfo);
            (await ralveria.Journal.MarkMountedNode(
                    Mapping.ToNlNodeReference(mountReference),
                    Mapping.ToNlNodeReference(mountedRootReference),
                    buffer,
                    localName)
                .ConfigureAwait(false)).EnsureSuccess();
        });
    }

    /// <summary>
    /// A null name is allowed and skips every check. The checks run in order: empty, too long per
    /// NameTooLongException.Exceeds, a dot name, then separator characters. Example: "a/b" fails
    /// the last check, and "." fails the third.
    /// </summary>
    static void ValidateLocalName(string? localName)
    {
        if (localName is null) return;
        if (localName.Length == 0)
        {
            throw new ArgumentException("MarkNode localName must not be empty.", nameof(localName));
        }
        if (NameTooLongException.Exceeds(localName))
        {
            // The message reports the name's size as its UTF-8 byte count, not its character
            // count.
            throw new NameTooLongException($"The name of the destination exceeds maximum supported size: given: '{System.Text.Encoding.UTF8.GetByteCount(localName)}', max: '256'");
        }
        if (localName is "." or "..")
        {
            throw new ArgumentException("MarkNode localName cannot be `.` or `..`.", nameof(localName));
        }
        // Rejecting both slash kinds, the colon and NUL keeps the name to one path component.
        if (localName.IndexOfAny(new[] { '\\', '/', ':', '\0' }) >= 0)
        {
            throw new ArgumentException($"MarkNode localName must be a single path component (got `{localName}`).", nameof(localName));
        }
    }

    /// <summary>
    /// Any engine failure in removing the mark surfaces through EnsureSuccess.
    /// </summary>
    public Task UnmarkNode(NodeReference nodeReference)
    {
        return WithTokenRefresh(async () =>
        {
            (await ralveria.Journal.UnmarkNode(Mapping.ToNlNodeReference(nodeReference)).ConfigureAwait(false))
                .EnsureSuccess();
        });
    }

    /// <summary>
    /// Mirrors FindNodeRaw but queries marked nodes, and returns null when the engine yields no
    /// node.
    /// </summary>
    public Task<Node?> FindMarkedNodeRaw(Guid journalId, Guid nodeId)
    {
        return WithTokenRefresh(async () =>
        {
            var result = await ralveria.Journal.FindMarkedNode(
                Mapping.ToUuid(journalId),
                Mapping.ToUuid(nodeId)).ConfigureAwait(false);
            result.EnsureSuccess();
            var node = result.GetValue();
            return node is not null ? Mapping.ToNode(node, journalInfo) : null;
        });
    }

    /// <summary>
    /// The marked-ancestor form of GetNodeAncestorsRaw, with the same passing through of a null
    /// list.
    /// </summary>
    public Task<Node[]> GetNodeMarkedAncestorsRaw(Guid journalId, Guid nodeId)
    {
        return WithTokenRefresh(async () =>
        {
            var ancestorsResult = await ralveria.Journal.GetNodeMarkedAncestors(
                    Mapping.ToUuid(journalId),
                    Mapping.ToUuid(nodeId))
                .ConfigureAwait(false);
            ancestorsResult.EnsureSuccess();
            var ancestors = ancestorsResult.GetValue();
            return ancestors?.SelectToArray(node => Mapping.ToNode(node, journalInfo));
        });
    }

    public Task<ContentHash?> GetContentHash(NodeReference nodeReference)
    {
        return WithTokenRefresh(async () =>
        {
            var result = await ralveria.Journal.GetContentHash(
                Mapping.ToNlNodeReference(nodeReference)).ConfigureAwait(false);
            result.EnsureSuccess();
            var hash = result.GetValue();
            // A null engine hash yields null, and only a non-null hash is converted with Mapping.
            return hash is not null ? Mapping.ToContentHash(hash) : null;
        });
    }

    /// <summary>
    /// Takes no arguments and returns only success or failure through EnsureSuccess.
    /// </summary>
    public Task ResetLocalMarks()
    {
        return WithTokenRefresh(async () =>
        {
            (await ralveria.Journal.ResetLocalMarks().ConfigureAwait(false)).EnsureSuccess();
        });
    }

    #region Node Recovery

    /// <summary>
    /// One transaction yields a single Node mapped through journalInfo, with progress and
    /// cancellation wired as in the other operations.
    /// </summary>
    public RalveRiaOperation<Node> RecoverHardDeletedNodes(CancellationToken cancellationToken = default)
    {
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation<Node>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                var nlTransaction = ralveria.Journal.RecoverHardDeletedNodes();
                nlTransaction.AttachProgressListener(progressListener);

                using var registration = cancellationToken.Register(nlTransaction.Cancel);
                var result = await nlTransaction.Result().ConfigureAwait(false);
                result.EnsureSuccess();
                return Mapping.ToNode(result.GetValue(), journalInfo);
            }).ConfigureAwait(false)
        };
    }

    /// <summary>
    /// The given reference is mapped to the engine form, and the single result goes through
    /// Mapping.ToNode after EnsureSuccess.
    /// </summary>
    public RalveRiaOperation<Node?> RecoverPreviousVersions(NodeReference node, CancellationToken cancellationToken = default)
    {
        var progressListener = new RalveRiaProgressWrapper();
        return new RalveRiaOperation<Node?>
        {
            Progress = progressListener.Progress,
            Operation = async () => await WithTokenRefresh(async () =>
            {
                var nlTransaction = ralveria.Journal.RecoverPreviousVersions(Mapping.ToNlNodeReference(node));
                nlTransaction.AttachProgressListener(progressListener);

                using var registration = cancellationToken.Register(nlTransaction.Cancel);
                var result = await nlTransaction.Result().ConfigureAwait(false);
                result.EnsureSuccess();
                return Mapping.ToNode(result.GetValue(), journalInfo);
            }).ConfigureAwait(false)
        };
    }

    #endregion
}
