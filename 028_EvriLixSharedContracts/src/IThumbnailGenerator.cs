/*
 * Asynchronously returns thumbnail bytes for a path; the result may be null.
 */
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IThumbnailGenerator
{
    Task<byte[]?> RetrieveThumbnail(string path);
}
