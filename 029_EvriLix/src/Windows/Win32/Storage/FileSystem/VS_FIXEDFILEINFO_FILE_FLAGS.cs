/*
 * Bit flags describing a build in a version resource; each value is a distinct bit, so several can
 * be combined with OR.
 */
namespace Windows.Win32.Storage.FileSystem;

[global::System.Flags]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public enum VS_FIXEDFILEINFO_FILE_FLAGS : uint
{
    VS_FF_DEBUG = 0x1,
    VS_FF_PRERELEASE = 0x2,
    VS_FF_PATCHED = 0x4,
    VS_FF_PRIVATEBUILD = 0x8,
    VS_FF_INFOINFERRED = 0x10,
    VS_FF_SPECIALBUILD = 0x20,
}
