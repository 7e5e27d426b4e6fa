using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	#region exception_ptr
	/// <summary>
	/// Implements the class std::exception_ptr (from header exception).
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct exception_ptr
	{
		/// <summary>
		/// Opaque 16-byte block matching the native layout; only the first eight bytes are named,
		/// and the rest is reached through the size attribute.
		/// </summary>
		private long _storage;

		/// <summary>
		/// Implements the copy constructor std::exception_ptr::exception_ptr (from header exception).
		/// </summary>
		[SpecialName]
		public static unsafe void CopyFrom(exception_ptr* _this, exception_ptr* _Right)
		{
			if (_this != null)
			{
				// Copying is skipped when the destination is null, while the source is passed on
				// unchecked.
				Module1.__ExceptionPtrCopy((void*)_this, (void*)_Right);
			}
		}

		/// <summary>
		/// Implements the destructor std::exception_ptr::~exception_ptr (from header exception).
		/// </summary>
		[SpecialName]
		public static unsafe void Destroy(exception_ptr* _this)
		{
			// No null check is made here, unlike CopyFrom.
			Module1.__ExceptionPtrDestroy((void*)_this);
		}
	}
	#endregion // exception_ptr
}// std
