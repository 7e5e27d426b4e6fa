using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	#region NativeDestructibleBlock
	/// <summary>
	/// Native type with a destructor.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 48)]
	internal struct NativeDestructibleBlock
	{
		/// <summary>
		/// Opaque 48-byte native value; it can only be destroyed, because no copy routine is
		/// exposed for it.
		/// </summary>
		private long _storage;

		/// <summary>
		/// Destroys the native value.
		/// </summary>
		[SpecialName]
		public static unsafe void Destroy(NativeDestructibleBlock* _this)
		{
			// Casts the pointer to kf* before passing it to the release routine.
			Module1.etb((kf*)_this);
		}
	}
	#endregion // NativeDestructibleBlock
}// std
