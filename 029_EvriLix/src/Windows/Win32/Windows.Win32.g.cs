namespace Windows.Win32
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public class WindowsDeleteStringSafeHandle : global::System.Runtime.InteropServices.SafeHandle
    {
        private static readonly nint INVALID_HANDLE_VALUE = (global::System.IntPtr)0;

        public WindowsDeleteStringSafeHandle()
            : base(INVALID_HANDLE_VALUE, ownsHandle: true)
        {
        }

        public WindowsDeleteStringSafeHandle(nint preexistingHandle, bool ownsHandle = true)
            : base(INVALID_HANDLE_VALUE, ownsHandle)
        {
            SetHandle(preexistingHandle);
        }

        public override bool IsInvalid => false;

        protected override bool ReleaseHandle()
        {
            return Windows.Win32.PInvoke.WindowsDeleteString((Windows.Win32.System.WinRT.HSTRING)(handle)) == Windows.Win32.Foundation.HRESULT.S_OK;
        }
    }
}
