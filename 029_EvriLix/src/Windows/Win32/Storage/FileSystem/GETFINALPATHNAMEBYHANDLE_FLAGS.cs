/*
 * Options for resolving a handle's final path: low values pick the volume name form, and 0x8 asks
 * for the opened name.
 */
namespace Windows.Win32.Storage.FileSystem;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public enum GETFINALPATHNAMEBYHANDLE_FLAGS : uint
{
    VOLUME_NAME_DOS = 0x0,
    VOLUME_NAME_GUID = 0x1,
    VOLUME_NAME_NT = 0x2,
    VOLUME_NAME_NONE = 0x4,
    /// <summary>
    /// Shares zero with VOLUME_NAME_DOS, so passing zero selects both defaults together.
    /// </summary>
    FILE_NAME_NORMALIZED = 0x0,
    FILE_NAME_OPENED = 0x8,
}
