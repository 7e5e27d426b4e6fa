/*
 * Dehydrates a cloud-filter placeholder identified by a file ID, so that its local content is
 * dropped once the checks pass. StartImpl opens the file by ID and reads its placeholder state. It
 * stops with a no-op when the file is not a placeholder, aborts when the file is not in sync, and
 * asks the placeholder healer whether the content can be restored. The dehydrate step runs inside
 * the view-only ACL lift: it strips the Zone.Identifier stream first, then dehydrates through an
 * exclusive handle. Lock and access failures become RetryLater results rather than thrown errors.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Windows.Win32;
using Windows.Win32.Storage.FileSystem;

namespace EvriLix.SyncEngine;

internal sealed class DehydrateOperation : Operation<DehydrateInput>
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly IPlaceholderHealer _placeholderHealer;
    private readonly IViewOnlyAclLift _viewOnlyAclLift;

    public DehydrateOperation(ISyncRootPathProvider pathProvider, IFileOperationWrapper fileOperationWrapper, ICloudFilterApiV4 cloudFilterApi,
        IPlaceholderHealer placeholderHealer, IViewOnlyAclLift viewOnlyAclLift, ILogger<DehydrateOperation> logger) : base(logger)
    {
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
        _cloudFilterApi = cloudFilterApi;
        _placeholderHealer = placeholderHealer;
        _viewOnlyAclLift = viewOnlyAclLift;
    }

    protected override async ValueTask StartImpl(CancellationToken ct)
    {
        string path;
        FileIdentityV4 fileIdentity;
        // The handle asks for no data access and shares read, write and delete, so it only serves
        // to read placeholder state and the path. It is disposed when this try block ends, before
        // Dehydrate opens the file again with FileShare.None.
        try
        {
            using SafeHandle handle = _pathProvider.OpenHandle(Input.FileId.Value, DesiredAccess.None,
                FileShare.Read | FileShare.Write | FileShare.Delete, useCfPath: true, opensReparsePoint: false, closeConnection: true, deferClose: false);

            BasicPlaceholderInfo<FileIdentityV4>? placeholderInfo = _cloudFilterApi.GetBasicPlaceholderInfo(handle);

            if (placeholderInfo == null)
            {
                OperationResult = OperationResult.NoOp("not a placeholder");
                return;
            }

            // Only an in-sync placeholder goes on to dehydration; any other sync state aborts the
            // operation.
            if (placeholderInfo.InSyncState != FileInSyncState.InSync)
                throw new OperationAbortedException("not InSync, unsafe to dehydrate");

            fileIdentity = placeholderInfo.FileIdentity;
            // The path is captured here because the later dehydrate and Zone.Identifier steps
            // reopen the file by path, not by ID.
            path = _fileOperationWrapper.GetFilePathByHandle(handle).ToString();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only IO and access errors from the open and the queries become a retry; other
            // exceptions propagate unchanged.
            _logger.LogInformation(ex, "Could not open `{FileId}` for dehydrate, will retry", Input.FileId.Value);
            OperationResult = OperationResult.RetryLater("file locked or inaccessible");
            return;
        }

        // This check runs after the ID handle is closed and uses the identity read from the
        // placeholder; a false answer aborts the operation instead of dehydrating.
        bool canDehydrate = await _placeholderHealer.CanDehydrateAsync(Input.FileId.Value, fileIdentity, ct).ConfigureAwait(false);
        if (!canDehydrate)
            throw new OperationAbortedException("ralveria holds no record that can restore this content, unsafe to dehydrate");

        // The lift covers exactly one non-directory target, and Dehydrate runs synchronously
        // inside it. Any RetryLater result that Dehydrate sets is the final result, because
        // nothing after it writes OperationResult again.
        await _viewOnlyAclLift.RunLiftedAsync(new ViewOnlyLiftTarget[] { new() { FileId = Input.FileId.Value, IsDirectory = false } }, () =>
        {
            Dehydrate(path);
            return Task.CompletedTask;
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// The open time is taken inside the using block, and the second figure is measured after
    /// disposal, so it includes the close. For example, if the open takes 3ms and 10ms have passed
    /// after the close, the log shows 3ms and 7ms.
    /// </summary>
    private void Dehydrate(string path)
    {
        TryStripZoneIdentifier(path);

        var stopwatch = Stopwatch.StartNew();
        long openTime;
        try
        {
            // FileShare.None requests exclusive access. A failure of either the open or the
            // dehydrate call lands in one of the two catches below.
            using (SafeHandle writeHandle = _fileOperationWrapper.OpenHandle(path, DesiredAccess.GenericRead | DesiredAccess.GenericWrite,
                FileShare.None, growsDirectoryWithChildren: false))
            {
                openTime = stopwatch.ElapsedMilliseconds;
                _cloudFilterApi.DehydratePlaceholder(writeHandle);
            }
        }
        catch (UnauthorizedAccessException ex)
        {
            _logger.LogInformation(ex, "Dehydration refused for `{FileId}` after {Elapsed}ms, will retry", Input.FileId.Value, stopwatch.ElapsedMilliseconds);
            OperationResult = OperationResult.RetryLater("access to the file was refused");
            return;
        }
        catch (IOException ex)
        {
            // Something in the system is keeping this file locked
            _logger.LogInformation(ex, "Dehydration failed for `{FileId}` after {Elapsed}ms, will retry", Input.FileId.Value, stopwatch.ElapsedMilliseconds);
            OperationResult = OperationResult.RetryLater("file locked or inaccessible");
            return;
        }

        _logger.LogDebug("Dehydrated `{FileId}`: exclusive open {Open}ms, CfDehydrate and close {Dehydrate}ms",
            Input.FileId.Value, openTime, stopwatch.ElapsedMilliseconds - openTime);
    }

    /// <summary>
    /// Best effort: a missing stream or any other failure is logged at information level and
    /// swallowed, so dehydration still goes ahead.
    /// </summary>
    private void TryStripZoneIdentifier(string path)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            long openTime, markTime;

            // Appending ":Zone.Identifier" opens that alternate data stream with Delete access.
            // The delete disposition takes effect when the handle closes, so close time is logged
            // separately from the open and mark times.
            using (SafeHandle zoneIdentifierHandle =
                   _fileOperationWrapper.OpenHandle(path + ":Zone.Identifier", DesiredAccess.Delete,
                       FileShare.ReadWrite | FileShare.Delete, growsDirectoryWithChildren: false))
            {
                openTime = stopwatch.ElapsedMilliseconds;
                MarkStreamForDeletion(zoneIdentifierHandle);
                markTime = stopwatch.ElapsedMilliseconds;
            }

            _logger.LogDebug("Stripped Zone.Identifier for `{FileId}`: open {Open}ms, mark {Mark}ms, close {Close}ms",
                Input.FileId.Value, openTime, markTime - openTime, stopwatch.ElapsedMilliseconds - markTime);
        }
        catch (FileNotFoundException)
        {
            _logger.LogInformation("Could not find file for stripping Zone.Identifier for `{FileId}` after {Elapsed}ms", Input.FileId.Value, stopwatch.ElapsedMilliseconds);
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex, "Could not strip Zone.Identifier for `{FileId}` after {Elapsed}ms", Input.FileId.Value, stopwatch.ElapsedMilliseconds);
        }
    }

    /// <summary>
    /// Sets the delete disposition on the given handle. A false return becomes a Win32Exception
    /// built from the last P/Invoke error, which TryStripZoneIdentifier catches.
    /// </summary>
    private static unsafe void MarkStreamForDeletion(SafeHandle handle)
    {
        var fileDispositionInfo = new FILE_DISPOSITION_INFO
        {
            DeleteFile = true // INFO: Deleting stream not file
        };

        // The struct sits on the stack, so its address is taken directly and passed as a byte span
        // of exactly its size.
        bool result = PInvoke.SetFileInformationByHandle(handle,
            FILE_INFO_BY_HANDLE_CLASS.FileDispositionInfo,
            new ReadOnlySpan<byte>(&fileDispositionInfo, sizeof(FILE_DISPOSITION_INFO)));

        if (result == false)
            throw new Win32Exception(Marshal.GetLastPInvokeError());
    }
}

/// <summary>
/// ToString gives only the file ID, and PrintMembers adds nothing beyond the base record's members.
/// </summary>
internal record DehydrateInput : LocalOperationInput
{
    public override string ToString() => FileId.Value.ToString();

    protected override bool PrintMembers(StringBuilder builder) => base.PrintMembers(builder);
}
