/*
 * Argument list for a dispatch call: cArgs values in rgvarg, of which cNamedArgs have ids in
 * rgdispidNamedArgs.
 */
namespace Windows.Win32.System.Com;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct DISPPARAMS_unmanaged
{
    public unsafe global::Windows.Win32.System.Variant.VARIANT_unmanaged* rgvarg;
    public unsafe int* rgdispidNamedArgs;
    public uint cArgs;
    public uint cNamedArgs;
}
