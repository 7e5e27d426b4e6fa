/*
 * Caps open rented file handles at MAX_SIZE with a semaphore. Rent waits for a slot, creates a
 * holder that calls Return when it is given back, and tracks it. Return frees the slot only for a
 * tracked holder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Utility.Handles;
using OneOf.Types;

namespace EvriLix.JobsModule.Services.V4;

internal class FileHandleRentPool(IHandleHolderFactory handleHolderFactory) : IFileHandleRentPool
{
    private const int MAX_SIZE = 50;
    private readonly IHandleHolderFactory _handleHolderFactory = handleHolderFactory;
    private readonly ConcurrentDictionary<RentedHandleHolder, None> _rentedFileHandles = new();
    private readonly SemaphoreSlim _limiter = new SemaphoreSlim(MAX_SIZE, MAX_SIZE);

    public async Task<RentedHandleHolder> Rent(string path)
    {
        // No cancellation token is passed, so with all slots rented this waits until a holder is
        // returned.
        await _limiter.WaitAsync();
        try
        {
            var handleHolder = _handleHolderFactory.CreateHandleHolder(path, Return);
            _rentedFileHandles.TryAdd(handleHolder, new None());
            
            return handleHolder;
        }
        catch (Exception)
        {
            // When creating the holder fails, the slot is given back before rethrowing, so it is
            // not lost.
            _limiter.Release();
            throw;
        }
    }
    
    private void Return(RentedHandleHolder handleHolder)
    {
        // Removal guards the release, so returning the same holder twice frees only one slot.
        if (_rentedFileHandles.Remove(handleHolder, out _))
        {
            _limiter.Release();
        }
    }
}
