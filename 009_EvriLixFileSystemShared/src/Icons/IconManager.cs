/*
 * Produces WPF ImageSource icons and thumbnails for files and folders, mostly through
 * ShellItemImageFactory, with bundled resource images as fallbacks when a shell call fails.
 * File-type icons are cached per extension in two dictionaries, one for large requests and one for
 * small, so repeat lookups skip the shell. Image files asked for as real thumbnails bypass that
 * cache. Shell images are frozen before they are returned. Helpers convert icons to and from PNG
 * bytes and stack several icons into one bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvriLix.FileSystem.Shared.Icons.Enums;
using EvriLix.SharedResources.Properties;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Extensions;
using EvriLix.SystemBase.WinApi;
using EvriLix.SystemBase.WinApi.Data;
using Brushes = System.Windows.Media.Brushes;
using CharSet = System.Runtime.InteropServices.CharSet;
using ImageSource = System.Windows.Media.ImageSource;
using PixelFormats = System.Windows.Media.PixelFormats;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Visual = System.Windows.Media.Visual;

namespace EvriLix.FileSystem.Shared.Icons
{
	using Resources = EvriLix.SharedResources.Properties.Resources;

	public static class IconManager
	{
		const double DEFAULT_DPI = 96;
		private const bool USE_THUMBNAIL_PROVIDER = true;

		static readonly Dictionary<string, ImageSource> _smallIconCache = new Dictionary<string, ImageSource>();
		static readonly Dictionary<string, ImageSource> _largeIconCache = new Dictionary<string, ImageSource>();

		static readonly ImageSource defaultIcon = System.Drawing.SystemIcons.Application.ToImageSource();

		public static ImageSource GetShellFileThumbnail(string path, IconSize iconSize)
		{
			try
			{
				// An unknown size throws here, but the general catch below turns that into the
				// bundled file image instead of letting it escape.
				ShellImageSize imageSize = iconSize switch
				{
					IconSize.Small => ShellImageSize.Small,
					IconSize.Medium => ShellImageSize.Medium,
					IconSize.Large => ShellImageSize.Large,
					_ => throw new ArgumentOutOfRangeException(nameof(iconSize), iconSize, null)
				};

				// A null thumbnail from the shell falls back to the extension's file-type icon.
				return GetShellFileThumbnail(path, imageSize) ?? TryGetFileTypeIcon(path, iconSize);
			}
			catch (PathTooLongException E)
			{
				// Too-long paths skip the thumbnail and go straight to the file-type icon, which
				// itself falls back to the bundled image on failure.
				return TryGetFileTypeIcon(path, iconSize);
			}
			catch (Exception E)
			{
				return Resources.file_481.ToImageSource();
			}
		}

		/// <summary>
		/// Gets a Shell thumbnail as a PNG-encoded byte array
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static byte[] GetShellThumbnailBytes(string path)
		{
			// Yields null when the thumbnail is not a BitmapSource, because EncodeImage only
			// encodes that type.
			return EncodeImage(GetShellFileThumbnail(path, ShellItemImageFactory.DefaultImageSize));
		}
		private static ImageSource GetShellFileThumbnail(string path, ShellImageSize imageSize)
		{
			var iconImage = ShellItemImageFactory.GetImage(path, imageSize, false);

			var icon = iconImage?.ToImageSource();

			// Freezing makes the ImageSource read-only, so it can be used from threads other than
			// the one that built it.
			icon?.Freeze();

			return icon;
		}
		
		public static ImageSource GetFileTypeIcon(string path, IconSize iconSize, bool isFolder)
		{
			if (!isFolder) {
				return TryGetFileTypeIcon(path, iconSize);
			}

			return ResolveFolderIcon(iconSize, false);
		}

		private static ImageSource TryGetFileTypeIcon(string path, IconSize iconSize)
		{
			try {
				// Every size except Small asks for a large icon, and iconOnly is true, so the
				// extension cache is always consulted.
				return GetFileIcon(path, iconSize != IconSize.Small, true);
			}
			catch (Exception) {
				return GetDefaultFileInfo();
			}
		}

		public static ImageSource GetDefaultFileInfo()
		{
			return Resources.file_481.ToImageSource();
		}

		public static ImageSource DecodeImage(byte[] imageBytes)
		{
			using (var stream = new MemoryStream(imageBytes))
			{
				BitmapImage bitmap = new BitmapImage();
				bitmap.BeginInit();
				// OnLoad reads the whole stream during EndInit, so the stream can be disposed as
				// soon as the method returns.
				bitmap.CacheOption = BitmapCacheOption.OnLoad;
				bitmap.StreamSource = stream;
				bitmap.EndInit();
				return bitmap;
			}
		}

		public static byte[] EncodeImage(ImageSource icon)
		{
			byte[] encodedImage = null;

			// Anything that is not a BitmapSource, null included, yields null rather than
			// throwing.
			if (icon is BitmapSource bitmapSource)
			{
				PngBitmapEncoder encoder = new PngBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

				using (var iconStream = new MemoryStream())
				{
					encoder.Save(iconStream);
					encodedImage = iconStream.ToArray();
				}
			}

			return encodedImage;
		}

		public static BitmapSource GetRenderTargetBitmapFromControl(ImageSource[] items, Size size, int iconOffset)
		{
			if (items == null || items.Length < 1)
			{
				return null;
			}

			var target = new RenderTargetBitmap((int)size.Width, (int)size.Height, DEFAULT_DPI, DEFAULT_DPI, PixelFormats.Pbgra32);

			var visual = new DrawingVisual();
			var context = visual.RenderOpen();

			// Each item is a square that shrinks by one offset per extra item, so the last one
			// ends at the right edge. For example, width 64, three items and offset 8 give
			// 48-pixel squares at (0,0), (8,8) and (16,16). Later items are drawn over earlier
			// ones, and only the width sets the square's size.
			var itemSize = size.Width - ((items.Length - 1) * iconOffset);
			var offset = 0;

			foreach (var iconImageSource in items)
			{
				context.DrawRectangle(new ImageBrush(iconImageSource), null, new Rect(offset, offset, itemSize, itemSize));
				offset += iconOffset;
			}

			// The drawing context has to be closed before Render, or the visual has no content to
			// draw.
			context.Close();

			target.Render(visual);

			return target;
		}


		public static ImageSource FindIconForFilename(string fileName, bool large)
		{
			string ext = Path.GetExtension(fileName);

			// Path.GetExtension returns null only for a null name; an extensionless name gives an
			// empty string and goes on to GetFileIcon.
			if (ext == null)
			{
				return Resources.file_481.ToImageSource();
			}

			// Executables are matched without regard to case, and their icon is extracted from the
			// file itself instead of looked up by extension.
			if (ext.ToLowerInvariant() == ".exe")
			{
				return ExtractExecutableFileIcon(fileName);
			}
			
			return GetFileIcon(fileName, large, true);
		}

		/// <summary>
		/// Routes names the same way as FindIconForFilename, except that a null name gets the
		/// system application icon instead of the bundled file image.
		/// </summary>
		public static ImageSource FindIconForExecutable(string fileName, bool large)
		{
			var extension = Path.GetExtension(fileName);

			if (extension == null)
			{
				return defaultIcon;
			}

			if (extension.ToLowerInvariant() != ".exe") {
				return GetFileIcon(fileName, large, true);
			}

			return ExtractExecutableFileIcon(fileName);
		}

		public static ImageSource GetFileIcon(string fileName, bool large, bool iconOnly)
		{
			ImageSource icon = null;

			try
			{
				var extension = IO.GetExtension(fileName);
				
				// The cache is keyed only by extension. It serves icon-only requests and non-image
				// files, while a real thumbnail of an image file is neither read from nor stored
				// in it.
				bool isIconFileType = iconOnly || !FileExtensionsHelper.IsImageExtension(fileName);
				
				var cache = large ? _largeIconCache : _smallIconCache;

				if (isIconFileType && cache.TryGetValue(extension, out icon))
				{
					return icon;
				}

				// Large requests map to the shell's Large size and small ones to Medium, not
				// Small.
				icon = ShellItemImageFactory.GetImage(fileName, large ? ShellImageSize.Large : ShellImageSize.Medium, iconOnly).ToImageSource();
				
				icon?.Freeze();

				if (isIconFileType) {
					cache.Add(extension, icon);
				}
			}
			catch {
				// Any failure returns the bundled file image and leaves the cache unchanged.
				return GetDefaultFileInfo();
			}

			return icon;
		}

		public static ImageSource ResolveFolderIcon(IconSize iconSize, bool isFilled)
		{
			// Small and Medium share the medium resources; only Large has its own pair, and any
			// other value gets the empty medium folder.
			switch (iconSize)
			{
				case IconSize.Large:
                    if (isFilled) {
						return Resources.FolderFullLarge.ToImageSource();
					}
					return Resources.FolderEmptyLarge.ToImageSource();
				
				case IconSize.Medium:
				case IconSize.Small:
					if (isFilled) {
						return Resources.FolderFullMedium.ToImageSource();
					}
					return Resources.FolderEmptyMedium.ToImageSource();

				default:
					return Resources.FolderEmptyMedium.ToImageSource();
			}
		}
		
		private static ImageSource ExtractExecutableFileIcon(string fileName)
		{
			return System.Drawing.Icon.ExtractAssociatedIcon(fileName).ToImageSource();
		}

		/// <summary>
		/// Wraps SHGetFileInfo; its own IconSize enum hides the outer one inside this class.
		/// </summary>
		private static class IconReader
		{
			private const uint ShgfiIcon = 0x100;
			private const uint ShgfiUseFileAttributes = 0x10;
			private const uint ShgfiLinkOverlay = 0x8000;
			private const uint ShgfiSmallicon = 0x1;
			private const uint FileAttributeNormal = 0x80;

			public enum IconSize
			{
				Large = 0,
				Small = 1,
			}
			
			public static ImageSource GetFileIcon(string name, IconSize size, bool linkOverlay)
			{
				var shfi = default(Shfileinfo);

				// With SHGFI_USEFILEATTRIBUTES the shell picks the icon from the name and the
				// normal-file attribute, so the file need not exist.
				const uint UU_FLAGS = ShgfiIcon | ShgfiUseFileAttributes;
				var flags = UU_FLAGS;

				if (linkOverlay)
				{
					// The flag bits do not overlap, so adding them works like a bitwise OR.
					flags += ShgfiLinkOverlay;
				}

				if (IconSize.Small == size)
				{
					flags += ShgfiSmallicon;
				}
				else
				{
                    flags += 0;
				}

				Shell32.SHGetFileInfo(name, FileAttributeNormal, ref shfi, (uint)Marshal.SizeOf(shfi), flags);

				var bitmapSource = Imaging.CreateBitmapSourceFromHIcon(
						shfi.HIcon,
						Int32Rect.Empty,
						BitmapSizeOptions.FromEmptyOptions()
					);
				
				// SHGetFileInfo leaves the icon handle with the caller, so it is destroyed once
				// the WPF bitmap has been made from it.
				NativeMethods.DestroyIcon(shfi.HIcon);

				return bitmapSource;
			}
		}
	}
}
