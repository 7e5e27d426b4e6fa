/*
 * Names the uint results of a wait, from 0 up to 0xFFFFFFFF.
 */
namespace Windows.Win32.Foundation;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public enum WAIT_EVENT : uint
{
    WAIT_OBJECT_0 = 0x00000000u,
    WAIT_ABANDONED = 0x00000080u,
    /// <summary>
    /// Shares 0x80 with WAIT_ABANDONED, so ToString on that value may give either name.
    /// </summary>
    WAIT_ABANDONED_0 = 0x00000080u,
    WAIT_IO_COMPLETION = 0x000000C0u,
    WAIT_TIMEOUT = 0x00000102u,
    WAIT_FAILED = 0xFFFFFFFFu,
}
