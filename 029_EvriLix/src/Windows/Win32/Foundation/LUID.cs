namespace Windows.Win32.Foundation;

/// <summary>
/// The signed high part and unsigned low part together form one 64-bit value.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct LUID
{
    /// <summary>
    /// Type: DWORD
    /// </summary>
    public uint LowPart;

    /// <summary>
    /// Type: LONG
    /// </summary>
    public int HighPart;
}
