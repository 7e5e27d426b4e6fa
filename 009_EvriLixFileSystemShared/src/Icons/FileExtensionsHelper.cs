/*
 * Reports whether a file path's extension, as returned by IO.GetExtension, exactly matches one of
 * six fixed image extensions.
 */
using System.Linq;
using EvriLix.SystemBase;

namespace EvriLix.FileSystem.Shared.Icons
{
	internal static class FileExtensionsHelper
	{
		private static readonly string[] _imageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".tiff", ".ico" };

		public static bool IsImageExtension(string filePath)
		{
			var extension = IO.GetExtension(filePath);
            return _imageExtensions.Any(x => x == extension);
		}
	}
}
