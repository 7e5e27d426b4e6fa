using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	#region NativeCopyableBlockC
	/// <summary>
	/// Native type with a copy constructor and a destructor.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct NativeCopyableBlockC
	{
		/// <summary>
		/// Opaque 24-byte native value handled only through Module1.ewd and Module1.ewf.
		/// </summary>
		private long _storage;

		/// <summary>
		/// Copy-constructs the native value.
		/// </summary>
		[SpecialName]
		public static unsafe void CopyFrom(NativeCopyableBlockC* _this, NativeCopyableBlockC* _Right)
		{
			if (_this != null)
			{
				// Copy-constructs only into a non-null destination.
				Module1.ewd(_this, _Right);
			}
		}

		/// <summary>
		/// Destroys the native value.
		/// </summary>
		[SpecialName]
		public static unsafe void Destroy(NativeCopyableBlockC* _this)
		{
			Module1.ewf(_this);
		}
	}
	#endregion // NativeCopyableBlockC
}// std
