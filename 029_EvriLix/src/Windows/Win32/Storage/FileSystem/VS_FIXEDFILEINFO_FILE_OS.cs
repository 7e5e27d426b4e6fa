/*
 * Operating system values for a version resource, built from two parts: the high word names the
 * base system and the low word the windowing layer.
 */
namespace Windows.Win32.Storage.FileSystem;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public enum VS_FIXEDFILEINFO_FILE_OS : uint
{
    VOS_UNKNOWN = 0x0,
    VOS_DOS = 0x10000,
    VOS_OS216 = 0x20000,
    VOS_OS232 = 0x30000,
    VOS_NT = 0x40000,
    VOS_WINCE = 0x50000,
    VOS__BASE = 0x0,
    VOS__WINDOWS16 = 0x1,
    VOS__PM16 = 0x2,
    VOS__PM32 = 0x3,
    VOS__WINDOWS32 = 0x4,
    /// <summary>
    /// Combined values are the OR of both parts, for example VOS_NT 0x40000 | VOS__WINDOWS32 0x4
    /// gives 0x00040004.
    /// </summary>
    VOS_DOS_WINDOWS16 = 0x00010001,
    VOS_DOS_WINDOWS32 = 0x00010004,
    VOS_OS216_PM16 = 0x00020002,
    VOS_OS232_PM32 = 0x00030003,
    VOS_NT_WINDOWS32 = 0x00040004,
}
