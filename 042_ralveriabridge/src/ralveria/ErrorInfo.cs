using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ralveria
{
	#region ErrorInfo
	/// <summary>
	/// Native ralveria::ErrorInfo.
	/// </summary>
	[UnsafeValueType]
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 40)]
	internal struct ErrorInfo
	{
		/// <summary>
		/// Opaque 40-byte native value; it has a copy routine but no destructor wrapper.
		/// </summary>
		private long _storage;

		/// <summary>
		/// Copy-constructs the native value.
		/// </summary>
		[SpecialName]
		public static unsafe void CopyFrom(ErrorInfo* _this, ErrorInfo* _Right)
		{
			if (_this != null)
			{
				// Copy-constructs only into a non-null destination.
				Module1.ert(_this, _Right);
			}
		}
	}
	#endregion // ErrorInfo
}// ralveria
