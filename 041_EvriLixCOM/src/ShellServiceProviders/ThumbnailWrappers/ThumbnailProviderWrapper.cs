/*
 * Wraps an IThumbnailProvider so its COM reference can be released at a known point, and forwards
 * GetThumbnail calls to it until Dispose runs.
 */
using System.Runtime.InteropServices;
using EvriLix.COM.Contracts;

namespace EvriLix.COM.ShellServiceProviders.ThumbnailWrappers;

/// <summary>
/// Provides a wrapper around <see cref="Windows.Win32.UI.Shell.IThumbnailProvider"/> to allow for disposal.
/// </summary>
internal class ThumbnailProviderWrapper : IWindowsThumbnailHandler
{
    private readonly Windows.Win32.UI.Shell.IThumbnailProvider _thumbnailProvider;

    public ThumbnailProviderWrapper(Windows.Win32.UI.Shell.IThumbnailProvider thumbnailProvider)
    {
        _thumbnailProvider = thumbnailProvider;
    }

    public unsafe void GetThumbnail(uint size, Windows.Win32.Graphics.Gdi.HBITMAP* bitmap, Windows.Win32.UI.Shell.WTS_ALPHATYPE* alphaType)
    {
        // Calls made after Dispose are rejected because the underlying COM object has already been
        // released.
        if (_disposedValue)
        {
            throw new ObjectDisposedException(nameof(ThumbnailProviderWrapper));
        }

        _thumbnailProvider.GetThumbnail(size, bitmap, alphaType);
    }

    #region IDisposable Support

    private bool _disposedValue = false;

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                // Runs only on explicit disposal; the flag set below makes sure ReleaseComObject
                // is called at most once.
                Marshal.ReleaseComObject(_thumbnailProvider);
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Nie zmieniaj tego kodu. Umieść kod czyszczący w metodzie „Dispose(bool disposing)”.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
