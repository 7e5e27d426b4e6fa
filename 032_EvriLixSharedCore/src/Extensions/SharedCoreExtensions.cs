using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Core = EvriLix.Shared.Core;

namespace EvriLix.Shared.Core.Extensions;

/// <summary>
/// The extension methods of <see cref="N:EvriLix.Shared.Core"/> under the namespace that the newer callers import;
/// each hands on to the one that stands there. (No caller imports both namespaces.)
/// </summary>
public static class SharedCoreExtensions
{
    public static TDest[] SelectToArray<TSource, TDest>(this TSource[] items, Func<TSource, TDest> mapper) => Core.CollectionsExtensions.SelectToArray(items, mapper);
    public static TDest[] SelectToArray<TSource, TDest>(this IReadOnlyList<TSource> items, Func<TSource, TDest> mapper) => Core.CollectionsExtensions.SelectToArray(items, mapper);
    public static TDest[] SelectToArray<TSource, TDest>(this IReadOnlyCollection<TSource> items, Func<TSource, TDest> mapper) => Core.CollectionsExtensions.SelectToArray(items, mapper);
    public static T[] GetSurroundingItems<T>(this T[] array, T target, int rangeLength = 50) => Core.CollectionsExtensions.GetSurroundingItems(array, target, rangeLength);
    public static (T[] Matching, T[] Remaining) Split<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate) => Core.EnumerableExtensions.Split(enumerable, predicate);
    public static int IndexOfBy<T>(this IList<T> list, Func<T, bool> predicate) => Core.EnumerableExtensions.IndexOfBy(list, predicate);
    public static void RenameKey<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey fromKey, TKey toKey) => Core.DictionaryExtensions.RenameKey(dic, fromKey, toKey);
    public static long ToUnixTimeMicroseconds(this DateTimeOffset timestamp) => Core.DateTimeOffsetExtensions.ToUnixTimeMicroseconds(timestamp);

    public static Task EnsureSuccessStatusCodeWithErrorBody(this HttpResponseMessage message, [CallerFilePath] string callerFilePath = "") =>
        Core.HttpResponseMessageExtensions.EnsureSuccessStatusCodeWithErrorBody(message, callerFilePath);

    public static Task<T?> FromJsonToObject<T>(this HttpContent content, JsonSerializerOptions? options = null, CancellationToken cancellationToken = default) =>
        Core.JsonExtensions.FromJsonToObject<T>(content, options, cancellationToken);

    public static Task<string> FromObjectToJson<T>(this T value, JsonSerializerOptions? jsonSerializerOptions = null, CancellationToken cancellationToken = default) =>
        Core.JsonExtensions.FromObjectToJson(value, jsonSerializerOptions, cancellationToken);

    public static string ToBase64(this byte[] bytes) => Core.StringExtensions.ToBase64(bytes);
    public static string ReplaceFirst(this string text, string oldValue, string newValue) => Core.StringExtensions.ReplaceFirst(text, oldValue, newValue);
    public static Dictionary<string, string> ParseQueryParameters(this Uri uri) => Core.StringExtensions.ParseQueryParameters(uri);
    public static string FormatAsBytesSizeFullRange(this long bytes) => Core.StringExtensions.FormatAsBytesSizeFullRange(bytes);
    public static string GetParentPath(this string path) => Core.PathExtensions.GetParentPath(path);
    public static bool IsSubdirectoryOf(this string path, string directoryPath) => Core.PathExtensions.IsSubdirectoryOf(path, directoryPath);
}
