using System.Runtime.InteropServices;

namespace EvriLix.SystemBase.WinApi.Interfaces
{
    /// <summary>
    /// The shell item that SHCreateItemFromParsingName gives; its callers only cast it to
    /// IShellItemImageFactory, so none of its own methods are declared.
    /// </summary>
    [ComImport]
    [Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItem
    {
    }
}
