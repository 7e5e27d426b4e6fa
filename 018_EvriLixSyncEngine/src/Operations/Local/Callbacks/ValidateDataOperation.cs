/*
 * Handles a validate-data callback, which asks whether a byte range of a file is valid. The
 * expected content hash comes from ralveria for the callback's identity, and its HashType picks
 * the hasher. The requested range is read through the callback in chunks and hashed, and the
 * verdict is sent back for the same offset and length. An exception becomes an error response
 * through RespondToCallback instead.
 */
using System;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using EvriLix.SyncEngine.Core.Operations;
using Microsoft.Extensions.Logging;

namespace EvriLix.SyncEngine.Operations.Local.Callbacks;

using EvriLix.Encryption;
using EvriLix.Shared.Contracts;

/// <summary>
/// Answers a validate-data callback by hashing the requested range and comparing it with the
/// content hash from ralveria.
/// </summary>
internal sealed class ValidateDataOperation : Operation<ValidateDataInput>
{
    /// <summary>
    /// This is 4 MiB, i.e. 4,194,304 bytes. It is the size of the reused read buffer and the most
    /// bytes fetched per RetrieveData call.
    /// </summary>
    private const int ChunkSize = 4 * 1024 * 1024;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly IPathHashConverter _pathHashConverter;

    public ValidateDataOperation(
        IRalveRiaJournalNodeOperations nodeOperations,
        IPathHashConverter pathHashConverter,
        ILogger<ValidateDataOperation> logger)
        : base(logger)
    {
        _nodeOperations = nodeOperations;
        _pathHashConverter = pathHashConverter;
    }

    /// <summary>
    /// Every path ends by sending a response to the callback. It is valid when ralveria has no
    /// hash, the comparison result otherwise, or an error response on exception.
    /// </summary>
    protected override async ValueTask StartImpl(System.Threading.CancellationToken ct)
    {
        var callback = Input.CallbackData;
        var identity = callback.Identity;
        _logger.LogDebug(
            "Validating `{Path}` (offset: {Offset}, length: {Length})",
            _pathHashConverter.GetHashedPath(callback.Path),
            callback.Parameters.RequiredFileOffset,
            callback.Parameters.RequiredLength);
        
        try
        {
            // Get expected hash from ralveria (source of truth)
            var contentHash = await _nodeOperations.GetContentHash(identity)
                .ConfigureAwait(false);

            if (contentHash == null)
            {
                // No hash available from ralveria - accept the file as-is
                _logger.LogDebug(
                    "No content hash available from ralveria, accepting validation for `{Path}`",
                    _pathHashConverter.GetHashedPath(callback.Path));
                RespondValid(callback);
                return;
            }

            // Compute hash of the actual file on disk
            var diskHash = RetrieveAndHash(callback, contentHash.HashType);
            // The comparison goes byte by byte and also requires equal lengths.
            var isValid = diskHash.SequenceEqual(contentHash.Value);

            if (isValid)
            {
                _logger.LogDebug(
                    "Validation succeeded for `{Path}`",
                    _pathHashConverter.GetHashedPath(callback.Path));
            }
            else
            {
                _logger.LogWarning(
                    "Validation FAILED for `{Path}` - disk hash does not match ralveria hash, " +
                    "NodeId={NodeId}",
                    _pathHashConverter.GetHashedPath(callback.Path),
                    callback.Identity.NodeId);
            }
            
            // The response repeats the requested offset and length, so the verdict, valid or not,
            // covers exactly the range that was asked about.
            CallbackResponder.RespondToValidateCallback(
                callback,
                callback.Parameters.RequiredFileOffset,
                callback.Parameters.RequiredLength,
                isValid);
        }
        catch (Exception e)
        {
            _logger.LogWarning(
                e,
                "Exception during validation of `{Path}`, rejecting, NodeId={NodeId}",
                _pathHashConverter.GetHashedPath(callback.Path),
                callback.Identity.NodeId);
            
            // Reject on exception
            CallbackResponder.RespondToCallback(callback, e);
        }
    }

    /// <summary>
    /// Approves the whole requested range without reading any of its data.
    /// </summary>
    private static void RespondValid(CallbackData<ValidateDataCallbackParameters> callback)
    {
        CallbackResponder.RespondToValidateCallback(
            callback,
            callback.Parameters.RequiredFileOffset,
            callback.Parameters.RequiredLength,
            true);
    }

    /// <summary>
    /// Hashes RequiredLength bytes starting at RequiredFileOffset of the callback data; RequiredFileOffset is
    /// added to the offsets.
    /// </summary>
    private static unsafe byte[] RetrieveAndHash(
        CallbackData<ValidateDataCallbackParameters> callback,
        HashType hashType)
    {
        // With a RequiredLength of 10 MiB, the offsets are 0, 4 MiB and 8 MiB, and the chunk
        // lengths are 4, 4 and 2 MiB. A length of 0 skips the loop and returns the hash of no
        // data.
        var totalLength = callback.Parameters.RequiredLength;
        using var hasher = ContentHasher.Create(hashType);
        var buffer = new byte[ChunkSize];

        for (long offset = 0; offset < totalLength; offset += ChunkSize)
        {
            // The cast cannot overflow because Math.Min caps the value at ChunkSize.
            var currentChunkLength = (int)Math.Min(totalLength - offset, ChunkSize);
            // The buffer is pinned only while RetrieveData writes into it through the pointer.
            fixed (byte* pBuffer = buffer)
            {
                var bytesRead = CallbackResponder.RetrieveData(
                    callback, pBuffer, callback.Parameters.RequiredFileOffset + offset, currentChunkLength);
                // Only bytesRead bytes are appended, so the hash covers exactly what the callback
                // returned for this chunk.
                hasher.AppendData(buffer, 0, bytesRead);
            }
        }

        // Returns the digest and resets the hasher, which the using declaration then disposes.
        return hasher.GetHashAndReset();
    }
}
