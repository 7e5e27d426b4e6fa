using System;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

/// <summary>
/// The view model of the support tools window (SupportToolsView) that the version bar opens: it exports the activity
/// log and merges the logs of the logs folder into one file, each opened once written.
/// </summary>
public partial class SupportToolsViewModel : BaseViewModel
{
    private readonly IActivityLog _activityLog;
    private readonly ILogMerger _logMerger;
    private readonly IProcessStartService _processStartService;
    private readonly IExceptionHandler<SupportToolsViewModel> _exceptionHandler;

    [ObservableProperty]
    private string _resultText = string.Empty;

    public SupportToolsViewModel(
        IActivityLog activityLog,
        ILogMerger logMerger,
        IProcessStartService processStartService,
        IExceptionHandler<SupportToolsViewModel> exceptionHandler)
    {
        _activityLog = activityLog;
        _logMerger = logMerger;
        _processStartService = processStartService;
        _exceptionHandler = exceptionHandler;
    }

    [RelayCommand]
    private async Task ExportActivity()
    {
        try
        {
            string path = await Task.Run(() => _activityLog.ExportToFile());
            ResultText = path;
            _processStartService.StartProcess(path);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Failed to export the activity log.");
        }
    }

    [RelayCommand]
    private async Task MergeLogs()
    {
        try
        {
            // The merger opens the merged file itself (OpenAfterMerge).
            MergeResult result = await Task.Run(() => _logMerger.Merge(new LogMergerOptions
            {
                ActivityDbPath = LoggingConstants.ACTIVITY_DB_PATH,
                AppLogPaths = LogFiles(LoggingConstants.APP_LOGS_FILE_NAME),
                RalveRiaLogPaths = LogFiles(LoggingConstants.RALVERIA_LOGS_FILE_NAME),
            }));
            ResultText = $"{result.TotalLines} lines: {result.OutputPath}";
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Failed to merge the logs.");
        }
    }

    /// <summary>
    /// The logs folder's files of one log, one a day: the file name with its date left open.
    /// </summary>
    private static string[] LogFiles(string fileName) =>
        Directory.Exists(AppConstants.LOGS_DIRECTORY_PATH)
            ? Directory.GetFiles(AppConstants.LOGS_DIRECTORY_PATH, fileName.Replace("${shortdate}", "*"))
            : [];
}
