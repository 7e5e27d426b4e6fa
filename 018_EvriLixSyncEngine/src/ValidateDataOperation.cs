/*
 * Answers a cloud filter validate-data callback. It reads the file's content back through the
 * filter and compares its hash with the content hash stored for the node. RunCallback accepts the
 * range when no hash is stored or when the file cannot be read back in full. It reports an error
 * only when both hashes exist and differ. SendResponse echoes the requested offset and length and
 * marks the range valid exactly when no failure is passed in.
 */
using System.Runtime.InteropServices;
using System.Text;
using EvriLix.Encryption;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal sealed class ValidateDataOperation : AckCallbackOperation<ValidateDataInput>
{
    /// <summary>
    /// Read-back chunk size of 4 MiB; a 10 MiB file is read as chunks of 4, 4 and 2 MiB.
    /// </summary>
    private const int ChunkSize = 4 * 1024 * 1024;

    /// <summary>
    /// HRESULTs matched in RetrieveAndHash. Either one ends the read-back early, and the requested
    /// range is then accepted rather than failed.
    /// </summary>
    private const int RequestAbortedHResult = unchecked((int)0x8007018E);
    private const int FileUnavailableHResult = unchecked((int)0x8007017C);

    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly IPathHashConverter _pathHashConverter;

    public ValidateDataOperation(IRalveRiaJournalNodeOperations nodeOperations, IPathHashConverter pathHashConverter, ILogger<ValidateDataOperation> logger)
        : base(logger)
    {
        _nodeOperations = nodeOperations;
        _pathHashConverter = pathHashConverter;
    }

    protected override CallbackData CallbackToAnswer => Input.CallbackData;
    protected override string CallbackName => "validation";

    protected override void SendResponse(Exception? failure, SyncStatus? syncStatus)
    {
        CallbackResponder.RespondToValidateCallback(Input.CallbackData, Input.CallbackData.Parameters.RequiredFileOffset,
            Input.CallbackData.Parameters.RequiredLength, failure == null);
    }

    protected override async ValueTask RunCallback(CancellationToken ct)
    {
        CallbackData<ValidateDataCallbackParameters> callback = Input.CallbackData;
        FileIdentityV4 identity = callback.Identity;

        _logger.LogDebug("Validating `{Path}` (offset: {Offset}, length: {Length}, size: {Size})",
            _pathHashConverter.GetHashedPath(callback.Path), callback.Parameters.RequiredFileOffset, callback.Parameters.RequiredLength, callback.FileSize);

        // The lookup uses the callback's file identity. A null result leaves nothing to compare
        // against, so validation passes.
        ContentHash? contentHash = await _nodeOperations.GetContentHash(identity).ConfigureAwait(false);
        if (contentHash == null)
        {
            _logger.LogDebug("No content hash available from ralveria, accepting validation for `{Path}`",
                _pathHashConverter.GetHashedPath(callback.Path));

            RespondOk("no content hash available");
            return;
        }

        // The whole file is hashed, not just the requested range. A null result means the
        // read-back stopped early, and the range is accepted.
        byte[]? diskHash = RetrieveAndHash(callback, contentHash.HashType);
        if (diskHash == null)
        {
            RespondOk("file could not be read back in full");
            return;
        }

        // The comparison covers the full digest byte by byte. Only a mismatch reports an error,
        // which is sent with an InvalidDataException.
        if (diskHash.AsSpan().SequenceEqual(contentHash.Value))
        {
            _logger.LogDebug("Validation succeeded for `{Path}`", _pathHashConverter.GetHashedPath(callback.Path));
            RespondOk("hash matches");
            return;
        }

        _logger.LogWarning("Validation FAILED for `{Path}` - disk hash does not match ralveria hash, NodeId={NodeId}",
            _pathHashConverter.GetHashedPath(callback.Path), callback.Identity.NodeId);

        RespondError("hash mismatch", new InvalidDataException("Disk content does not match the remote content hash"));
    }

    // Reads the whole file back through the cloud filter in chunks and hashes it.
    private unsafe byte[]? RetrieveAndHash(CallbackData<ValidateDataCallbackParameters> callback, HashType hashType)
    {
        // A zero size skips the loop entirely, and the method returns the hasher's result with no
        // data appended.
        long size = callback.FileSize;

        using ContentHasher hasher = ContentHasher.Create(hashType);
        byte[] buffer = new byte[ChunkSize];

        for (long relativeOffset = 0; relativeOffset < size; relativeOffset += ChunkSize)
        {
            // The last chunk is trimmed to the remaining bytes; the value is at most ChunkSize, so
            // it fits in an int.
            int length = (int)Math.Min(size - relativeOffset, ChunkSize);
            int bytesRead;

            try
            {
                // The buffer is pinned only for the RetrieveData call, which writes into it
                // through the raw pointer.
                fixed (byte* destination = buffer)
                    bytesRead = CallbackResponder.RetrieveData(callback, destination, relativeOffset, length);
            }
            catch (COMException ex) when (ex.HResult == RequestAbortedHResult)
            {
                _logger.LogDebug("Validation of `{Path}` was cancelled while reading the file back", _pathHashConverter.GetHashedPath(callback.Path));
                return null;
            }
            catch (COMException ex) when (ex.HResult == FileUnavailableHResult)
            {
                LogUnreadable(ex, callback, relativeOffset);
                return null;
            }

            // A short read counts as unreadable. The logged position is where readable data ended:
            // a read at offset 4 MiB that returns 1 MiB logs 5 MiB.
            if (bytesRead != length)
            {
                LogUnreadable(null, callback, relativeOffset + bytesRead);
                return null;
            }

            // Only the bytes actually read are appended, so stale buffer contents from an earlier
            // chunk never enter the hash.
            hasher.AppendData(buffer, 0, bytesRead);
        }

        return hasher.GetHashAndReset();
    }

    /// <summary>
    /// Logs at warning level with the hashed path, the point where reading stopped and the
    /// requested range that is accepted anyway.
    /// </summary>
    private void LogUnreadable(Exception? failure, CallbackData<ValidateDataCallbackParameters> callback, long readableUpTo)
    {
        _logger.LogWarning(failure,
            "`{Path}` could not be read back in full for validation — readable up to {ReadableUpTo} of {Size}. " +
            "Accepting the requested range (offset: {RequiredOffset}, length: {RequiredLength}), NodeId={NodeId}",
            _pathHashConverter.GetHashedPath(callback.Path), readableUpTo, callback.FileSize, callback.Parameters.RequiredFileOffset,
            callback.Parameters.RequiredLength, callback.Identity.NodeId);
    }
}

/// <summary>
/// Carries the callback being validated and exposes that same callback through IAckRequiredInput as
/// the one to acknowledge.
/// </summary>
internal record ValidateDataInput : OperationInput, IAckRequiredInput
{
    public required CallbackData<ValidateDataCallbackParameters> CallbackData;

    CallbackData IAckRequiredInput.CallbackDataToAck => CallbackData;

    public override string ToString() => CallbackData.Path.ToString();

    /// <summary>
    /// A comma separator is added only when the base wrote members; true is returned because the
    /// callback data is always written.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");

        builder.Append("CallbackData = ");
        builder.Append(CallbackData);
        return true;
    }
}
