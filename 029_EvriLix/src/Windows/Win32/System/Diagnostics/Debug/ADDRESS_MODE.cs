/*
 * Lists the four addressing schemes an ADDRESS64 can carry, numbered 0 through 3, with flat as 3.
 */
namespace Windows.Win32.System.Diagnostics.Debug;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public enum ADDRESS_MODE : int
{
    AddrMode1616 = 0,

    AddrMode1632 = 1,

    AddrModeReal = 2,

    AddrModeFlat = 3,
}
