/*
 * Win32 share-mode bits. FILE_SHARE_NONE is zero, so bit tests never select it.
 */
namespace EvriLix.FileSystem.Mounter.Arbiter
{
    public enum WinNtShareMode
    {
        FILE_SHARE_NONE = 0x0000_0000,
        FILE_SHARE_DELETE = 0x0000_0004,
        FILE_SHARE_READ = 0x0000_0001,
        FILE_SHARE_WRITE = 0x0000_0002,
    }
}
