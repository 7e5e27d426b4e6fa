/*
 * Holds a single Version character followed by the Vector field of type __CHAR_129, laid out in
 * declaration order.
 */
namespace Windows.Win32.System.CorrelationVector;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct CORRELATION_VECTOR
{
    public Windows.Win32.Foundation.CHAR Version;

    public Windows.Win32.Foundation.__CHAR_129 Vector;
}
