/*
 * Runs a local operation against an open file handle. It opens the file named by Input.FileId
 * relative to the sync root's drive handle, with the access the subclass picks, then passes that
 * handle to the subclass's handle-based StartImpl. Both handles are disposed once that call
 * completes or throws.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.SyncEngine.Core.Operations;

internal abstract class LocalOperation<TInput> : Operation<TInput> where TInput : LocalOperationInput
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ISyncRootPathProvider _rootPathProvider;

    protected LocalOperation(
        IFileOperationWrapper fileOperationWrapper,
        ISyncRootPathProvider rootPathProvider,
        ILogger logger) : base(logger)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _rootPathProvider = rootPathProvider;
    }

    protected abstract DesiredAccess DesiredAccess { get; }

    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        using var driveHandle = _rootPathProvider.GetSyncRootDriveHandle();

        using var handle = _fileOperationWrapper.OpenHandle(
            driveHandle,
            Input.FileId!.Value,
            DesiredAccess,
            FileShare.Read | FileShare.Write | FileShare.Delete,
            false);

        await StartImpl(handle, ct).ConfigureAwait(false);
    }

    protected abstract ValueTask StartImpl(SafeHandle handle, CancellationToken ct);
}
