/*
 * Contract for a disposable thumbnail source that writes a bitmap handle and its alpha type for a
 * requested size.
 */
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;
using Windows.Win32.UI.Shell;

namespace EvriLix.COM.Contracts;

internal interface IWindowsThumbnailHandler : IDisposable
{
    unsafe void GetThumbnail(uint size, HBITMAP* bitmap, WTS_ALPHATYPE* alphaType);
}
