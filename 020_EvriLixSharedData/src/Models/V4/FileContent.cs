/*
 * Pairs a content stream with a pending thumbnail task; disposing the object asynchronously
 * disposes only the stream.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data.Models.V4;

public record FileContent : IAsyncDisposable
{
    /// <summary>
    /// Copies share the same Stream, so disposing one copy disposes the stream that the other still
    /// holds.
    /// </summary>
    [SetsRequiredMembers]
    protected FileContent(FileContent original)
    {
        Content = original.Content;
        Thumbnail = original.Thumbnail;
    }

    public FileContent() { }

    public required Stream Content { get; init; }
    public required Task<byte[]> Thumbnail { get; init; }

    public async ValueTask DisposeAsync()
    {
        await Content.DisposeAsync();
    }
}
