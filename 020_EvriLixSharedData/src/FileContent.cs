/*
 * Bundles a content stream with a thumbnail task. Disposing the record disposes only the stream
 * and leaves the thumbnail task as it is.
 */
namespace EvriLix.Shared.Data;

public record FileContent : IAsyncDisposable
{
    public required Stream Content { get; init; }

    public required Task<byte[]> Thumbnail { get; init; }

    public async ValueTask DisposeAsync()
    {
        await Content.DisposeAsync();
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("FileContent");
        builder.Append(" { ");

        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <inheritdoc/>
    protected virtual bool PrintMembers(System.Text.StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of overflowing the stack if printing
        // nested members recurses too deeply.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("Content = ");
        builder.Append(Content);
        builder.Append(", Thumbnail = ");
        // Prints the Task object itself, not the thumbnail bytes it may produce.
        builder.Append(Thumbnail);
        return true;
    }
}
