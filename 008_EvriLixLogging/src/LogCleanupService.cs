/*
 * Deletes old host log files so the logs directory keeps only the newest fourteen by last write
 * time. Run returns early if the directory is absent, then TrimOldFiles deletes the surplus; every
 * failure is logged as a warning, never thrown.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;

namespace EvriLix.Logging;

public sealed class LogCleanupService
{
    private readonly ILogger<LogCleanupService> _logger;

    private const int MaxRetainedFiles = 14;

    public LogCleanupService(ILogger<LogCleanupService> logger)
    {
        _logger = logger;
    }

    public void Run()
    {
        // Keep history accumulation, but avoid unbounded disk growth.
        try
        {
            var logsDir = AppConstants.LOGS_DIRECTORY_PATH;
            if (!Directory.Exists(logsDir)) return;

            TrimOldFiles(logsDir, "app-*-host.log", MaxRetainedFiles);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Log cleanup failed");
        }
    }

    private void TrimOldFiles(string directory, string pattern, int maxFiles)
    {
        // Reparse points are neither counted nor deleted; sorting newest first and skipping
        // maxFiles leaves the surplus, e.g. 20 matching files yield the 6 oldest, and 14 or fewer
        // yield none.
        var filesToDelete = Directory.GetFiles(directory, pattern)
            .Select(f => new FileInfo(f))
            .Where(f => !IsSymlink(f))
            .OrderByDescending(f => f.LastWriteTimeUtc)
            .Skip(maxFiles)
            .ToArray();

        foreach (var file in filesToDelete)
        {
            try
            {
                // Each delete has its own catch, so one locked file does not stop the rest.
                file.Delete();
                _logger.LogInformation("Deleted old log: {File}", file.Name);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not delete {File}", file.Name);
            }
        }
    }

    private static bool IsSymlink(FileInfo file) =>
        file.Attributes.HasFlag(FileAttributes.ReparsePoint);
}
