/*
 * Adapts a shell IExtractImage object to the thumbnail-handler contract. GetThumbnail first
 * describes the request to the object through GetLocation, giving a square size and a colour
 * depth, and then calls Extract to produce the bitmap. The wrapper holds the COM reference and
 * releases it on Dispose.
 */
using System.Runtime.InteropServices;
using EvriLix.COM.Contracts;
using SIZE = Windows.Win32.Foundation.SIZE;

namespace EvriLix.COM.ShellServiceProviders.ThumbnailWrappers;

internal class ExtractImageWrapper : IWindowsThumbnailHandler
{
    private readonly Windows.Win32.UI.Shell.IExtractImage _extractImage;

    public ExtractImageWrapper(Windows.Win32.UI.Shell.IExtractImage extractImage)
    {
        _extractImage = extractImage;
    }

    public unsafe void GetThumbnail(uint size, Windows.Win32.Graphics.Gdi.HBITMAP* bitmap, Windows.Win32.UI.Shell.WTS_ALPHATYPE* alphaType)
    {
        *bitmap = Windows.Win32.Graphics.Gdi.HBITMAP.Null;
        *alphaType = Windows.Win32.UI.Shell.WTS_ALPHATYPE.WTSAT_ARGB;

        // Passed by reference to GetLocation, which may change it; the value is not read
        // afterwards.
        uint somePriority = 0;
        // IExtractImage.GetLocation requires a native path buffer (2048 characters).
        nint unmanagedMemory = Marshal.AllocCoTaskMem(4096);
        try
        {
            var location = new Windows.Win32.Foundation.PWSTR((char*) unmanagedMemory.ToPointer());
            // The request is square, so a size of 256 becomes 256 x 256.
            var requestedSize = new SIZE((int) size, (int) size);
            uint requestedColourDepth = 32; // Recommended colour depth in bits per pixel
            uint flags = 0;
            _extractImage.GetLocation(location, 2048, ref somePriority, &requestedSize, requestedColourDepth, ref flags);

            // Extract writes straight through the caller's pointer; if GetLocation throws, *bitmap
            // keeps the Null value set at the start.
            _extractImage.Extract(bitmap);
        }
        finally
        {
            // Runs in finally so the path buffer is freed even when either COM call throws.
            Marshal.FreeCoTaskMem(unmanagedMemory);
        }
    }

    #region IDisposable Support

    /// <summary>
    /// Turns repeated Dispose calls into no-ops, so the COM object is released at most once.
    /// </summary>
    private bool _disposedValue = false;

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                Marshal.ReleaseComObject(_extractImage);
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
