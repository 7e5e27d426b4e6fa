using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;

namespace EvriLix.Shared.Utility.Handles;

/// <summary>
/// A file handle rented from a pool (IFileHandleRentPool); disposing the holder closes the handle
/// and hands the slot back.
/// </summary>
public abstract class RentedHandleHolder : IDisposable
{
    public abstract SafeHandle Handle { get; }

    public abstract void Dispose();
}

/// <summary>
/// Opens the handle of a path under the sync root by its file id when created, so the handle stays valid
/// if the item is renamed meanwhile; on dispose closes it and calls the pool's return action once.
/// </summary>
public sealed class RentedHandleHolderImpl : RentedHandleHolder
{
    private readonly ILogger<RentedHandleHolderImpl> _logger;
    private readonly Action<RentedHandleHolder> _disposeAction;
    private readonly string _path;
    private bool _disposed;

    public RentedHandleHolderImpl(IFileOperationWrapper fileOperationWrapper, ISyncRootPathProvider syncRootPathProvider,
        ILogger<RentedHandleHolderImpl> logger, Action<RentedHandleHolder> disposeAction, string path)
    {
        _logger = logger;
        _disposeAction = disposeAction;
        _path = path;
        Handle = syncRootPathProvider.OpenHandle(fileOperationWrapper.GetFileId(path));
    }

    public override SafeHandle Handle { get; }

    public override void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        try
        {
            Handle.Dispose();
        }
        finally
        {
            _logger.LogTrace("Returned the rented handle of {Path}", _path);
            _disposeAction(this);
        }
    }
}
