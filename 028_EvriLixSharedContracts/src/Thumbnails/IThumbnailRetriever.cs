/*
 * Returns the thumbnail for a file, given by its disk path, as a Stream.
 */
namespace EvriLix.Shared.Contracts.Thumbnails;

public interface IThumbnailRetriever
{
    Task<Stream> RetrieveThumbnail(string diskPath);
}
