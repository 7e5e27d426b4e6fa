/*
 * Supplies static pointer-level helpers that other parts of Module1 call to move data between
 * native memory and managed tasks. Uuid arrays are sized in 16-byte elements, with a count bound
 * that keeps the byte size from overflowing, and MaxElementCount reports that same bound. Each
 * result kind (object, invitation list, user list, content hash, node list, node, long,
 * soft-deleted, directory, slim nodes) has its own check, construct and destroy helpers, and each
 * check reads an 8-byte value at the start of a slot. Adopt helpers take a state pointer out of a
 * source record and clear the source. For slim nodes, a GCHandle stored in the slot keeps a
 * TaskCompletionSource alive: CreateTaskCompletion must run first, GetTaskResult and CompleteTask
 * read it, and FreeGcHandle releases it.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using melranex.locker.bindings;
internal partial class Module1 {
    /// <summary>
    /// Allocates raw storage for a run of Uuid elements, taking the count through a pointer and
    /// checking it against the same bound as AllocateUuids.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Uuid* AllocateUuidBuffer(StdLib.bmf* _Al, ulong* _Count) {
        // The count is read through a long pointer and then reinterpreted as unsigned, so a
        // negative stored count becomes a huge value that fails the bound below; for example -1
        // becomes 18446744073709551615.
        ulong count = (ulong)(*(long*)_Count);
        // 1152921504606846975 is the largest count whose product with 16 still fits in a ulong:
        // 1152921504606846975 * 16 = 18446744073709551600, which is 15 below ulong.MaxValue.
        // Larger counts call shr before the multiplication is reached.
        if (count > 1152921504606846975ul) {
            shr();
        }
        // Each Uuid element takes 16 bytes, so a count of 3 requests 48 bytes from
        // AllocateBytesChecked, and the returned block is cast to the element pointer type.
        return (melranex.locker.bindings.Uuid*)AllocateBytesChecked(count * 16ul);
    }
    /// <summary>
    /// Performs a single dereference: it returns the Uuid pointer stored at _It, not the address of
    /// that pointer; DereferenceUuidPointer below does the same.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Uuid* ReadUuidPointer(melranex.locker.bindings.Uuid** _It) {
        return *_It;
    }
    /// <summary>
    /// Reports the bound that AllocateUuids and AllocateUuidBuffer enforce, whatever allocator is
    /// passed, so a caller that checks a count against it first never reaches the shr path in those
    /// allocators.
    /// </summary>
    internal static unsafe ulong MaxElementCount(StdLib.bmf* allocator) {
        return 1152921504606846975ul;
    }
    /// <summary>
    /// Treats the address of the storage itself as the allocator address, so the allocator is taken
    /// from offset 0 of the storage; AllocatorOfPair applies the same offset-0 rule to its pair
    /// type.
    /// </summary>
    internal static unsafe StdLib.bmf* AllocatorOfVectorStorage(StdLib.VectorStorage* self) {
        return (StdLib.bmf*)self;
    }
    /// <summary>
    /// Returns the allocator pointer unchanged, so the caller keeps using the same allocator
    /// object.
    /// </summary>
    internal static unsafe StdLib.bmf* PassAllocator(StdLib.bmf* self) {
        return self;
    }
    /// <summary>
    /// RawUuidPointer, UuidAddress and ForwardUuid below only pass their pointer through with its
    /// type unchanged; nothing is read from or written through it.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Uuid* RawUuidPointer(melranex.locker.bindings.Uuid* _Ptr) {
        return _Ptr;
    }
    internal static unsafe melranex.locker.bindings.Uuid* DereferenceUuidPointer(melranex.locker.bindings.Uuid** _Val) {
        return *_Val;
    }
    internal static unsafe void NoOpDestroy(StdLib.bmk* self) {
    }
    internal static unsafe StdLib.bmf* AllocatorOfPair(StdLib.bmg* self) {
        return (StdLib.bmf*)self;
    }
    internal static unsafe void OrphanUuidRange(StdLib.VectorStorage* self, melranex.locker.bindings.Uuid* first, melranex.locker.bindings.Uuid* last) {
    }
    /// <summary>
    /// Uses the same bound and the same 16-bytes-per-element size as AllocateUuidBuffer, but the
    /// count arrives by value, so no signed-to-unsigned reinterpretation takes place.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Uuid* AllocateUuids(StdLib.bmf* allocator, ulong _Count) {
        if (_Count > 1152921504606846975ul) {
            shr();
        }
        return (melranex.locker.bindings.Uuid*)AllocateBytesChecked(_Count * 16ul);
    }
    internal static unsafe melranex.locker.bindings.Uuid* UuidAddress(melranex.locker.bindings.Uuid* _Val) {
        return _Val;
    }
    internal static unsafe melranex.locker.bindings.Uuid* ForwardUuid(melranex.locker.bindings.Uuid* _Val) {
        return _Val;
    }
    internal static unsafe melranex.locker.bindings.Uuid** ForwardUuidPointer(melranex.locker.bindings.Uuid** _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Returns the byte size for _Count Uuid elements without allocating; 4 elements give 64.
    /// Because the same bound applies, the multiplication cannot wrap for any count that passes the
    /// check.
    /// </summary>
    internal static ulong ComputeAllocationSize(ulong _Count) {
        if (_Count > 1152921504606846975ul) {
            shr();
        }
        return _Count * 16ul;
    }
    /// <summary>
    /// Ignores both size and the tag and returns _Where, so the object is constructed in memory the
    /// caller already provides; the caller has to make sure _Where has room for it.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong size, void* _Where, ai.__clr_placement_new_t tag) {
        return _Where;
    }
    /// <summary>
    /// Hands the copy to vlg through the opaque block view of both operands and returns self, so
    /// the result can serve as the value of an assignment expression.
    /// </summary>
    internal static unsafe StdLib.bnk* CopyBlock192(StdLib.bnk* self, StdLib.bnk* other) {
        vlg((StdLib.OpaqueBlock192_118*)self, (StdLib.OpaqueBlock192_118*)other);
        return self;
    }
    /// <summary>
    /// Same shape as CopyBlock192, with vlq doing the copy through the other opaque block view.
    /// </summary>
    internal static unsafe StdLib.bnr* CopyBlock72(StdLib.bnr* self, StdLib.bnr* other) {
        vlq((StdLib.OpaqueBlock72_117*)self, (StdLib.OpaqueBlock72_117*)other);
        return self;
    }
    /// <summary>
    /// This helper and the next five each cast their storage to the same bsc view and call vsj, so
    /// all six types are released by one routine that treats the object as a bsc at the same
    /// address.
    /// </summary>
    internal static unsafe void DestroyOptionalDestination(StdLib.bnx* self) {
        vsj((StdLib.bsc*)self);
    }
    internal static unsafe void DestroyBlock72_119(StdLib.OpaqueBlock72_119* self) {
        vsj((StdLib.bsc*)self);
    }
    internal static unsafe void DestroyBlock72_37(StdLib.OpaqueBlock72_37* self) {
        vsj((StdLib.bsc*)self);
    }
    internal static unsafe void DestroyBlock72_78(StdLib.OpaqueBlock72_78* self) {
        vsj((StdLib.bsc*)self);
    }
    internal static unsafe void DestroyOptionalDestinationBase(StdLib.bob* self) {
        vsj((StdLib.bsc*)self);
    }
    internal static unsafe void DestroyOptionalDestinationStorage(StdLib.boc* self) {
        vsj((StdLib.bsc*)self);
    }
    /// <summary>
    /// This and the many Forward and Move helpers in this class return their argument unchanged;
    /// they only hand a typed pointer through, and nothing is copied, moved or cleared by them.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Node* ForwardNode(melranex.locker.bindings.Node* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bnk* ForwardBlock192(StdLib.bnk* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.bod* ForwardBindingValue1(Djinni.bod* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.boe* ForwardBindingValue2(Djinni.boe* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.bof* ForwardBindingValue3(Djinni.bof* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.bog* ForwardBindingValue4(Djinni.bog* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.boh* ForwardBindingValue5(Djinni.boh* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.boi* ForwardBindingValue6(Djinni.boi* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.boj* ForwardBindingValue7(Djinni.boj* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.bok* ForwardBindingValue8(Djinni.bok* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.bol* ForwardBindingValue9(Djinni.bol* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.aqd* ForwardBindingValue10(Djinni.aqd* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.CppJournal* ForwardCppJournal(StdLib.CppJournal* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Builds the managed journal proxy through vxo from the native journal pointer as given;
    /// IsNonNull below is the helper that tests such a pointer for a zero first word.
    /// </summary>
    internal static unsafe ralveria.JournalCppProxy ToJournalProxy(StdLib.CppJournal* cppRef) {
        return vxo(cppRef);
    }
    /// <summary>
    /// Reads the first 8 bytes of the slot as a long and lets wfl decide the answer. The same
    /// read-then-delegate shape repeats for each result kind below, with wfs, wfw, wga, wgf, wgj,
    /// wgn, wgr, wgv and wgz. The U1 marshalling attribute makes the bool cross as a single byte.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CheckObjectTaskSlot(Djinni.Layout81.Slot16Part81* self) {
        return wfl(*(long*)self);
    }
    /// <summary>
    /// Creates a fresh handle from the promise with CreateBpbHandle, then passes self and that
    /// handle to CopyObjectCompletionHandle and returns self. Each promise-taking construct helper
    /// for the other result kinds follows this same two-step order with its own create and copy
    /// routines.
    /// </summary>
    internal static unsafe Djinni.Layout34.Slot8Part34* ConstructObjectTaskSlot(Djinni.Layout34.Slot8Part34* self, Djinni.NativeObjectTask* __promise_cs) {
        NativeObjectTaskHandle* handle = (NativeObjectTaskHandle*)CreateBpbHandle(__promise_cs);
        CopyObjectCompletionHandle((NativeObjectTaskHandle*)self, handle);
        return self;
    }
    /// <summary>
    /// Builds one slot from another: no new handle is created, and CopyObjectCompletionHandle works
    /// straight from other's storage. Every kind has this second overload, and AssignTaskCompletion
    /// reuses the slim-node copy routine in the same way.
    /// </summary>
    internal static unsafe Djinni.Layout34.Slot8Part34* ConstructObjectTaskSlot(Djinni.Layout34.Slot8Part34* self, Djinni.Layout34.Slot8Part34* other) {
        CopyObjectCompletionHandle((NativeObjectTaskHandle*)self, (NativeObjectTaskHandle*)other);
        return self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CheckInvitationListTaskSlot(Djinni.Layout73.Slot16Part73* self) {
        return wfs(*(long*)self);
    }
    internal static unsafe Djinni.Layout26.Slot8Part26* ConstructInvitationListTaskSlot(Djinni.Layout26.Slot8Part26* self, Djinni.NativeInvitationListTask* __promise_cs) {
        NativeInvitationListTaskHandle* handle = (NativeInvitationListTaskHandle*)CreateBplHandle(__promise_cs);
        CopyInvitationListCompletionHandle((NativeInvitationListTaskHandle*)self, handle);
        return self;
    }
    internal static unsafe Djinni.Layout26.Slot8Part26* ConstructInvitationListTaskSlot(Djinni.Layout26.Slot8Part26* self, Djinni.Layout26.Slot8Part26* other) {
        CopyInvitationListCompletionHandle((NativeInvitationListTaskHandle*)self, (NativeInvitationListTaskHandle*)other);
        return self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CheckUserListTaskSlot(Djinni.Layout77.Slot16Part77* self) {
        return wfw(*(long*)self);
    }
    internal static unsafe Djinni.Layout30.Slot8Part30* ConstructUserListTaskSlot(Djinni.Layout30.Slot8Part30* self, Djinni.NativeUserListTask* __promise_cs) {
        NativeUserListTaskHandle* handle = (NativeUserListTaskHandle*)CreateBptHandle(__promise_cs);
        CopyUserListCompletionHandle((NativeUserListTaskHandle*)self, handle);
        return self;
    }
    internal static unsafe Djinni.Layout30.Slot8Part30* ConstructUserListTaskSlot(Djinni.Layout30.Slot8Part30* self, Djinni.Layout30.Slot8Part30* other) {
        CopyUserListCompletionHandle((NativeUserListTaskHandle*)self, (NativeUserListTaskHandle*)other);
        return self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CheckContentHashTaskSlot(Djinni.Layout68.Slot16Part68* self) {
        return wga(*(long*)self);
    }
    internal static unsafe Djinni.Layout31.Slot8Part31* ConstructContentHashTaskSlot(Djinni.Layout31.Slot8Part31* self, Djinni.NativeContentHashTask* __promise_cs) {
        NativeContentHashTaskHandle* handle = (NativeContentHashTaskHandle*)CreateBqbHandle(__promise_cs);
        CopyContentHashCompletionHandle((NativeContentHashTaskHandle*)self, handle);
        return self;
    }
    internal static unsafe Djinni.Layout31.Slot8Part31* ConstructContentHashTaskSlot(Djinni.Layout31.Slot8Part31* self, Djinni.Layout31.Slot8Part31* other) {
        CopyContentHashCompletionHandle((NativeContentHashTaskHandle*)self, (NativeContentHashTaskHandle*)other);
        return self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CheckNodeListTaskSlot(Djinni.Layout74.Slot16Part74* self) {
        return wgf(*(long*)self);
    }
    internal static unsafe Djinni.Layout27.Slot8Part27* ConstructNodeListTaskSlot(Djinni.Layout27.Slot8Part27* self, Djinni.NativeNodeListTask* __promise_cs) {
        NativeNodeListTaskHandle* handle = (NativeNodeListTaskHandle*)CreateBqjHandle(__promise_cs);
        CopyNodeListCompletionHandle((NativeNodeListTaskHandle*)self, handle);
        return self;
    }
    internal static unsafe Djinni.Layout27.Slot8Part27* ConstructNodeListTaskSlot(Djinni.Layout27.Slot8Part27* self, Djinni.Layout27.Slot8Part27* other) {
        CopyNodeListCompletionHandle((NativeNodeListTaskHandle*)self, (NativeNodeListTaskHandle*)other);
        return self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CheckNodeTaskSlot(Djinni.Layout69.Slot16Part69* self) {
        return wgj(*(long*)self);
    }
    internal static unsafe Djinni.Layout32.Slot8Part32* ConstructNodeTaskSlot(Djinni.Layout32.Slot8Part32* self, Djinni.NativeNodeTask* __promise_cs) {
        NativeNodeTaskHandle* handle = (NativeNodeTaskHandle*)CreateBqrHandle(__promise_cs);
        CopyNodeCompletionHandle((NativeNodeTaskHandle*)self, handle);
        return self;
    }
    internal static unsafe Djinni.Layout32.Slot8Part32* ConstructNodeTaskSlot(Djinni.Layout32.Slot8Part32* self, Djinni.Layout32.Slot8Part32* other) {
        CopyNodeCompletionHandle((NativeNodeTaskHandle*)self, (NativeNodeTaskHandle*)other);
        return self;
    }
    /// <summary>
    /// A plain numeric cast between the two enum types: members match by underlying value, not by
    /// name, and C# does no range check, so a value without a named member passes through
    /// unchanged.
    /// </summary>
    internal static melranex.locker.bindings.ConflictResolutionStrategy ToBindingsConflictStrategy(ralveria.ConflictResolutionStrategy strategy) {
        return (melranex.locker.bindings.ConflictResolutionStrategy)strategy;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CheckLongTaskSlot(Djinni.Layout82.Slot16Part82* self) {
        return wgn(*(long*)self);
    }
    internal static unsafe Djinni.Layout33.Slot8Part33* ConstructLongTaskSlot(Djinni.Layout33.Slot8Part33* self, Djinni.NativeLongTask* __promise_cs) {
        NativeLongTaskHandle* handle = (NativeLongTaskHandle*)CreateBraHandle(__promise_cs);
        CopyLongCompletionHandle((NativeLongTaskHandle*)self, handle);
        return self;
    }
    internal static unsafe Djinni.Layout33.Slot8Part33* ConstructLongTaskSlot(Djinni.Layout33.Slot8Part33* self, Djinni.Layout33.Slot8Part33* other) {
        CopyLongCompletionHandle((NativeLongTaskHandle*)self, (NativeLongTaskHandle*)other);
        return self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CheckSoftDeletedTaskSlot(Djinni.Layout76.Slot16Part76* self) {
        return wgr(*(long*)self);
    }
    internal static unsafe Djinni.Layout29.Slot8Part29* ConstructSoftDeletedTaskSlot(Djinni.Layout29.Slot8Part29* self, Djinni.NativeSoftDeletedTask* __promise_cs) {
        NativeSoftDeletedTaskHandle* handle = (NativeSoftDeletedTaskHandle*)CreateBriHandle(__promise_cs);
        CopySoftDeletedHandle((NativeSoftDeletedTaskHandle*)self, handle);
        return self;
    }
    internal static unsafe Djinni.Layout29.Slot8Part29* ConstructSoftDeletedTaskSlot(Djinni.Layout29.Slot8Part29* self, Djinni.Layout29.Slot8Part29* other) {
        CopySoftDeletedHandle((NativeSoftDeletedTaskHandle*)self, (NativeSoftDeletedTaskHandle*)other);
        return self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CheckDirectoryTaskSlot(Djinni.Layout54.Slot16Part54* self) {
        return wgv(*(long*)self);
    }
    internal static unsafe Djinni.Layout36.Slot8Part36* ConstructDirectoryTaskSlot(Djinni.Layout36.Slot8Part36* self, Djinni.NativeDirectoryTask* __promise_cs) {
        NativeDirectoryTaskHandle* handle = (NativeDirectoryTaskHandle*)CreateBrqHandle(__promise_cs);
        CopyDirectoryInfoHandle((NativeDirectoryTaskHandle*)self, handle);
        return self;
    }
    internal static unsafe Djinni.Layout36.Slot8Part36* ConstructDirectoryTaskSlot(Djinni.Layout36.Slot8Part36* self, Djinni.Layout36.Slot8Part36* other) {
        CopyDirectoryInfoHandle((NativeDirectoryTaskHandle*)self, (NativeDirectoryTaskHandle*)other);
        return self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CheckSlimNodesTaskSlot(Djinni.Layout75.Slot16Part75* self) {
        return wgz(*(long*)self);
    }
    /// <summary>
    /// Slim nodes use NativeOpaqueHandle and a bry promise instead of a typed handle.
    /// DestroySlimNodesTaskSlot releases this slot through FreeGcHandle, which reads its first 8
    /// bytes as a GCHandle value.
    /// </summary>
    internal static unsafe Djinni.Layout28.Slot8Part28* ConstructSlimNodesTaskSlot(Djinni.Layout28.Slot8Part28* self, Djinni.bry* __promise_cs) {
        NativeOpaqueHandle* handle = (NativeOpaqueHandle*)CreateBryHandle(__promise_cs);
        CopySlimNodesHandle((NativeOpaqueHandle*)self, handle);
        return self;
    }
    internal static unsafe Djinni.Layout28.Slot8Part28* ConstructSlimNodesTaskSlot(Djinni.Layout28.Slot8Part28* self, Djinni.Layout28.Slot8Part28* other) {
        CopySlimNodesHandle((NativeOpaqueHandle*)self, (NativeOpaqueHandle*)other);
        return self;
    }
    /// <summary>
    /// Uses the same value-preserving cast as ToBindingsConflictStrategy, applied here to deletion
    /// types.
    /// </summary>
    internal static melranex.locker.bindings.DeletionType ToBindingsDeletionType(ralveria.DeletionType deletionType) {
        return (melranex.locker.bindings.DeletionType)deletionType;
    }
    /// <summary>
    /// Tests only the first 8 bytes of the journal object: zero returns false and any other value
    /// returns true. The byte cast keeps the value at 0 or 1, so the comparison reproduces exactly
    /// the branch taken.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsNonNull(StdLib.CppJournal* self) {
        int result;
        if (*(long*)self == 0L) {
            result = 0;
        } else {
            result = 1;
        }
        return (byte)result != 0;
    }
    /// <summary>
    /// Releases the reference list through whj; EmplaceNodeReference adds entries to the same list
    /// type through wmk.
    /// </summary>
    internal static unsafe void DestroyReferenceList(StdLib.bpf* self) {
        whj(self);
    }
    /// <summary>
    /// Runs wfj on the object first and then, only when bit 0 of flags is set, hands 32 bytes to
    /// delete. With flags 0, wfj runs and the memory stays. Other bits are ignored, so flags 2
    /// behaves like 0 and flags 3 like 1.
    /// </summary>
    internal static unsafe void* DestroyBuffer(Djinni.pi.NativeJournal* self, uint flags) {
        wfj(self);
        if ((flags & 1u) != 0u) {
            delete((void*)self, 32ul);
        }
        // Returns self in both cases, even after delete has released it, so once bit 0 was set the
        // caller may compare the pointer but must not read through it.
        return (void*)self;
    }
    /// <summary>
    /// The task and the slot of each result kind go to the same release routine (wfc here, weu for
    /// invitation lists, wel for user lists, and so on), because both are cast to the same handle
    /// type at the same address.
    /// </summary>
    internal static unsafe void DestroyObjectTask(Djinni.NativeObjectTask* self) {
        wfc((NativeObjectTaskHandle*)self);
    }
    internal static unsafe void DestroyObjectTaskSlot(Djinni.Layout34.Slot8Part34* self) {
        wfc((NativeObjectTaskHandle*)self);
    }
    internal static unsafe void DestroyInvitationListTask(Djinni.NativeInvitationListTask* self) {
        weu((NativeInvitationListTaskHandle*)self);
    }
    /// <summary>
    /// The wrapper and its five base views all cast to the same detail type and call wes, so
    /// release runs one routine whichever view the caller holds. User list, content hash, node
    /// list, node, soft-deleted and slim-node results repeat this pattern with wej, wea, wdr, wdi,
    /// wcq and wby.
    /// </summary>
    internal static unsafe void DestroyInvitationListResult(Tl.BpiWrapper* self) {
        wes((Tl.detail.bxc*)self);
    }
    internal static unsafe void DestroyInvitationListResultBase1(Tl.detail.bsn* self) {
        wes((Tl.detail.bxc*)self);
    }
    internal static unsafe void DestroyInvitationListResultBase2(Tl.detail.bso* self) {
        wes((Tl.detail.bxc*)self);
    }
    internal static unsafe void DestroyInvitationListResultBase3(Tl.detail.bsp* self) {
        wes((Tl.detail.bxc*)self);
    }
    internal static unsafe void DestroyInvitationListResultBase4(Tl.detail.bsq* self) {
        wes((Tl.detail.bxc*)self);
    }
    internal static unsafe void DestroyInvitationListResultBase5(Tl.detail.bsr* self) {
        wes((Tl.detail.bxc*)self);
    }
    internal static unsafe void DestroyInvitationListTaskSlot(Djinni.Layout26.Slot8Part26* self) {
        weu((NativeInvitationListTaskHandle*)self);
    }
    internal static unsafe void DestroyUserListTask(Djinni.NativeUserListTask* self) {
        wel((NativeUserListTaskHandle*)self);
    }
    internal static unsafe void DestroyUserListResult(Tl.BpqWrapper* self) {
        wej((Tl.detail.bwx*)self);
    }
    internal static unsafe void DestroyUserListResultBase1(Tl.detail.bst* self) {
        wej((Tl.detail.bwx*)self);
    }
    internal static unsafe void DestroyUserListResultBase2(Tl.detail.bsu* self) {
        wej((Tl.detail.bwx*)self);
    }
    internal static unsafe void DestroyUserListResultBase3(Tl.detail.bsv* self) {
        wej((Tl.detail.bwx*)self);
    }
    internal static unsafe void DestroyUserListResultBase4(Tl.detail.bsw* self) {
        wej((Tl.detail.bwx*)self);
    }
    internal static unsafe void DestroyUserListResultBase5(Tl.detail.bsx* self) {
        wej((Tl.detail.bwx*)self);
    }
    internal static unsafe void DestroyUserListTaskSlot(Djinni.Layout30.Slot8Part30* self) {
        wel((NativeUserListTaskHandle*)self);
    }
    internal static unsafe void DestroyContentHashTask(Djinni.NativeContentHashTask* self) {
        wec((NativeContentHashTaskHandle*)self);
    }
    internal static unsafe void DestroyContentHashResult(Tl.BpyWrapper* self) {
        wea((Tl.detail.bws*)self);
    }
    internal static unsafe void DestroyContentHashResultBase1(Tl.detail.bsz* self) {
        wea((Tl.detail.bws*)self);
    }
    internal static unsafe void DestroyContentHashResultBase2(Tl.detail.bta* self) {
        wea((Tl.detail.bws*)self);
    }
    internal static unsafe void DestroyContentHashResultBase3(Tl.detail.btb* self) {
        wea((Tl.detail.bws*)self);
    }
    internal static unsafe void DestroyContentHashResultBase4(Tl.detail.btc* self) {
        wea((Tl.detail.bws*)self);
    }
    internal static unsafe void DestroyContentHashResultBase5(Tl.detail.btd* self) {
        wea((Tl.detail.bws*)self);
    }
    internal static unsafe void DestroyContentHashTaskSlot(Djinni.Layout31.Slot8Part31* self) {
        wec((NativeContentHashTaskHandle*)self);
    }
    internal static unsafe void DestroyNodeListTask(Djinni.NativeNodeListTask* self) {
        wdt((NativeNodeListTaskHandle*)self);
    }
    internal static unsafe void DestroyNodeListResult(Tl.BqgWrapper* self) {
        wdr((Tl.detail.bwn*)self);
    }
    internal static unsafe void DestroyNodeListResultBase1(Tl.detail.btf* self) {
        wdr((Tl.detail.bwn*)self);
    }
    internal static unsafe void DestroyNodeListResultBase2(Tl.detail.btg* self) {
        wdr((Tl.detail.bwn*)self);
    }
    internal static unsafe void DestroyNodeListResultBase3(Tl.detail.bth* self) {
        wdr((Tl.detail.bwn*)self);
    }
    internal static unsafe void DestroyNodeListResultBase4(Tl.detail.bti* self) {
        wdr((Tl.detail.bwn*)self);
    }
    internal static unsafe void DestroyNodeListResultBase5(Tl.detail.btj* self) {
        wdr((Tl.detail.bwn*)self);
    }
    internal static unsafe void DestroyNodeListTaskSlot(Djinni.Layout27.Slot8Part27* self) {
        wdt((NativeNodeListTaskHandle*)self);
    }
    internal static unsafe void DestroyNodeTask(Djinni.NativeNodeTask* self) {
        wdk((NativeNodeTaskHandle*)self);
    }
    internal static unsafe void DestroyNodeResult(Tl.BqoWrapper* self) {
        wdi((Tl.detail.bwi*)self);
    }
    internal static unsafe void DestroyNodeResultBase1(Tl.detail.btl* self) {
        wdi((Tl.detail.bwi*)self);
    }
    internal static unsafe void DestroyNodeResultBase2(Tl.detail.btm* self) {
        wdi((Tl.detail.bwi*)self);
    }
    internal static unsafe void DestroyNodeResultBase3(Tl.detail.btn* self) {
        wdi((Tl.detail.bwi*)self);
    }
    internal static unsafe void DestroyNodeResultBase4(Tl.detail.bto* self) {
        wdi((Tl.detail.bwi*)self);
    }
    internal static unsafe void DestroyNodeResultBase5(Tl.detail.btp* self) {
        wdi((Tl.detail.bwi*)self);
    }
    internal static unsafe void DestroyNodeTaskSlot(Djinni.Layout32.Slot8Part32* self) {
        wdk((NativeNodeTaskHandle*)self);
    }
    internal static unsafe void DestroyLongTask(Djinni.NativeLongTask* self) {
        wdb((NativeLongTaskHandle*)self);
    }
    internal static unsafe void DestroyLongTaskSlot(Djinni.Layout33.Slot8Part33* self) {
        wdb((NativeLongTaskHandle*)self);
    }
    internal static unsafe void DestroySoftDeletedTask(Djinni.NativeSoftDeletedTask* self) {
        wcs((NativeSoftDeletedTaskHandle*)self);
    }
    internal static unsafe void DestroySoftDeletedResult(Tl.BrfWrapper* self) {
        wcq((Tl.detail.bvy*)self);
    }
    internal static unsafe void DestroySoftDeletedResultBase1(Tl.detail.btx* self) {
        wcq((Tl.detail.bvy*)self);
    }
    internal static unsafe void DestroySoftDeletedResultBase2(Tl.detail.bty* self) {
        wcq((Tl.detail.bvy*)self);
    }
    internal static unsafe void DestroySoftDeletedResultBase3(Tl.detail.btz* self) {
        wcq((Tl.detail.bvy*)self);
    }
    internal static unsafe void DestroySoftDeletedResultBase4(Tl.detail.bua* self) {
        wcq((Tl.detail.bvy*)self);
    }
    internal static unsafe void DestroySoftDeletedResultBase5(Tl.detail.bub* self) {
        wcq((Tl.detail.bvy*)self);
    }
    internal static unsafe void DestroySoftDeletedTaskSlot(Djinni.Layout29.Slot8Part29* self) {
        wcs((NativeSoftDeletedTaskHandle*)self);
    }
    internal static unsafe void DestroyDirectoryTask(Djinni.NativeDirectoryTask* self) {
        wcj((NativeDirectoryTaskHandle*)self);
    }
    internal static unsafe void DestroyDirectoryTaskSlot(Djinni.Layout36.Slot8Part36* self) {
        wcj((NativeDirectoryTaskHandle*)self);
    }
    /// <summary>
    /// Unlike the other kinds, the slim-node task is released by freeing a GCHandle rather than
    /// through a typed routine. This matches CreateTaskCompletion, which stores such a handle in
    /// the same first 8 bytes of a bry.
    /// </summary>
    internal static unsafe void DestroySlimNodesTask(Djinni.bry* self) {
        FreeGcHandle((NativeOpaqueHandle*)self);
    }
    internal static unsafe void DestroySlimNodesResult(Tl.BrvWrapper* self) {
        wby((Tl.detail.bvo*)self);
    }
    internal static unsafe void DestroySlimNodesResultBase1(Tl.detail.buj* self) {
        wby((Tl.detail.bvo*)self);
    }
    internal static unsafe void DestroySlimNodesResultBase2(Tl.detail.buk* self) {
        wby((Tl.detail.bvo*)self);
    }
    internal static unsafe void DestroySlimNodesResultBase3(Tl.detail.bul* self) {
        wby((Tl.detail.bvo*)self);
    }
    internal static unsafe void DestroySlimNodesResultBase4(Tl.detail.bum* self) {
        wby((Tl.detail.bvo*)self);
    }
    internal static unsafe void DestroySlimNodesResultBase5(Tl.detail.bun* self) {
        wby((Tl.detail.bvo*)self);
    }
    internal static unsafe void DestroySlimNodesTaskSlot(Djinni.Layout28.Slot8Part28* self) {
        FreeGcHandle((NativeOpaqueHandle*)self);
    }
    /// <summary>
    /// Follows the same pattern as DestroyBuffer: vkx runs first, only bit 0 of flags also frees
    /// the 184-byte block, and self is returned either way.
    /// </summary>
    internal static unsafe void* DestroyNode(melranex.locker.bindings.Node* self, uint flags) {
        vkx(self);
        if ((flags & 1u) != 0u) {
            delete((void*)self, 184ul);
        }
        return (void*)self;
    }
    /// <summary>
    /// Constructs the optional value in place by passing the in_place tag igl together with _Right
    /// to xnv on the base view of self, then returns self.
    /// </summary>
    internal static unsafe StdLib.bnx* ConstructOptionalDestination(StdLib.bnx* self, melranex.locker.bindings.NodeDestination* _Right) {
        StdLib.in_place_t tag = igl;
        xnv((StdLib.bob*)self, tag, _Right);
        return self;
    }
    internal static unsafe StdLib.CppJournal* MoveCppJournal(StdLib.CppJournal* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.NativeObjectTask* ForwardObjectTask(Djinni.NativeObjectTask* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.Layout34.Slot8Part34* ForwardObjectTaskSlot(Djinni.Layout34.Slot8Part34* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Callback pointers each have a Forward and a Move helper, and both return the argument as is.
    /// A Move here therefore leaves its source untouched, unlike the Adopt helpers, which zero
    /// _Right.
    /// </summary>
    internal static unsafe Djinni.Layout02.Slot16Part02* ForwardObjectTaskCallback(Djinni.Layout02.Slot16Part02* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.Layout02.Slot16Part02* MoveObjectTaskCallback(Djinni.Layout02.Slot16Part02* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Takes over a state pointer: it reads the pointer stored at the start of _Right, writes zero
    /// there, and only then hands the pointer to tpc together with self. Afterwards _Right holds
    /// zero, so it no longer refers to the state.
    /// </summary>
    internal static unsafe StdLib.arh* AdoptObjectTaskState(StdLib.arh* self, StdLib.StdRecord61* _Right) {
        // The read has to come before the zeroing write that follows it; in the other order tpc
        // would receive zero and the state pointer would be lost.
        Djinni.detail.DetailSlot24Part29* pointer = *(Djinni.detail.DetailSlot24Part29**)_Right;
        *(long*)_Right = 0L;
        tpc(self, (Djinni.detail.aro*)pointer);
        return self;
    }
    /// <summary>
    /// Returns whatever wmk returns for the reference added to the list; the list itself is
    /// released through DestroyReferenceList.
    /// </summary>
    internal static unsafe melranex.locker.bindings.NodeReference* EmplaceNodeReference(StdLib.bpf* self, melranex.locker.bindings.NodeReference* reference) {
        return wmk(self, reference);
    }
    internal static unsafe Djinni.NativeInvitationListTask* ForwardInvitationListTask(Djinni.NativeInvitationListTask* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Reads the first pointer-sized field of the holder and leaves the holder unchanged, unlike
    /// the Adopt helpers; each result kind has one getter of this shape.
    /// </summary>
    internal static unsafe Djinni.detail.but* GetInvitationListState(StdLib.bpk* self) {
        return *(Djinni.detail.but**)self;
    }
    internal static unsafe Djinni.Layout26.Slot8Part26* ForwardInvitationListTaskSlot(Djinni.Layout26.Slot8Part26* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bpk* ForwardInvitationListStatePointer(StdLib.bpk* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.ff.__l2.bpm* ForwardInvitationListCallback(Djinni.ff.__l2.bpm* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.ff.__l2.bpm* MoveInvitationListCallback(Djinni.ff.__l2.bpm* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Repeats the read, clear and hand-over order of AdoptObjectTaskState. The routines per kind
    /// are wue for invitation lists, wts for user lists, wtf for content hash, wst for node lists,
    /// wsh for nodes, wrv for longs, wrj for soft-deleted, wqx for directories and wql for slim
    /// nodes.
    /// </summary>
    internal static unsafe StdLib.buu* AdoptInvitationListState(StdLib.buu* self, StdLib.StdRecord53* _Right) {
        Djinni.detail.DetailSlot24Part21* pointer = *(Djinni.detail.DetailSlot24Part21**)_Right;
        *(long*)_Right = 0L;
        wue(self, (Djinni.detail.ccp*)pointer);
        return self;
    }
    internal static unsafe Djinni.NativeUserListTask* ForwardUserListTask(Djinni.NativeUserListTask* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.detail.buv* GetUserListState(StdLib.bps* self) {
        return *(Djinni.detail.buv**)self;
    }
    internal static unsafe Djinni.Layout30.Slot8Part30* ForwardUserListTaskSlot(Djinni.Layout30.Slot8Part30* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bps* ForwardUserListStatePointer(StdLib.bps* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fj.__l2.bpu* ForwardUserListCallback(Djinni.fj.__l2.bpu* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fj.__l2.bpu* MoveUserListCallback(Djinni.fj.__l2.bpu* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.buw* AdoptUserListState(StdLib.buw* self, StdLib.StdRecord57* _Right) {
        Djinni.detail.DetailSlot24Part25* pointer = *(Djinni.detail.DetailSlot24Part25**)_Right;
        *(long*)_Right = 0L;
        wts(self, (Djinni.detail.cck*)pointer);
        return self;
    }
    internal static unsafe Djinni.NativeContentHashTask* ForwardContentHashTask(Djinni.NativeContentHashTask* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.detail.bux* GetContentHashState(StdLib.bqa* self) {
        return *(Djinni.detail.bux**)self;
    }
    internal static unsafe Djinni.Layout31.Slot8Part31* ForwardContentHashTaskSlot(Djinni.Layout31.Slot8Part31* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bqa* ForwardContentHashStatePointer(StdLib.bqa* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fk.__l2.bqc* ForwardContentHashCallback(Djinni.fk.__l2.bqc* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fk.__l2.bqc* MoveContentHashCallback(Djinni.fk.__l2.bqc* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.buy* AdoptContentHashState(StdLib.buy* self, StdLib.StdRecord48* _Right) {
        Djinni.detail.DetailSlot24Part16* pointer = *(Djinni.detail.DetailSlot24Part16**)_Right;
        *(long*)_Right = 0L;
        wtf(self, (Djinni.detail.ccd*)pointer);
        return self;
    }
    internal static unsafe Djinni.NativeNodeListTask* ForwardNodeListTask(Djinni.NativeNodeListTask* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.detail.buz* GetNodeListState(StdLib.bqi* self) {
        return *(Djinni.detail.buz**)self;
    }
    internal static unsafe Djinni.Layout27.Slot8Part27* ForwardNodeListTaskSlot(Djinni.Layout27.Slot8Part27* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bqi* ForwardNodeListStatePointer(StdLib.bqi* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fg.__l2.bqk* ForwardNodeListCallback(Djinni.fg.__l2.bqk* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fg.__l2.bqk* MoveNodeListCallback(Djinni.fg.__l2.bqk* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bva* AdoptNodeListState(StdLib.bva* self, StdLib.StdRecord54* _Right) {
        Djinni.detail.DetailSlot24Part22* pointer = *(Djinni.detail.DetailSlot24Part22**)_Right;
        *(long*)_Right = 0L;
        wst(self, (Djinni.detail.cby*)pointer);
        return self;
    }
    internal static unsafe Djinni.NativeNodeTask* ForwardNodeTask(Djinni.NativeNodeTask* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.detail.bvb* GetNodeState(StdLib.bqq* self) {
        return *(Djinni.detail.bvb**)self;
    }
    internal static unsafe Djinni.Layout32.Slot8Part32* ForwardNodeTaskSlot(Djinni.Layout32.Slot8Part32* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bqq* ForwardNodeStatePointer(StdLib.bqq* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fl.__l2.bqs* ForwardNodeCallback(Djinni.fl.__l2.bqs* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fl.__l2.bqs* MoveNodeCallback(Djinni.fl.__l2.bqs* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bvc* AdoptNodeState(StdLib.bvc* self, StdLib.StdRecord49* _Right) {
        Djinni.detail.DetailSlot24Part17* pointer = *(Djinni.detail.DetailSlot24Part17**)_Right;
        *(long*)_Right = 0L;
        wsh(self, (Djinni.detail.cbt*)pointer);
        return self;
    }
    internal static unsafe Djinni.NativeLongTask* ForwardLongTask(Djinni.NativeLongTask* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.detail.bvd* GetLongState(StdLib.bqz* self) {
        return *(Djinni.detail.bvd**)self;
    }
    internal static unsafe Djinni.Layout33.Slot8Part33* ForwardLongTaskSlot(Djinni.Layout33.Slot8Part33* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bqz* ForwardLongStatePointer(StdLib.bqz* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.Layout01.Slot16Part01* ForwardLongCallback(Djinni.Layout01.Slot16Part01* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.Layout01.Slot16Part01* MoveLongCallback(Djinni.Layout01.Slot16Part01* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bve* AdoptLongState(StdLib.bve* self, StdLib.StdRecord62* _Right) {
        Djinni.detail.DetailSlot24Part30* pointer = *(Djinni.detail.DetailSlot24Part30**)_Right;
        *(long*)_Right = 0L;
        wrv(self, (Djinni.detail.cbo*)pointer);
        return self;
    }
    internal static unsafe Djinni.NativeSoftDeletedTask* ForwardSoftDeletedTask(Djinni.NativeSoftDeletedTask* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.detail.bvf* GetSoftDeletedState(StdLib.brh* self) {
        return *(Djinni.detail.bvf**)self;
    }
    internal static unsafe Djinni.Layout29.Slot8Part29* ForwardSoftDeletedTaskSlot(Djinni.Layout29.Slot8Part29* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.brh* ForwardSoftDeletedStatePointer(StdLib.brh* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fi.__l2.brj* ForwardSoftDeletedCallback(Djinni.fi.__l2.brj* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fi.__l2.brj* MoveSoftDeletedCallback(Djinni.fi.__l2.brj* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bvg* AdoptSoftDeletedState(StdLib.bvg* self, StdLib.StdRecord56* _Right) {
        Djinni.detail.DetailSlot24Part24* pointer = *(Djinni.detail.DetailSlot24Part24**)_Right;
        *(long*)_Right = 0L;
        wrj(self, (Djinni.detail.cbj*)pointer);
        return self;
    }
    internal static unsafe Djinni.NativeDirectoryTask* ForwardDirectoryTask(Djinni.NativeDirectoryTask* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.detail.bvh* GetDirectoryState(StdLib.brp* self) {
        return *(Djinni.detail.bvh**)self;
    }
    internal static unsafe Djinni.Layout36.Slot8Part36* ForwardDirectoryTaskSlot(Djinni.Layout36.Slot8Part36* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.brp* ForwardDirectoryStatePointer(StdLib.brp* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.Layout04.Slot16Part04* ForwardDirectoryCallback(Djinni.Layout04.Slot16Part04* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.Layout04.Slot16Part04* MoveDirectoryCallback(Djinni.Layout04.Slot16Part04* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bvi* AdoptDirectoryState(StdLib.bvi* self, StdLib.StdRecord34* _Right) {
        Djinni.detail.DetailSlot24Part02* pointer = *(Djinni.detail.DetailSlot24Part02**)_Right;
        *(long*)_Right = 0L;
        wqx(self, (Djinni.detail.cbe*)pointer);
        return self;
    }
    internal static unsafe Djinni.bry* ForwardSlimNodesTask(Djinni.bry* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.detail.bvj* GetSlimNodesState(StdLib.brx* self) {
        return *(Djinni.detail.bvj**)self;
    }
    internal static unsafe Djinni.Layout28.Slot8Part28* ForwardSlimNodesTaskSlot(Djinni.Layout28.Slot8Part28* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.brx* ForwardSlimNodesStatePointer(StdLib.brx* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fh.__l2.brz* ForwardSlimNodesCallback(Djinni.fh.__l2.brz* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fh.__l2.brz* MoveSlimNodesCallback(Djinni.fh.__l2.brz* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.bvk* AdoptSlimNodesState(StdLib.bvk* self, StdLib.StdRecord55* _Right) {
        Djinni.detail.DetailSlot24Part23* pointer = *(Djinni.detail.DetailSlot24Part23**)_Right;
        *(long*)_Right = 0L;
        wql(self, (Djinni.detail.caz*)pointer);
        return self;
    }
    /// <summary>
    /// Turns the stored long back into a GCHandle, frees it so the handle no longer keeps its
    /// object alive, and then writes zero over the slot so the freed value does not remain there.
    /// It pairs one-to-one with CreateTaskCompletion, since a handle freed twice is not valid.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeGcHandle(NativeOpaqueHandle* self) {
        // Rebuilds the IntPtr from the 8-byte field that CreateTaskCompletion wrote with the
        // handle's value.
        nint pointer = new System.IntPtr(*(long*)self);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        // After Free, the TaskCompletionSource can be collected once nothing else references it,
        // so GetTaskResult and CompleteTask must not be called on this slot afterwards.
        handle.Free();
        *(long*)self = 0L;
    }
    /// <summary>
    /// Returns the Task of the completion source that ReadSlimNodesCompletion recovers from the
    /// slot's handle; callers can await it before CompleteTask runs, and it finishes when
    /// CompleteTask sets the result.
    /// </summary>
    internal static unsafe System.Threading.Tasks.Task<ralveria.Result<System.Collections.Generic.List<ralveria.SlimNode>>> GetTaskResult(Djinni.bry* self) {
        return ReadSlimNodesCompletion((NativeOpaqueHandle*)self).Task;
    }
    /// <summary>
    /// Converts the native result with wvs before touching the task, then completes the source.
    /// TaskCompletionSource.SetResult throws InvalidOperationException if the task has already
    /// completed, so this can succeed only once per completion source.
    /// </summary>
    internal static unsafe void CompleteTask(Djinni.bry* self, Tl.BrvWrapper* cpp) {
        System.Threading.Tasks.TaskCompletionSource<ralveria.Result<System.Collections.Generic.List<ralveria.SlimNode>>> completion = ReadSlimNodesCompletion((NativeOpaqueHandle*)self);
        ralveria.Result<System.Collections.Generic.List<ralveria.SlimNode>> result = wvs(cpp);
        // Because the source was created with RunContinuationsAsynchronously, code awaiting the
        // task is scheduled to resume separately instead of running inline inside this SetResult
        // call on the caller's thread.
        completion.SetResult(result);
    }
    /// <summary>
    /// Hands self and ctcs to CopySlimNodesHandle, the same routine the slim-node slot constructors
    /// use, and returns self so the call can serve as an assignment result.
    /// </summary>
    internal static unsafe Djinni.bry* AssignTaskCompletion(Djinni.bry* self, Djinni.bry* ctcs) {
        CopySlimNodesHandle((NativeOpaqueHandle*)self, (NativeOpaqueHandle*)ctcs);
        return self;
    }
    /// <summary>
    /// Creates the completion source and stores a GCHandle to it in the first 8 bytes of self. A
    /// handle made by GCHandle.Alloc without a type is a normal handle, which keeps the object
    /// alive while only native memory refers to it.
    /// </summary>
    internal static unsafe Djinni.bry* CreateTaskCompletion(Djinni.bry* self) {
        // Whatever was in the first 8 bytes of self is overwritten without being freed, so this
        // call expects fresh storage; FreeGcHandle is the matching release.
        nint handle = (nint)System.Runtime.InteropServices.GCHandle.Alloc((object)new System.Threading.Tasks.TaskCompletionSource<ralveria.Result<System.Collections.Generic.List<ralveria.SlimNode>>>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously));
        *(long*)self = (long)handle;
        return self;
    }
}
