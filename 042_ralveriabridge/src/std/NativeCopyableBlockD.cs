using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	#region NativeCopyableBlockD
	/// <summary>
	/// Native type with a copy constructor and a destructor.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct NativeCopyableBlockD
	{
		/// <summary>
		/// Opaque 24-byte native value handled only through Module1.ezc and Module1.ezs.
		/// </summary>
		private long _storage;

		/// <summary>
		/// Copy-constructs the native value.
		/// </summary>
		[SpecialName]
		public static unsafe void CopyFrom(NativeCopyableBlockD* _this, NativeCopyableBlockD* _Right)
		{
			if (_this != null)
			{
				// Copy-constructs only into a non-null destination.
				Module1.ezc(_this, _Right);
			}
		}

		/// <summary>
		/// Destroys the native value.
		/// </summary>
		[SpecialName]
		public static unsafe void Destroy(NativeCopyableBlockD* _this)
		{
			Module1.ezs(_this);
		}
	}
	#endregion // NativeCopyableBlockD
}// std
