/*
 * Keeps the log directory bounded by deleting all but the newest host log files, ranked by last
 * write time. When the directory is missing, nothing happens.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;

namespace EvriLix.Logging.Services;

public sealed class LogCleanupService
{
    private const int MaxRetainedFiles = 14;
    private readonly ILogger<LogCleanupService> _logger;

    public LogCleanupService(ILogger<LogCleanupService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Any failure, including one from listing the directory, is logged as a warning, so the caller
    /// never sees an exception.
    /// </summary>
    public void Run()
    {
        try
        {
            var logsDirectory = AppConstants.LOGS_DIRECTORY_PATH;
            if (!Directory.Exists(logsDirectory))
            {
                return;
            }

            TrimOldFiles(logsDirectory, "app-*-host.log", MaxRetainedFiles);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Log cleanup failed");
        }
    }

    private void TrimOldFiles(string directory, string pattern, int maxFiles)
    {
        // Reparse points are left out of both the count and the deletion. With 20 matching files,
        // the newest 14 are kept and the 6 oldest are deleted.
        var oldFiles = Directory.GetFiles(directory, pattern)
                                .Select(f => new FileInfo(f))
                                .Where(f => !IsSymlink(f))
                                .OrderByDescending(f => f.LastWriteTimeUtc)
                                .Skip(maxFiles)
                                .ToArray();

        foreach (var file in oldFiles)
        {
            try
            {
                file.Delete();
                _logger.LogInformation("Deleted old log: {File}", file.Name);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not delete {File}", file.Name);
            }
        }
    }

    private static bool IsSymlink(FileInfo file)
        => file.Attributes.HasFlag(FileAttributes.ReparsePoint);
}
