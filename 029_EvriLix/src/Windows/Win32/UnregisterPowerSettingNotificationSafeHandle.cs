using System.CodeDom.Compiler;

namespace Windows.Win32;

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public class UnregisterPowerSettingNotificationSafeHandle : global::System.Runtime.InteropServices.SafeHandle
{
	public UnregisterPowerSettingNotificationSafeHandle() : base(INVALID_HANDLE_VALUE, true)
	{
	}

	public UnregisterPowerSettingNotificationSafeHandle(nint preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle)
	{
		SetHandle(preexistingHandle);
	}

	public override bool IsInvalid => (long)this.handle == -1 || (long)this.handle == 0;

	protected override bool ReleaseHandle() => global::Windows.Win32.PInvoke.UnregisterPowerSettingNotification((Windows.Win32.System.Power.HPOWERNOTIFY)this.handle);

	private static readonly global::System.IntPtr INVALID_HANDLE_VALUE = new(-1);
}
