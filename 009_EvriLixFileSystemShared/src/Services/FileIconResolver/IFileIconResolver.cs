/*
 * Gets a generic icon for a path synchronously, or tries asynchronously to load a thumbnail,
 * reporting failure through Result.
 */
using System.Threading.Tasks;
using System.Windows.Media;
using EvriLix.Core.Functional;

namespace EvriLix.FileSystem.Shared.Services.FileIconResolver;

public interface IFileIconResolver
{
    ImageSource? GetGenericIcon(string path);

    Task<Result<ImageSource>> TryGetThumbnail(string path, bool isFolder);
}
