using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;
using Windows.Win32.Storage.FileSystem;

namespace EvriLix.SyncEngine;

/// <summary>
/// Classifies one registered escapee for <see cref="ReconciliationWalk"/>'s blocker probe.
/// See <see cref="IEscapeeProbe.Probe(SafeHandle, FileId)"/>
/// for the decision table.
/// </summary>
internal sealed class EscapeeProbe : IEscapeeProbe
{
    private readonly IDeleteRegister _deleteRegister;
    private readonly IFileOperationWrapper _fileOps;
    private readonly ILogger<EscapeeProbe> _logger;

    public EscapeeProbe(
        IDeleteRegister deleteRegister,
        IFileOperationWrapper fileOps,
        ILogger<EscapeeProbe> logger)
    {
        _deleteRegister = deleteRegister;
        _fileOps = fileOps;
        _logger = logger;
    }

    public EscapeeProbeOutcome Probe(SafeHandle driveHandle, FileId fileId)
    {
        // A root the register already marks dead needs no file-system look at all; this check runs
        // before any handle is opened.
        if (_deleteRegister.IsDead(fileId))
            return EscapeeProbeOutcome.Dead;

        // The handle is disposed when Probe returns, on every path below, including the retry
        // returns.
        using var handle = _fileOps.TryOpenHandle(driveHandle, fileId, out int win32Error);
        if (handle is null)
            return ClassifyOpenFailure(fileId, win32Error);

        FileAttributeTag attributeTag;
        try
        {
            attributeTag = _fileOps.GetAttributeTag(handle);
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex,
                "Attribute read failed probing `{FileId}`; the walk retries", fileId);
            return EscapeeProbeOutcome.Retry;
        }

        // The raw attribute bits feed both the placeholder-state decode and the pin checks further
        // down.
        var attributes = (uint)attributeTag.Attributes;
        var state = PInvoke.CfGetPlaceholderStateFromAttributeTag(attributes, attributeTag.ReparseTag);
        // An undecodable state is treated as transient, so it is never taken as proof that the
        // file is gone.
        if (state == CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_INVALID)
        {
            _logger.LogInformation(
                "Placeholder state undecodable probing `{FileId}`; the walk retries", fileId);
            return EscapeeProbeOutcome.Retry;
        }

        // A file that is no longer a placeholder counts as Dead.
        if ((state & CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_PLACEHOLDER) == 0)
            return EscapeeProbeOutcome.Dead;

        var isPinned = ((FILE_FLAGS_AND_ATTRIBUTES)attributes & FILE_FLAGS_AND_ATTRIBUTES.FILE_ATTRIBUTE_PINNED) != 0;
        var isUnpinned = ((FILE_FLAGS_AND_ATTRIBUTES)attributes & FILE_FLAGS_AND_ATTRIBUTES.FILE_ATTRIBUTE_UNPINNED) != 0;
        // Pinned and unpinned both set is contradictory; such a file is answered NotBlocker rather
        // than classed by its sync state.
        if (isPinned && isUnpinned)
            return EscapeeProbeOutcome.NotBlocker;

        // Only an in-sync placeholder holds the delete back; any other placeholder is Ready.
        return (state & CF_PLACEHOLDER_STATE.CF_PLACEHOLDER_STATE_IN_SYNC) != 0
            ? EscapeeProbeOutcome.Blocker
            : EscapeeProbeOutcome.Ready;
    }

    private EscapeeProbeOutcome ClassifyOpenFailure(FileId fileId, int win32Error)
    {
        switch ((WIN32_ERROR)win32Error)
        {
            // The path vanished: under the live fill, the same cascade the walk is classifying.
            case WIN32_ERROR.ERROR_FILE_NOT_FOUND:
            // An invalid-parameter error on open is classed with the vanished-path errors as Dead.
            case WIN32_ERROR.ERROR_PATH_NOT_FOUND:
            case WIN32_ERROR.ERROR_INVALID_PARAMETER:
                return EscapeeProbeOutcome.Dead;

            // ACCESS_DENIED: DACS_READ hitting an ACL (the user's own, or the pin's, which
            // strips inherited pin-holder ACEs — files-on-demand.md 2.8). Neither is a file
            // this client can verify hydrated; holding the cascade's deletions on one would
            // strand everything underneath it at status deleted forever (escapee-probe-v2.md).
            case WIN32_ERROR.ERROR_ACCESS_DENIED:
                _logger.LogInformation(
                    "`{FileId}` is unreadable by ACL; not holding the delete for a file with no push route", fileId);
                return EscapeeProbeOutcome.NotBlocker;

            // Any other open error is treated as transient and left to the walk to retry.
            default:
                _logger.LogInformation(
                    "Open failed probing `{FileId}` (error {Win32Error}); the walk retries", fileId, win32Error);
                return EscapeeProbeOutcome.Retry;
        }
    }
}
