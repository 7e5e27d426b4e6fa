/*
 * Flag bits for sharing an open file; combine READ, WRITE and DELETE with bitwise OR, and use zero
 * for no sharing.
 */
namespace Windows.Win32.Storage.FileSystem;

[global::System.Flags]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public enum FILE_SHARE_MODE : uint
{
    FILE_SHARE_NONE = 0x0,
    FILE_SHARE_DELETE = 0x4,
    FILE_SHARE_READ = 0x1,
    FILE_SHARE_WRITE = 0x2,
}
