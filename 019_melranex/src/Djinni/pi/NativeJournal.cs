using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace Djinni.pi
{
/// <summary>
/// The 32-byte native block that holds a journal reference (JournalObjectHandle frees it with that size).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct NativeJournal
{
    private long _ptr;
}
}
