/*
 * Exposes the static IconManager through the IThumbnailService interface. Each member forwards its
 * arguments unchanged to the IconManager method of the same name. The exception is GetFileIcon,
 * which always passes true as an extra third argument.
 */
using EvriLix.FileSystem.Shared.Icons.Enums;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.SystemBase.Utils;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;

namespace EvriLix.FileSystem.Shared.Icons;

/// <summary>
/// Registered in the global scope with multiple consumers allowed, as the AppScope attribute
/// states.
/// </summary>
[AppScope(Scope.Global, multiConsumer: true)]
public class ThumbnailService : IThumbnailService
{
    /// <summary>
    /// path is nullable here although the interface declares it non-nullable; a null is passed to
    /// IconManager as is.
    /// </summary>
    public ImageSource GetShellFileThumbnail(string? path, IconSize iconSize) =>
        IconManager.GetShellFileThumbnail(path, iconSize);

    public byte[]? GetShellThumbnailBytes(string path) =>
        IconManager.GetShellThumbnailBytes(path);

    public ImageSource? GetFileTypeIcon(string path, IconSize iconSize, bool isFolder) =>
        IconManager.GetFileTypeIcon(path, iconSize, isFolder);

    /// <summary>
    /// The third IconManager argument is fixed to true; callers of this service cannot change it.
    /// </summary>
    public ImageSource? GetFileIcon(string extension, bool large) =>
        IconManager.GetFileIcon(extension, large, true);

    public ImageSource? GetDefaultFileInfo() =>
        IconManager.GetDefaultFileInfo();

    public ImageSource? ResolveFolderIcon(IconSize iconSize, bool isFilled) =>
        IconManager.ResolveFolderIcon(iconSize, isFilled);

    public ImageSource? FindIconForFilename(string fileName, bool large) =>
        IconManager.FindIconForFilename(fileName, large);

    public ImageSource? FindIconForExecutable(string fileName, bool large) =>
        IconManager.FindIconForExecutable(fileName, large);

    public ImageSource? DecodeImage(byte[] imageBytes) =>
        IconManager.DecodeImage(imageBytes);

    public byte[]? EncodeImage(ImageSource? icon) =>
        IconManager.EncodeImage(icon);

    public BitmapSource GetRenderTargetBitmapFromControl(ImageSource[] items, Size size, int iconOffset) =>
        IconManager.GetRenderTargetBitmapFromControl(items, size, iconOffset);
}
