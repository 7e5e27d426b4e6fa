/*
 * Chooses the origin a file pointer move is measured from: the start, the current position or the
 * end.
 */
namespace Windows.Win32.Storage.FileSystem;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public enum SET_FILE_POINTER_MOVE_METHOD : uint
{
    FILE_BEGIN = 0x0,
    FILE_CURRENT = 0x1,
    FILE_END = 0x2,
}
