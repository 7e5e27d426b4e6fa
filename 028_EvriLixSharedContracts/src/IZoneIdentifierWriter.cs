/*
 * Writes a zone identifier for a file path asynchronously, with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IZoneIdentifierWriter
{
    Task WriteZoneIdentifier(string path, CancellationToken cancellationToken);
}
