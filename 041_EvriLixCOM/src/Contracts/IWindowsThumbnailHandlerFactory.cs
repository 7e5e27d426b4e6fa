/*
 * Contract for resolving a shell item to a thumbnail handler, where a null result means no handler
 * was obtained.
 */
using Windows.Win32.Foundation;
using Windows.Win32.System.Com;

namespace EvriLix.COM.Contracts;
using SIZE = Windows.Win32.Foundation.SIZE;
using Windows.Win32.UI.Shell;

internal interface IWindowsThumbnailHandlerFactory
{
    IWindowsThumbnailHandler? GetThumbnailHandler(Windows.Win32.UI.Shell.IShellItem shellItem);
}
