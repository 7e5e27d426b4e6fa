using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	#region NativeCopyableBlockA
	/// <summary>
	/// Native type with a copy constructor and a destructor.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct NativeCopyableBlockA
	{
		/// <summary>
		/// Opaque 24-byte native value; its contents are handled only through Module1.eqb and
		/// Module1.eqe.
		/// </summary>
		private long _storage;

		/// <summary>
		/// Copy-constructs the native value.
		/// </summary>
		[SpecialName]
		public static unsafe void CopyFrom(NativeCopyableBlockA* _this, NativeCopyableBlockA* _Right)
		{
			if (_this != null)
			{
				// Copy-constructs only into a non-null destination; the source is not checked.
				Module1.eqb(_this, _Right);
			}
		}

		/// <summary>
		/// Destroys the native value.
		/// </summary>
		[SpecialName]
		public static unsafe void Destroy(NativeCopyableBlockA* _this)
		{
			Module1.eqe(_this);
		}
	}
	#endregion // NativeCopyableBlockA
}// std
