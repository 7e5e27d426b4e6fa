/*
 * Win32 create disposition values, 1 to 5, which PostCreateFile casts its raw argument into.
 */
namespace EvriLix.FileSystem.Mounter.Arbiter
{
    public enum WinNtCreateDisposition
    {
        CREATE_NEW = 0x0000_0001,
        CREATE_ALWAYS = 0x0000_0002,
        OPEN_EXISTING = 0x0000_0003,
        OPEN_ALWAYS = 0x0000_0004,
        TRUNCATE_EXISTING = 0x0000_0005,
    }
}
