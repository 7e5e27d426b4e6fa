using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	#region NativeCopyableBlockB
	/// <summary>
	/// Native type with a copy constructor and a destructor.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct NativeCopyableBlockB
	{
		/// <summary>
		/// Opaque 24-byte native value handled only through Module1.euc and Module1.euf.
		/// </summary>
		private long _storage;

		/// <summary>
		/// Copy-constructs the native value.
		/// </summary>
		[SpecialName]
		public static unsafe void CopyFrom(NativeCopyableBlockB* _this, NativeCopyableBlockB* _Right)
		{
			if (_this != null)
			{
				// Copy-constructs only into a non-null destination.
				Module1.euc(_this, _Right);
			}
		}

		/// <summary>
		/// Destroys the native value.
		/// </summary>
		[SpecialName]
		public static unsafe void Destroy(NativeCopyableBlockB* _this)
		{
			Module1.euf(_this);
		}
	}
	#endregion // NativeCopyableBlockB
}// std
