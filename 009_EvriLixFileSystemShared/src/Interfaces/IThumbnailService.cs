/*
 * Declares icon and thumbnail lookups that return WPF images. It covers shell thumbnails, icons by
 * type, extension, file name or executable, and folder icons. It also covers converting images to
 * and from bytes and composing several images into one bitmap of a given size.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvriLix.FileSystem.Shared.Icons.Enums;

namespace EvriLix.FileSystem.Shared.Interfaces;

public interface IThumbnailService
{
    ImageSource GetShellFileThumbnail(string path, IconSize iconSize);

    byte[]? GetShellThumbnailBytes(string path);

    ImageSource? GetFileTypeIcon(string path, IconSize iconSize, bool isFolder);

    ImageSource? GetDefaultFileInfo();

    ImageSource ResolveFolderIcon(IconSize iconSize, bool isFilled);

    ImageSource? FindIconForFilename(string fileName, bool large);

    ImageSource? FindIconForExecutable(string fileName, bool large);

    ImageSource? DecodeImage(byte[] imageBytes);

    byte[]? EncodeImage(ImageSource? icon);

    BitmapSource GetRenderTargetBitmapFromControl(ImageSource[] items, Size size, int iconOffset);
}
