/*
 * Finds a thumbnail handler for a shell item by trying IThumbnailProvider first and IExtractImage
 * second, both through the shell's thumbnail-handler binding. Each attempt calls BindToHandler,
 * wraps the returned interface in a disposable wrapper and passes ownership to the caller. Only a
 * not-implemented failure moves the search on to the next interface. Any other failure ends the
 * search with null, and unexpected errors are logged.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.COM.Contracts;
using EvriLix.COM.ShellServiceProviders.ThumbnailWrappers;

namespace EvriLix.COM.ShellServiceProviders;

internal class WindowsThumbnailHandlerFactory : IWindowsThumbnailHandlerFactory
{
    private readonly ILogger<WindowsThumbnailHandlerFactory> _logger;

    private const int CLASS_NOT_REGISTERED_ERROR_CODE = -2147221164; // REGDB_E_CLASSNOTREG

    public WindowsThumbnailHandlerFactory(ILogger<WindowsThumbnailHandlerFactory> logger)
    {
        _logger = logger;
    }

    public IWindowsThumbnailHandler? GetThumbnailHandler(
        Windows.Win32.UI.Shell.IShellItem shellItem
    )
    {
        // The first factory that binds successfully wins, so IThumbnailProvider is preferred over
        // IExtractImage.
        foreach (var (referenceIdentifier, bindToHandler) in _thumbnailResolverFactories)
        {
            try
            {
                return bindToHandler(referenceIdentifier, shellItem);
            }
            catch (NotImplementedException)
            {
                // Handler doesn't implement this interface, try the next one.
            }
            catch (COMException e) when (e.ErrorCode == CLASS_NOT_REGISTERED_ERROR_CODE)
            {
                // No handler class is registered for the item, so the search stops here instead of
                // trying the next interface.
                return null;
            }
            catch (InvalidCastException)
            {
                // No thumbnail handler found for file type.
                return null;
            }
            catch (Exception exception)
            {
                // Unexpected failures are logged with the interface id that was being requested,
                // and the search ends.
                _logger.LogError(exception, "Failed to bind to `{ReferenceIdentifier}`.", referenceIdentifier);
                return null;
            }
        }

        // Reached only when every factory threw NotImplementedException.
        return null;
    }

    /// <summary>
    /// Bind-handler id passed to BindToHandler for both interfaces; only the requested interface id
    /// differs.
    /// </summary>
    private static readonly Guid BHID_THUMBNAIL_HANDLER = new ("7b2e650a-8e20-4f4a-b09e-6597afc72fb0");

    /// <summary>
    /// Pairs of interface id and bind function, tried in array order.
    /// </summary>
    private static readonly (Guid, Func<Guid, Windows.Win32.UI.Shell.IShellItem, IWindowsThumbnailHandler>)[] _thumbnailResolverFactories =
    {
        (
            typeof(Windows.Win32.UI.Shell.IThumbnailProvider).GUID,
            BindToThumbnailProvider
        ),
        (
            typeof(Windows.Win32.UI.Shell.IExtractImage).GUID,
            BindToExtractImage
        )
    };

    private static unsafe ThumbnailProviderWrapper BindToThumbnailProvider(
        Guid riid,
        Windows.Win32.UI.Shell.IShellItem shellItem
    )
    {
        // Copied to a local so its address can be taken for BindToHandler.
        var bhidThumbnailHandler = BHID_THUMBNAIL_HANDLER;
        nint windowsThumbnailProviderPtr = 0;

        try
        {
            shellItem.BindToHandler(
                null, // this should be a nullptr IBindCtx
                &bhidThumbnailHandler,
                &riid,
                out windowsThumbnailProviderPtr
            );

            // GetObjectForIUnknown gives the runtime wrapper its own reference, so the raw
            // reference from BindToHandler can be released in finally without invalidating the
            // wrapper.
            return new ThumbnailProviderWrapper(
                (Windows.Win32.UI.Shell.IThumbnailProvider) Marshal.GetObjectForIUnknown(windowsThumbnailProviderPtr)
            );
        }
        finally
        {
            // Zero means the bind returned no interface, so there is nothing to release.
            if (windowsThumbnailProviderPtr != 0)
            {
                Marshal.Release(windowsThumbnailProviderPtr);
            }
        }
    }
    
    private static unsafe ExtractImageWrapper BindToExtractImage(
        Guid riid,
        Windows.Win32.UI.Shell.IShellItem shellItem
    )
    {
        // This is the same binding as above, but it requests IExtractImage; the reference handling
        // and cleanup follow the same pattern.
        var bhidThumbnailHandler = BHID_THUMBNAIL_HANDLER;
        nint extractImagePtr = 0;

        try
        {
            shellItem.BindToHandler(
                null, // this should be a nullptr IBindCtx
                &bhidThumbnailHandler,
                &riid,
                out extractImagePtr
            );

            return new ExtractImageWrapper(
                (Windows.Win32.UI.Shell.IExtractImage) Marshal.GetObjectForIUnknown(extractImagePtr)
            );
        }
        finally
        {
            if (extractImagePtr != 0)
            {
                Marshal.Release(extractImagePtr);
            }
        }
    }
}
