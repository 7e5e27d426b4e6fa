using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace Djinni
{
/// <summary>
/// The 8-byte native handle that NativeHandleStruct.Destroy releases.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeHandleBase
{
    private long _handle;
}
}
