using System;
using System.IO;
using System.Linq;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Shared.Data;
using FileId = EvriLix.Shared.Data.FileId;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Targets;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// The logging set up as Program.Main does it first: LoggerConfigurer, then loggers from LoggerProvider
/// and, for the older parts, MelranexLoggerInitializer. The tests that configure the logger share one collection,
/// so that none of them swaps the configuration while another writes.
/// </summary>
[Collection("Logging")]
public class LoggingTests
{
    public LoggingTests()
    {
        LoggerConfigurer.ConfigureLogger();
    }

    private static string ReadLog(string targetName)
    {
        LogManager.Flush();
        var target = (FileTarget)LogManager.Configuration.AllTargets.Single(t => t.Name == targetName);
        var path = target.FileName.Render(LogEventInfo.CreateNullEvent());
        return ReadShared(path);
    }

    private static string ReadShared(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return new StreamReader(stream).ReadToEnd();
    }

    [Fact]
    public void LineWrittenThroughConfiguredLoggerReachesTheAppLogFile()
    {
        var marker = Guid.NewGuid().ToString("N");

        LoggerProvider.CreateLogger("Program").LogInformation("Application started {Marker}", marker);

        LogManager.Flush();
        Assert.Contains($"INFO  Program -> Application started {marker}", ReadShared(LoggerConfigurer.GetCurrentLogsPath()));
    }

    [Fact]
    public void OlderPartsLoggerWritesScopeAndException()
    {
        var marker = Guid.NewGuid().ToString("N");
        IMelranexLogger logger = MelranexLoggerInitializer.GetInstance();

        logger.Error($"Failed retrieving keys {marker}", new InvalidOperationException("no key"), MelranexLoggerScope.Keys);

        var log = ReadLog("App");
        Assert.Contains($"ERROR Keys -> Failed retrieving keys {marker}", log);
        Assert.Contains("System.InvalidOperationException: no key", log);
    }

    [Fact]
    public void FilePathsAreHiddenOnlyInOtherLoggersLines()
    {
        var marker = Guid.NewGuid().ToString("N");
        var path = @"C:\Users\someone\Documents\secret.txt";

        LoggerProvider.CreateLogger("Grpc.Net").LogWarning("{Marker} cannot open {Path}", marker, path);
        MelranexLoggerInitializer.GetInstance().Warning($"{marker} own line {path}");

        var log = ReadLog("App");
        Assert.Contains($"{marker} cannot open <OBFUSCATED_PATH>", log);
        Assert.Contains($"{marker} own line {path}", log);
    }

    [Fact]
    public void RalveRiaLinesGoToTheirOwnFileOnly()
    {
        var marker = Guid.NewGuid().ToString("N");

        LoggerProvider.CreateLogger(AppConstants.RALVERIA_LOGGER_NAME).LogInformation("native {Marker}", marker);

        Assert.Contains($"native {marker}", ReadLog("RalveRia"));
        Assert.DoesNotContain(marker, ReadLog("App"));
    }
}

/// <summary>
/// The diagnostics jobs beside the log files: the activity database and the log merger.
/// </summary>
public class ActivityLogTests
{
    private sealed class PlainPaths : EvriLix.Shared.Contracts.IPathHashConverter
    {
        public string GetHashedPath(string filePath) => "#" + filePath.Length;
    }

    [Fact]
    public void JournalChangesAreTaggedAndExported()
    {
        var fileId = Random.Shared.NextInt64(1, long.MaxValue);
        var activity = new ActivityDatabase(new PlainPaths(), LoggerProvider.CreateLogger<ActivityDatabase>());
        activity.Start();
        var name = $"root-{fileId}";
        activity.SetKnownFileId(name, (FileId)fileId);
        activity.LogJournalChange((FileId)fileId, default, FileJournalChangeType.FILE_ADD, FileAttributesEx.INSIDE_LOCKER | FileAttributesEx.DIRECTORY);
        activity.LogJournalChange((FileId)fileId, default, FileJournalChangeType.FILE_DELETE | FileJournalChangeType.FILE_ADD, FileAttributesEx.None);
        activity.Dispose();

        var export = File.ReadAllText(activity.ExportToFile());

        Assert.Contains($"JOURNAL   LockerFolderCreated file=<{name}>", export);
        Assert.Contains($"JOURNAL   NonLockerItemDeleted file=<{name}>", export);
    }

    [Fact]
    public void EventsStillQueuedWhenTheExportIsAskedForAreExported()
    {
        var first = new ActivityDatabase(new PlainPaths(), LoggerProvider.CreateLogger<ActivityDatabase>());
        first.Start();
        first.Dispose();
        var fileId = Random.Shared.NextInt64(1, long.MaxValue);
        var name = $"queued-{fileId}";
        var activity = new ActivityDatabase(new PlainPaths(), LoggerProvider.CreateLogger<ActivityDatabase>());
        // A backlog of a few thousand events, as a busy sync leaves it, is still being written
        // when the export is asked for.
        for (var i = 0; i < 5000; i++)
        {
            activity.LogOwnOp(default, (FileId)(i + 1L));
        }
        activity.SetKnownFileId(name, (FileId)fileId);
        activity.LogJournalChange((FileId)fileId, default, FileJournalChangeType.FILE_ADD, FileAttributesEx.INSIDE_LOCKER | FileAttributesEx.DIRECTORY);
        activity.Start();

        var export = File.ReadAllText(activity.ExportToFile());
        activity.Dispose();

        Assert.Contains($"JOURNAL   LockerFolderCreated file=<{name}>", export);
    }

    [Fact]
    public void MergerOrdersAppLogLinesAndMarksGaps()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var appLog = Path.Combine(dir, "app-2026-05-29.log");
        File.WriteAllLines(appLog, new[]
        {
            "10:20:00.0000 WARN  Sync -> second",
            "10:00:00.0000 INFO  Sync -> first",
        });

        var result = new EvriLix.Logging.LogMerger.LogMerger(LoggerProvider.CreateLogger<EvriLix.Logging.LogMerger.LogMerger>()).Merge(new EvriLix.Shared.Contracts.LogMergerOptions
        {
            ActivityDbPath = Path.Combine(dir, "none.nllog"),
            AppLogPaths = new[] { appLog },
            OutputPath = Path.Combine(dir, "merged.log"),
            OpenAfterMerge = false,
        });

        var merged = File.ReadAllText(result.OutputPath);
        Assert.Equal(2, result.AppLogLines);
        Assert.Equal(1, result.GapMarkers);
        Assert.True(merged.IndexOf("first", StringComparison.Ordinal) < merged.IndexOf("second", StringComparison.Ordinal));
    }
}
