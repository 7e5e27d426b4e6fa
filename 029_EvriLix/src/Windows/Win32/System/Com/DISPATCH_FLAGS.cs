/*
 * Bit flags naming the kind of member call: method invocation, property read, property value
 * assignment or reference assignment.
 */
namespace Windows.Win32.System.Com;

[global::System.Flags]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public enum DISPATCH_FLAGS : ushort
{
    DISPATCH_METHOD = 0x1,
    DISPATCH_PROPERTYGET = 0x2,
    DISPATCH_PROPERTYPUT = 0x4,
    DISPATCH_PROPERTYPUTREF = 0x8,
}
