/*
 * Asynchronously returns a thumbnail stream for a disk path, possibly null.
 */
using System.IO;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IThumbnailRetriever
{
    Task<Stream?> RetrieveThumbnail(string diskPath);
}
