/*
 * Writes a zone identifier for a path asynchronously, with a cancellation token.
 */
namespace EvriLix.Shared.Contracts.FileSystem;

public interface IZoneIdentifierWriter
{
    Task WriteZoneIdentifier(string path, CancellationToken cancellationToken);
}
