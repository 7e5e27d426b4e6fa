/*
 * Builds a text tail of the logs. It reads the newest lines of the given file first, then steps
 * back one day at a time through LoggerConfigurer.GetCurrentLogsPath until enough lines are
 * gathered or a day's file is missing. The chunks are then written out oldest first.
 */
using System.Collections.Generic;
using System.Text;
using EvriLix.Logging.Contracts;
using EvriLix.Shared.Core.Services;

namespace EvriLix.Logging.Services;

internal class LogReader : ILogReader
{
    /// <summary>
    /// Returns the last <paramref name="linesToReadCount"/> lines, walking backward from
    /// <paramref name="fileName"/> into previous daily files until
    /// enough lines are collected or we run out of files. Separator lines mark file transitions.
    /// </summary>
    public string ReadRecentLines(string fileName, int linesToReadCount)
    {
        if (linesToReadCount <= 0)
        {
            return string.Empty;
        }

        var chunks = new List<(string FilePath, List<string> Lines)>();
        var remaining = linesToReadCount;

        var firstTail = ReadTail(fileName, remaining);
        chunks.Add((fileName, firstTail));
        remaining -= firstTail.Count;

        // The walk stops at the first missing day, so a day with no log file hides every file
        // before it. An older file that is empty is skipped without stopping the walk.
        var offset = TimeSpan.FromDays(-1);
        var candidatePath = LoggerConfigurer.GetCurrentLogsPath(offset);

        while (remaining > 0 && File.Exists(candidatePath))
        {
            List<string> tail;
            try
            {
                tail = ReadTail(candidatePath, remaining);
            }
            catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or IOException)
            {
                break;
            }

            if (tail.Count > 0)
            {
                chunks.Add((candidatePath, tail));
                remaining -= tail.Count;
            }

            offset = offset.Add(TimeSpan.FromDays(-1));
            candidatePath = LoggerConfigurer.GetCurrentLogsPath(offset);
        }

        var result = new StringBuilder();
        // Chunks were gathered newest first, so they are written in reverse. Each older file is
        // headed by a marker with its name, and the requested file comes last without a marker.
        for (var i = chunks.Count - 1; i >= 0; i--)
        {
            if (i != 0)
            {
                result.AppendLine(FormatDayMarker(chunks[i].FilePath));
            }

            foreach (var line in chunks[i].Lines)
            {
                result.AppendLine(line);
            }
        }

        return result.ToString();
    }

    private static List<string> ReadTail(string fileName, int linesToReadCount)
    {
        using var reader = new ReverseTextReader(fileName, Encoding.UTF8);
        var lines = new Stack<string>();

        // The reverse reader yields the last line first. Pushing onto a stack and enumerating it
        // restores file order: for lines a, b, c and a count of 2, it pushes c then b and returns
        // [b, c].
        while (lines.Count < linesToReadCount && reader.ReadLine() is { } line)
        {
            lines.Push(line);
        }

        return lines.ToList();
    }

    private static string FormatDayMarker(string path)
        => $"========== {Path.GetFileName(path)} ==========";
}
