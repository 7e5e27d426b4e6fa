using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Services;

namespace EvriLix.Logging;

internal class LogReader : ILogReader
{
    /// <summary>
    /// Returns up to linesToReadCount newest lines, oldest first. Each earlier day's block is
    /// preceded by a marker line with its file name. Zero or negative counts return an empty
    /// string.
    /// </summary>
    public string ReadRecentLines(string fileName, int linesToReadCount)
    {
        if (linesToReadCount <= 0)
            return string.Empty;

        // Walk from today back: each pass adds the latest lines from that
        // day's log. Stop when we have enough lines or the preceding file no
        // longer exists.
        var passes = new List<(string Path, List<string> Lines)>();
        var remaining = linesToReadCount;

        // Errors reading the current file propagate to the caller; only the older files' I/O
        // errors end the walk quietly.
        var firstPass = ReadTail(fileName, remaining);
        passes.Add((fileName, firstPass));
        remaining -= firstPass.Count;

        var lastOffset = System.TimeSpan.FromDays(-1);
        var prevPath = LoggerConfigurer.GetCurrentLogsPath(lastOffset);
        // The walk stops at the first missing day, so a gap in daily files hides any older ones.
        while (remaining > 0 && File.Exists(prevPath))
        {
            List<string> lines;
            try
            {
                lines = ReadTail(prevPath, remaining);
            }
            catch (System.Exception ex) when (ex is FileNotFoundException
                                             || ex is DirectoryNotFoundException
                                             || ex is IOException)
            {
                break;
            }

            if (lines.Count > 0)
            {
                passes.Add((prevPath, lines));
                remaining -= lines.Count;
            }

            lastOffset += System.TimeSpan.FromDays(-1);
            prevPath = LoggerConfigurer.GetCurrentLogsPath(lastOffset);
        }

        var sb = new StringBuilder();
        // Passes are stored newest day first and are written in reverse so the output runs
        // chronologically. The current file (index 0) gets no marker.
        for (var i = passes.Count - 1; i >= 0; i--)
        {
            if (i != 0)
                sb.AppendLine(FormatDayMarker(passes[i].Path));

            foreach (var line in passes[i].Lines)
                sb.AppendLine(line);
        }

        return sb.ToString();
    }

    // Backward read via ReverseTextReader: the newest line is pushed first,
    // so enumerating the stack yields the lines oldest to newest. They are
    // copied in that order into a pre-sized List via
    // CollectionsMarshal.SetCount + AsSpan.
    private static List<string> ReadTail(string fileName, int linesToReadCount)
    {
        using var textReader = new ReverseTextReader(fileName, Encoding.UTF8);
        var stack = new Stack<string>();

        string? line;
        // Stops after the requested count, so only the file's tail is read. For example, a count
        // of 3 on a 100-line file reads 3 lines.
        while (stack.Count < linesToReadCount && (line = textReader.ReadLine()) != null)
            stack.Push(line);

        var n = stack.Count;
        var list = new List<string>(n);
        CollectionsMarshal.SetCount(list, n);
        var span = CollectionsMarshal.AsSpan(list);
        var idx = 0;
        foreach (var entry in stack)
        {
            span[idx] = entry;
            idx++;
        }
        return list;
    }

    private static string FormatDayMarker(string path) =>
        $"========== {Path.GetFileName(path)} ==========";
}
