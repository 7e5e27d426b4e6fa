/*
 * For reports judged to come from the updater, attaches a state summary and recent service log
 * lines taken from the first registered state provider. The processor is skipped entirely when no
 * provider is registered. Origin is checked by callsite, then the exception's namespace, then the
 * stack-trace text. Failures while reading state or logs become short metadata messages instead of
 * exceptions.
 */
using System;
using System.IO;
using Bugsnag.Payload;
using EvriLix.Shared.Contracts;

namespace EvriLix.Logging;

class UpdaterStateProcessor : IBugsnagReportProcessor
{
    private const string UPDATER_NAMESPACE = "EvriLix.Updater";
    private const int LOG_LINES_TO_READ = 200;

    private readonly IUpdaterStateProvider[] _stateProviders;
    private readonly ILogReader _logReader;

    public UpdaterStateProcessor(IUpdaterStateProvider[] stateProviders, ILogReader logReader)
    {
        _stateProviders = stateProviders;
        _logReader = logReader;
    }

    public bool ShouldProcess() => _stateProviders.Length > 0;

    public void UpdateReport(Report report)
    {
        System.Exception? exception = report.OriginalException;
        if (exception is null || !IsFromUpdater(exception))
        {
            return;
        }

        // Only the first provider is used; any further providers are ignored.
        IUpdaterStateProvider stateProvider = _stateProviders[0];

        report.Event.Metadata["Updater state"] = GetStateSummary(stateProvider);
        report.Event.Metadata["PelmeVik logs"] = GetServiceLogs(stateProvider);
    }

    private static bool IsFromUpdater(System.Exception exception)
    {
        // The callsite comes from the logger's ExceptionSourceType entry, so any callsite string
        // that starts with the updater namespace counts.
        if (exception.Data["ExceptionSourceType"] is string callsite &&
            callsite.StartsWith(UPDATER_NAMESPACE, StringComparison.Ordinal))
        {
            return true;
        }

        if (exception.GetType().Namespace?.StartsWith(UPDATER_NAMESPACE, StringComparison.Ordinal) == true)
        {
            return true;
        }

        // This is a substring match on the whole trace text, so a single updater frame anywhere
        // qualifies. An exception that was never thrown has a null trace and fails this check.
        return exception.StackTrace?.Contains(UPDATER_NAMESPACE, StringComparison.Ordinal) == true;
    }

    private static string GetStateSummary(IUpdaterStateProvider stateProvider)
    {
        try
        {
            return stateProvider.GetStateSummary();
        }
        catch (System.Exception ex)
        {
            return $"Failed to read updater state because of: {ex.GetType().Name}";
        }
    }

    private string GetServiceLogs(IUpdaterStateProvider stateProvider)
    {
        try
        {
            string? logsPath = stateProvider.GetServiceLogPath();
            // A null or empty path reports a missing file without calling the reader.
            return string.IsNullOrEmpty(logsPath)
                ? "The logs file couldn't be found."
                : _logReader.ReadRecentLines(logsPath, LOG_LINES_TO_READ);
        }
        catch (FileNotFoundException)
        {
            return "The logs file couldn't be found.";
        }
        catch (System.Exception ex)
        {
            return $"Failed to read last lines of logs file because of: {ex.GetType().Name}";
        }
    }
}
