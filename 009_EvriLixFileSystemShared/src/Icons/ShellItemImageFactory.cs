using System;
using System.Drawing;
using System.Runtime.InteropServices;
using EvriLix.SystemBase.WinApi;
using EvriLix.SystemBase.WinApi.Data;
using EvriLix.SystemBase.WinApi.Interfaces;

namespace EvriLix.FileSystem.Shared.Icons;

/// <summary>
/// Gets a file icon or thumbnail through the shell item image factory.
/// </summary>
public static class ShellItemImageFactory
{
    public static ShellImageSize DefaultImageSize { get; set; } = ShellImageSize.Large;

    private static readonly Guid _iidShellItem = new Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"); // IShellItem

    public static Bitmap GetImage(string filename, ShellImageSize imageSize, bool iconOnly)
    {
        if (filename == null)
            throw new ArgumentNullException(nameof(filename));

        // Is the filetype an image? If so, we want the thumbnail, not the file-icon!
        SIIGBF isImageFlag = iconOnly || !FileExtensionsHelper.IsImageExtension(filename)
                                         ? SIIGBF.SIIGBF_ICONONLY  // Just get the file icon, don't resize image/get thumb.
                                         : SIIGBF.SIIGBF_THUMBNAILONLY;

        return GetBitmap(filename, imageSize, isImageFlag);
    }

    /// <summary>
    /// Returns null when no shell item can be made from the path or when thumbnail extraction
    /// fails. Any other failing HRESULT is thrown as an exception.
    /// </summary>
    private static Bitmap GetBitmap(string filename, ShellImageSize imageSize, SIIGBF isImageFlag)
    {
        IShellItem newItem;

        if (Shell32.SHCreateItemFromParsingName(filename, IntPtr.Zero, _iidShellItem, out newItem) != HResult.Ok)
            return null;

        // The request is square; the numeric value of imageSize gives both sides.
        var nativeSize = new SIZE((int)imageSize, (int)imageSize);
        // BIGGERSIZEOK lets the shell return a bitmap larger than the requested size.
        var hr = ((IShellItemImageFactory)newItem).GetImage(nativeSize, SIIGBF.SIIGBF_BIGGERSIZEOK | isImageFlag, out var iBitmap);

        // Return null if thumbnail-extraction failed.
        // Throw the exception in all other cases.
        if (hr == HResult.WTS_E_FAILEDEXTRACTION)
            return null;

        if (hr != HResult.Ok)
        {
            Marshal.ThrowExceptionForHR((int)hr);
            return null;
        }
        
        try
        {
            var bmp = Image.FromHbitmap(iBitmap);

            // Make sure default-file-icons have a transparent background.
            if (isImageFlag == SIIGBF.SIIGBF_ICONONLY)
                bmp.MakeTransparent(Color.Black);
            
            return bmp;
        }
        finally
        {
            // The managed copy made by FromHbitmap stays valid after the native handle is deleted.
            Gdi32.DeleteObject(iBitmap);
        }
    }
}
