/*
 * Declares abstract callbacks for node, access, invitation and cache updates, loss of
 * authorization, maintenance and background errors, along with an 8-byte native handle struct
 * whose Destroy passes its slot to Module1.uwx.
 */
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
namespace ralveria
{
public abstract partial class EventReceiver
{
    public abstract void NodesUpdated(Uuid journalId);
    public abstract void AccessUpdated(Uuid journalId);
    public abstract void InvitationsUpdated();
    public abstract void CacheUpdateStarted(Uuid journalId, long entriesCount, Transaction transaction);
    public abstract void Unauthorized();
    public abstract void MaintenanceStarted(Task promise);
    public abstract void BackgroundError(Error error);
    internal static unsafe EventReceiver FromCpp(StdLib.CppEventReceiver* cpp)
    {
        // FromCpp forwards to FromCppOpt, so both give the same result for a given pointer.
        return EventReceiver.FromCppOpt(cpp);
    }
}
}
namespace Djinni
{
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeHandleStruct
{
    private long _handle;
    [SpecialName]
    public static unsafe void Destroy(NativeHandleStruct* handle)
    {
        Module1.uwx((NativeHandleBase*)handle);
    }
}
}
