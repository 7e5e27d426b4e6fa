/*
 * General file kinds recorded in a version resource; the values skip 6, so they are not a
 * contiguous range.
 */
namespace Windows.Win32.Storage.FileSystem;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public enum VS_FIXEDFILEINFO_FILE_TYPE
{
    VFT_UNKNOWN = 0x0,
    VFT_APP = 0x1,
    VFT_DLL = 0x2,
    VFT_DRV = 0x3,
    VFT_FONT = 0x4,
    VFT_VXD = 0x5,
    VFT_STATIC_LIB = 0x7,
}
