using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	/// <summary>
	/// The native type that NativeDestructibleBlock.Destroy hands to its destructor (the same block, seen as itself).
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct kf
	{
		private long _storage;
	}
}
