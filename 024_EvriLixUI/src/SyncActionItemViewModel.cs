/*
 * Represents one item that could not be synced. It shows the item's file name, a translated reason
 * and the local time it was detected, and it offers two commands. Both commands first ask the
 * supplied callback for the item's current path, because the path given at construction is used
 * only for the displayed name. OpenLocation selects the item in Explorer once the path has passed
 * three checks: it must parse as a local drive path, be short enough for the shell and hold no
 * quote. MoveToMyFiles moves the item into the My Files folder under the sync root.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using System;
using System.Diagnostics;
using System.IO;

namespace EvriLix.UI;

public partial class SyncActionItemViewModel : BaseViewModel
{
    /// <summary>
    /// Called by each command to get the item's present path; null means it no longer resolves
    /// inside the sync root.
    /// </summary>
    private readonly Func<string?> _resolveCurrentPath;
    private readonly FileId _fileId;
    private readonly UnsyncableReason _reason;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ILogger<SyncActionItemViewModel> _logger;
    private readonly IExceptionHandler<SyncActionItemViewModel> _exceptionHandler;
    private readonly IProcessStartService _processStartService;

    public SyncActionItemViewModel(
        string path,
        Func<string?> resolveCurrentPath,
        FileId fileId,
        UnsyncableReason reason,
        DateTimeOffset detectedAt,
        ISyncRootPathProvider syncRootPathProvider,
        IFileOperationWrapper fileOperationWrapper,
        IProcessStartService processStartService,
        ILogger<SyncActionItemViewModel> logger,
        IExceptionHandler<SyncActionItemViewModel> exceptionHandler)
    {
        _processStartService = processStartService;
        _resolveCurrentPath = resolveCurrentPath;
        _fileId = fileId;
        _reason = reason;
        _syncRootPathProvider = syncRootPathProvider;
        _fileOperationWrapper = fileOperationWrapper;
        _logger = logger;
        _exceptionHandler = exceptionHandler;

        // The display name is taken once from the construction-time path, so it stays fixed if the
        // item is later renamed.
        FileName = Path.GetFileName(path);
        ReasonText = ReasonToText(reason);
        DetectedAt = detectedAt.ToLocalTime();
    }

    public string FileName { get; }

    public string ReasonText { get; }

    public DateTimeOffset DetectedAt { get; }

    /// <summary>
    /// The toolkit generates OpenLocationCommand from this method for binding.
    /// </summary>
    [RelayCommand]
    private void OpenLocation()
    {
        var path = ResolvePathForAction();
        if (path is null)
            return;

        LocalPath localPath;
        try
        {
            localPath = LocalPath.Parse(path);
        }
        catch (ArgumentException)
        {
            _logger.LogDebug("Not opening the location of `{FileId}`: path is not a local drive path", _fileId);
            return;
        }

        if (localPath.IsTooLongForShell)
        {
            _logger.LogDebug("Not opening the location of `{FileId}`: path too long for Explorer", _fileId);
            return;
        }

        // The path is wrapped in double quotes in Explorer's argument, so a quote inside it would
        // split the argument; such items are skipped with a warning.
        if (path.Contains('"'))
        {
            _logger.LogWarning("Not opening the location of `{FileId}`: the name contains a quote", _fileId);
            return;
        }

        var explorer = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Windows),
            "explorer.exe");
        // With UseShellExecute false, explorer.exe is started directly, and the /select switch
        // opens the containing folder with the item highlighted.
        _processStartService.StartProcess(new ProcessStartInfo(explorer, $"/select,\"{path}\"") { UseShellExecute = false });
    }

    [RelayCommand]
    private void MoveToMyFiles()
    {
        var path = ResolvePathForAction();
        if (path is null)
            return;

        try
        {
            var source = LocalPath.Parse(path);
            var targetFolder = _syncRootPathProvider.GetRootPath().Combine("My Files");
            // The target name is the construction-time FileName, not the current name, passed
            // through GetDeconflictingPath before use.
            var target = _fileOperationWrapper.GetDeconflictingPath(targetFolder.Combine(FileName));

            // A folder and a file need different move calls, chosen by whether the source exists
            // as a directory.
            if (_fileOperationWrapper.DirectoryExists(source))
                _fileOperationWrapper.MoveDir(source, target);
            else
                _fileOperationWrapper.Move(source, target);

            _logger.LogInformation(
                "The user moved `{FileId}` into My Files. It was unsyncable because: {Reason}",
                _fileId,
                _reason);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _exceptionHandler.HandleAsWarning(e, "Moving unsyncable item to My Files failed");
        }
    }

    private string? ResolvePathForAction()
    {
        var path = _resolveCurrentPath();
        if (path is null)
            _logger.LogWarning("`{FileId}` no longer resolves inside the sync root; skipping the action", _fileId);

        return path;
    }

    /// <summary>
    /// ReadOnly gets the view-only text, both location reasons share one text, and every other
    /// reason gets the generic text.
    /// </summary>
    private static string ReasonToText(UnsyncableReason reason)
    {
        return reason switch
        {
            UnsyncableReason.ReadOnly => Translations.SyncActionReasonViewOnly,
            UnsyncableReason.InOriginalLocationNotSynced or UnsyncableReason.OutsideSyncRoot => Translations.SyncActionReasonOutsideSyncedFolders,
            _ => Translations.SyncActionReasonGeneric,
        };
    }
}
