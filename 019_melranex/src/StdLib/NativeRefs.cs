using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace StdLib
{
// Native holders of the core's objects (a shared pointer: the object, then its control block). The managed
// side reads the first word: zero means the holder is empty (see the FromCppOpt methods in ralveria).
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct CppJournal
{
    private long _ptr;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct CppEventReceiver
{
    private long _ptr;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct CppNodeTransaction
{
    private long _ptr;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct CppSearchResultTransaction
{
    private long _ptr;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct CppThumbnailsTransaction
{
    private long _ptr;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct CppTracedBackMarkedNodeTransaction
{
    private long _ptr;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct CppTracedNodeTransaction
{
    private long _ptr;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct NativeShareLinkCreationTransactionRef
{
    private long _ptr;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct InfoTransactionPointer
{
    private long _ptr;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct NativeShareLinkRef
{
    private long _ptr;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct NativeUtilsRef
{
    private long _ptr;
}
}
