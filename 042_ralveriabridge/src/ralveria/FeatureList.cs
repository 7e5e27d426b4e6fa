namespace ralveria
{
	/// <summary>
	/// Native feature list: one byte, the trash-bin flag (see ralveria_bridge.FeatureList.FromCpp/ToCpp).
	/// </summary>
	[global::System.Runtime.CompilerServices.NativeCppClass]
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=1)]
	internal struct FeatureList
	{
		byte _trashBin;
	}
}
