using System;
using System.Collections.Generic;

namespace EvriLix.Shared.Core;

public static class StringExtensions
{
    /// <summary>
    /// Replaces the first occurrence of <paramref name="oldValue"/> only (ordinal); the text is returned as it is when it holds none.
    /// </summary>
    public static string ReplaceFirst(this string text, string oldValue, string newValue)
    {
        var index = text.IndexOf(oldValue, StringComparison.Ordinal);
        return index < 0 ? text : string.Concat(text.AsSpan(0, index), newValue, text.AsSpan(index + oldValue.Length));
    }

    public static string ToBase64(this byte[] bytes) => Convert.ToBase64String(bytes);

    /// <summary>
    /// The query's parameters, unescaped ('+' as a space); a parameter given twice keeps its last value.
    /// </summary>
    public static Dictionary<string, string> ParseQueryParameters(this Uri uri)
    {
        var parameters = new Dictionary<string, string>();
        foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = pair.IndexOf('=');
            var key = separator < 0 ? pair : pair[..separator];
            var value = separator < 0 ? string.Empty : pair[(separator + 1)..];
            parameters[Unescape(key)] = Unescape(value);
        }

        return parameters;
    }

    private static string Unescape(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));

    private static readonly string[] ByteUnits = ["B", "KB", "MB", "GB", "TB", "PB", "EB"];

    /// <summary>
    /// A size in the largest unit (up to EB, in steps of 1024) that leaves at least 1, with up to two decimals:
    /// 1536 gives "1.5 KB". A negative size counts as 0.
    /// </summary>
    public static string FormatAsBytesSizeFullRange(this long bytes)
    {
        double size = Math.Max(bytes, 0);
        var unit = 0;
        while (size >= 1024 && unit < ByteUnits.Length - 1)
        {
            size /= 1024;
            unit++;
        }

        return $"{size:0.##} {ByteUnits[unit]}";
    }
}
