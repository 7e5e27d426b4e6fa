/*
 * Asks the log reader for the last 300 lines of the current application log and attaches them to
 * every report under one metadata key. When reading fails, that same key holds a short explanation
 * instead, and the report still proceeds.
 */
using System.IO;
using Bugsnag.Payload;

namespace EvriLix.Logging;

class RecentLogLinesProcessor : IBugsnagReportProcessor
{
    private const int LOG_LINES_TO_READ = 300;

    private readonly ILogReader _logReader;

    public RecentLogLinesProcessor(ILogReader logReader)
    {
        _logReader = logReader;
    }

    public bool ShouldProcess() => true;

    public void UpdateReport(Report report)
    {
        try
        {
            string logLines = _logReader.ReadRecentLines(LoggerConfigurer.GetCurrentLogsPath(), LOG_LINES_TO_READ);
            report.Event.Metadata["Application logs"] = logLines;
        }
        catch (FileNotFoundException)
        {
            report.Event.Metadata["Application logs"] = "The logs file couldn't be found.";
        }
        catch (System.Exception ex)
        {
            // Only the exception type name is recorded, not its message.
            report.Event.Metadata["Application logs"] = $"Failed to read last lines of logs file because of: {ex.GetType().Name}";
        }
    }
}
