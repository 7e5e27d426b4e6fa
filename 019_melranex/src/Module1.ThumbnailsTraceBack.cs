/*
 * Bridges native thumbnail, thumbnail-list and traced-back-marked-node objects to managed tasks.
 * Most helpers are thin: they return an address unchanged, read it as another type at the same
 * start, or read or write its first 8 bytes. Results come back through promise slots whose first 8
 * bytes hold a GCHandle to a TaskCompletionSource. AllocateCompletionSource or
 * StoreCompletionSource fills the slot, and GetTaskFromHandle hands out its Task. CompleteTask
 * converts the native expected value with ToCsResult and sets the result, CopyHandle gives another
 * slot its own handle to the same source, and FreeGcHandle releases a handle and zeroes its slot.
 * Each of the three result types repeats this pattern.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;
using System.Threading.Tasks;
internal partial class Module1 {
  /// <summary>
  /// Returns the caller-supplied address unchanged. The storage at _Where already exists, so the
  /// size and tag arguments are ignored and the object is built in place there. The other
  /// PlacementNew overloads below differ only in the tag type and behave the same way.
  /// </summary>
  internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, TranslationUnitA.__clr_placement_new_t __unnamed002) {
    return _Where;
  }
  /// <summary>
  /// Reads the first 8 bytes of the holder as the address of the transaction it refers to. A holder
  /// whose first word is zero yields null, the same case that IsHandleSet reports as false.
  /// </summary>
  internal static unsafe melranex.locker.bindings.ThumbnailsTransaction* LoadTransactionPointer(StdLib.CppThumbnailsTransaction* c) {
    return ((melranex.locker.bindings.ThumbnailsTransaction*)*(long*)c);
  }
  /// <summary>
  /// Returns its argument unchanged. Like every Identity, Identity2 and Identity3 overload in this
  /// file, it does no conversion and no check, so null comes back as null.
  /// </summary>
  internal static unsafe Djinni.ThumbnailsTransactionTraits* Identity(Djinni.ThumbnailsTransactionTraits* _Arg) {
    return _Arg;
  }
  internal static unsafe StdLib.CppThumbnailsTransaction* Identity(StdLib.CppThumbnailsTransaction* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Delegates straight to GetThumbnailsTransactionProxy with the same native reference and adds no
  /// checks of its own.
  /// </summary>
  internal static unsafe ralveria.ThumbnailsTransactionCppProxy WrapThumbnailsTransaction(StdLib.CppThumbnailsTransaction* cppRef) {
    return GetThumbnailsTransactionProxy(cppRef);
  }
  /// <summary>
  /// Reads the slot's first 8 bytes as a 64-bit value and leaves the verdict to
  /// IsThumbnailsHandleValid. The slot itself is not modified.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool HandleIsValid(Djinni.Layout78.Slot16Part78* c) {
    return IsThumbnailsHandleValid(*(long*)c);
  }
  /// <summary>
  /// Obtains a handle from the promise through CreateDsiHandle, then copies it into c with the
  /// ThumbnailListTcsHandle overload of CopyHandle. That overload allocates a new GCHandle in c, so
  /// c ends up holding a handle of its own that must later be released with FreeHandle.
  /// </summary>
  internal static unsafe Djinni.Layout25.Slot8Part25* CopyHandle(Djinni.Layout25.Slot8Part25* c, Djinni.ThumbnailListPromise* __promise_cs) {
    CopyHandle((ThumbnailListTcsHandle*)c, (ThumbnailListTcsHandle*)CreateDsiHandle(__promise_cs));
    return c;
  }
  /// <summary>
  /// Slot-to-slot copy: c receives a new GCHandle to the same target as A_0, so both slots must be
  /// freed independently. Copying from a zeroed slot throws, because a zero IntPtr cannot be turned
  /// into a GCHandle.
  /// </summary>
  internal static unsafe Djinni.Layout25.Slot8Part25* CopyHandle(Djinni.Layout25.Slot8Part25* c, Djinni.Layout25.Slot8Part25* A_0) {
    CopyHandle((ThumbnailListTcsHandle*)c, (ThumbnailListTcsHandle*)A_0);
    return c;
  }
  /// <summary>
  /// True when the first word of the holder is non-null. The int round trip only produces the bool,
  /// which is marshalled as a single byte (U1).
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsHandleSet(StdLib.CppThumbnailsTransaction* c) {
    return ((*(void**)c != null) ? 1 : 0) != 0;
  }
  /// <summary>
  /// Releases the GCHandle kept in the promise slot and zeroes the slot through the
  /// ThumbnailListTcsHandle overload of FreeGcHandle.
  /// </summary>
  internal static unsafe void FreeHandle(Djinni.ThumbnailListPromise* c) {
    FreeGcHandle((ThumbnailListTcsHandle*)c);
  }
  /// <summary>
  /// Each ReleaseCppObject overload views its argument as a ThumbnailListDestructBase at the same
  /// address and runs DestroyStorage on it. This relies on every one of these layers starting at
  /// offset zero of one object; the overloads differ only in the pointer type the caller holds.
  /// </summary>
  internal static unsafe void ReleaseCppObject(Tl.ThumbnailListExpected* c) {
    DestroyStorage((Tl.detail.ThumbnailListDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.ThumbnailListCopyAssignBase* c) {
    DestroyStorage((Tl.detail.ThumbnailListDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.ThumbnailListMoveAssignBase* c) {
    DestroyStorage((Tl.detail.ThumbnailListDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.ThumbnailListOperationsBase* c) {
    DestroyStorage((Tl.detail.ThumbnailListDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.ThumbnailListCopyBase* c) {
    DestroyStorage((Tl.detail.ThumbnailListDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.ThumbnailListStorageBase* c) {
    DestroyStorage((Tl.detail.ThumbnailListDestructBase*)c);
  }
  internal static unsafe void FreeHandle(Djinni.Layout25.Slot8Part25* c) {
    FreeGcHandle((ThumbnailListTcsHandle*)c);
  }
  /// <summary>
  /// Always tears the proxy down with DestroyProxy, then frees its 32-byte block only when bit 0 of
  /// flags is set. With flags = 1 the object is destroyed and deleted; with flags = 0 it is
  /// destroyed but its memory is left to whoever owns it. The pointer is returned in both cases,
  /// although after flags = 1 it no longer refers to live memory.
  /// </summary>
  internal static unsafe void* ScalarDeletingDestructor(Djinni.Proxies.NativeThumbnailsTransaction* c, uint flags) {
    DestroyProxy(c);
    {
      if ((flags & 1) != 0) {
        delete((void*)c, 32UL);
      }
    }
    return (void*)c;
  }
  internal static unsafe StdLib.CppThumbnailsTransaction* Identity2(StdLib.CppThumbnailsTransaction* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.ThumbnailListPromise* Identity(Djinni.ThumbnailListPromise* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Returns the pointer stored in the first 8 bytes of the shared pointer. It only reads, so no
  /// count or ownership is changed.
  /// </summary>
  internal static unsafe Djinni.detail.ThumbnailsProxyEntry* ReadDetailPointer(StdLib.ThumbnailsSharedPtr* c) {
    return ((Djinni.detail.ThumbnailsProxyEntry*)*(long*)c);
  }
  internal static unsafe Djinni.Layout25.Slot8Part25* Identity(Djinni.Layout25.Slot8Part25* _Arg) {
    return _Arg;
  }
  internal static unsafe StdLib.ThumbnailsSharedPtr* Identity(StdLib.ThumbnailsSharedPtr* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.ThumbnailListTraits* Identity(Djinni.ThumbnailListTraits* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.ThumbnailListTraits* Identity2(Djinni.ThumbnailListTraits* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Moves the pointer held by _Right into c. The value is read, _Right's word is zeroed, and only
  /// then does ResetPointer install it in c. Because _Right is cleared first, it no longer refers
  /// to the object by the time c takes it. What happens to any pointer c held before is up to
  /// ResetPointer.
  /// </summary>
  internal static unsafe StdLib.ThumbnailsBaseUniquePtr* MoveAssign(StdLib.ThumbnailsBaseUniquePtr* c, StdLib.StdRecord58* _Right) {
    Djinni.detail.DetailSlot24Part26* _Tmp0 = (Djinni.detail.DetailSlot24Part26*)(*(long*)(_Right));
    *(long*)(_Right) = 0L;
    ResetPointer(c, (Djinni.detail.ThumbnailsCallbackBase*)_Tmp0);
    return c;
  }
  [SecurityCritical, DebuggerStepThrough]
  internal static unsafe void FreeGcHandle(ThumbnailListTcsHandle* c) {
    GCHandle __rpc_recvr_ptr = (GCHandle)new IntPtr(*(long*)c);
    __rpc_recvr_ptr.Free();
    *(long*)c = 0L;
  }
  /// <summary>
  /// Returns the Task of the source behind the slot, the same Task object on every call. It stays
  /// incomplete until CompleteTask runs for that source through this slot or any copy of it.
  /// </summary>
  internal static unsafe Task<ralveria.Result<List<Task<ralveria.Result<ralveria.Thumbnail>>>>> GetTaskFromHandle(Djinni.ThumbnailListPromise* c) {
    return GetCompletionSource((ThumbnailListTcsHandle*)c).Task;
  }
  /// <summary>
  /// Converts the native expected value with ToCsResult before completing, so anyone awaiting the
  /// Task sees a finished result. SetResult throws if the source is already completed, so the
  /// source shared by this slot and its copies can be completed only once. The slot is not freed
  /// here; FreeGcHandle still has to be called for it.
  /// </summary>
  internal static unsafe void CompleteTask(Djinni.ThumbnailListPromise* c, Tl.ThumbnailListExpected* cpp) {
    TaskCompletionSource<ralveria.Result<List<Task<ralveria.Result<ralveria.Thumbnail>>>>> __promise = GetCompletionSource((ThumbnailListTcsHandle*)c);
    ralveria.Result<List<Task<ralveria.Result<ralveria.Thumbnail>>>> __cs_result = ToCsResult(cpp);
    __promise.SetResult(__cs_result);
  }
  /// <summary>
  /// Gives c its own GCHandle to the same TaskCompletionSource that ctcs refers to, so completing
  /// either one completes both views. Each slot is freed separately.
  /// </summary>
  internal static unsafe Djinni.ThumbnailListPromise* CopyHandle(Djinni.ThumbnailListPromise* c, Djinni.ThumbnailListPromise* ctcs) {
    CopyHandle((ThumbnailListTcsHandle*)c, (ThumbnailListTcsHandle*)ctcs);
    return c;
  }
  /// <summary>
  /// Creates a fresh TaskCompletionSource and stores a normal GCHandle to it in the slot's first 8
  /// bytes; this keeps the source alive while only native memory refers to it.
  /// RunContinuationsAsynchronously stops code awaiting the Task from running inside SetResult, so
  /// CompleteTask returns without running it. Any earlier value in the slot is overwritten, not
  /// freed.
  /// </summary>
  internal static unsafe Djinni.ThumbnailListPromise* AllocateCompletionSource(Djinni.ThumbnailListPromise* c) {
    *(long*)c = (long)(IntPtr)GCHandle.Alloc(new TaskCompletionSource<ralveria.Result<List<Task<ralveria.Result<ralveria.Thumbnail>>>>>(TaskCreationOptions.RunContinuationsAsynchronously) );
    return c;
  }
  /// <summary>
  /// True when the shared pointer's first word, its stored object address, is non-null.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsHandleSet(StdLib.ThumbnailsSharedPtr* c) {
    return ((*(void**)c != null) ? 1 : 0) != 0;
  }
  /// <summary>
  /// Same read as the CppThumbnailsTransaction overload: the first 8 bytes of the owner are taken
  /// as the transaction's address.
  /// </summary>
  internal static unsafe melranex.locker.bindings.ThumbnailsTransaction* LoadTransactionPointer(StdLib.ThumbnailsTransactionOwner* c) {
    return ((melranex.locker.bindings.ThumbnailsTransaction*)*(long*)c);
  }
  /// <summary>
  /// Destroys the vector with DestroyVector and frees its 24-byte block only when bit 0 of flags is
  /// set. The pointer is returned either way.
  /// </summary>
  internal static unsafe void* ScalarDeletingDestructor(StdLib.ThumbnailTaskVector* c, uint flags) {
    DestroyVector(c);
    {
      if ((flags & 1) != 0) {
        delete((void*)c, 24UL);
      }
    }
    return (void*)c;
  }
  /// <summary>
  /// Assigns rhs into c by passing both to AssignStorage as ThumbnailListOperationsBase at the same
  /// addresses. The copy-assign and move-assign base overloads that follow end in the same
  /// AssignStorage call.
  /// </summary>
  internal static unsafe Tl.ThumbnailListExpected* CopyAssign(Tl.ThumbnailListExpected* c, Tl.ThumbnailListExpected* rhs) {
    AssignStorage((Tl.detail.ThumbnailListOperationsBase*)c, (Tl.detail.ThumbnailListOperationsBase*)rhs);
    return c;
  }
  internal static unsafe Tl.detail.ThumbnailListCopyAssignBase* CopyAssign(Tl.detail.ThumbnailListCopyAssignBase* c, Tl.detail.ThumbnailListCopyAssignBase* rhs) {
    AssignStorage((Tl.detail.ThumbnailListOperationsBase*)c, (Tl.detail.ThumbnailListOperationsBase*)rhs);
    return c;
  }
  internal static unsafe Tl.detail.ThumbnailListMoveAssignBase* CopyAssign(Tl.detail.ThumbnailListMoveAssignBase* c, Tl.detail.ThumbnailListMoveAssignBase* rhs) {
    AssignStorage((Tl.detail.ThumbnailListOperationsBase*)c, (Tl.detail.ThumbnailListOperationsBase*)rhs);
    return c;
  }
  /// <summary>
  /// Leaves the memory at c untouched, ignores the deleter argument and returns c.
  /// </summary>
  internal static unsafe StdLib.ThumbnailsDeleterPair* InitializeEmpty(StdLib.ThumbnailsDeleterPair* c, StdLib.ThumbnailsDeleter* A_0) {
    return c;
  }
  /// <summary>
  /// Stores the raw pointer in the first 8 bytes of c without releasing any pointer already there.
  /// TakeOwnership is the matching read-and-clear.
  /// </summary>
  internal static unsafe StdLib.StdRecord58* StorePointer(StdLib.StdRecord58* c, Djinni.detail.DetailSlot24Part26* _Ptr) {
    *(long*)(c) = (long)_Ptr;
    return c;
  }
  internal static unsafe StdLib.ThumbnailsDeleter* Identity(StdLib.ThumbnailsDeleter* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Assigns one optional to another by calling AssignOptional on their base views at the same
  /// addresses.
  /// </summary>
  internal static unsafe StdLib.ThumbnailListOptional* CopyAssign(StdLib.ThumbnailListOptional* c, StdLib.ThumbnailListOptional* A_0) {
    AssignOptional((StdLib.ThumbnailListOptionalBase*)c, (StdLib.ThumbnailListOptionalBase*)A_0);
    return c;
  }
  internal static unsafe Tl.ThumbnailListExpected* Identity(Tl.ThumbnailListExpected* _Arg) {
    return _Arg;
  }
  internal static unsafe ThumbnailListTcsHandle* Identity(ThumbnailListTcsHandle* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Same read as LoadTransactionPointer: the first 8 bytes are taken as the transaction's address.
  /// </summary>
  internal static unsafe melranex.locker.bindings.ThumbnailsTransaction* LoadTransactionPointer2(StdLib.CppThumbnailsTransaction* ptr) {
    return ((melranex.locker.bindings.ThumbnailsTransaction*)*(long*)ptr);
  }
  /// <summary>
  /// Reinterprets the record as its deleter part at the same address; no offset is applied.
  /// </summary>
  internal static unsafe StdLib.ThumbnailsDeleter* CastToPointerBase(StdLib.StdRecord26* c) {
    return (StdLib.ThumbnailsDeleter*)c;
  }
  /// <summary>
  /// Read-and-clear: returns the stored pointer and zeroes the record, so the caller becomes
  /// responsible for the object. On an empty record it returns null and the record stays zero.
  /// </summary>
  internal static unsafe Djinni.detail.DetailSlot24Part26* TakeOwnership(StdLib.StdRecord58* c) {
    Djinni.detail.DetailSlot24Part26* _Tmp0 = (Djinni.detail.DetailSlot24Part26*)(*(long*)(c));
    *(long*)(c) = 0L;
    return _Tmp0;
  }
  internal static unsafe StdLib.ThumbnailsDeleterPair* CastToPointerBase(StdLib.ThumbnailsBasePtrPair* c) {
    return (StdLib.ThumbnailsDeleterPair*)c;
  }
  [SecuritySafeCritical]
  internal static unsafe TaskCompletionSource<ralveria.Result<List<Task<ralveria.Result<ralveria.Thumbnail>>>>> GetCompletionSource(ThumbnailListTcsHandle* c) {
    GCHandle __rpc_recvr_ptr = (GCHandle)new IntPtr(*(long*)c);
    return (TaskCompletionSource<ralveria.Result<List<Task<ralveria.Result<ralveria.Thumbnail>>>>>)__rpc_recvr_ptr.Target;
  }
  [SpecialName]
  internal static unsafe ThumbnailListTcsHandle* CopyHandle(ThumbnailListTcsHandle* c, ThumbnailListTcsHandle* r) {
    GCHandle __rpc_to_clone_ptr = (GCHandle)new IntPtr(*(long*)r);
    *(long*)c = (long)(IntPtr)GCHandle.Alloc(__rpc_to_clone_ptr.Target) ;
    return c;
  }
  /// <summary>
  /// Wraps an existing source in a new GCHandle and stores it in c. Unlike
  /// AllocateCompletionSource, it does not create the source, so the source keeps whatever creation
  /// options the caller chose.
  /// </summary>
  internal static unsafe ThumbnailListTcsHandle* StoreCompletionSource(ThumbnailListTcsHandle* c, TaskCompletionSource<ralveria.Result<List<Task<ralveria.Result<ralveria.Thumbnail>>>>> t) {
    *(long*)c = (long)(IntPtr)GCHandle.Alloc(t) ;
    return c;
  }
  /// <summary>
  /// Returns the object address stored in the first 8 bytes of the pointer base, reading only.
  /// </summary>
  internal static unsafe Djinni.detail.ThumbnailsProxyEntry* ReadDetailPointer(StdLib.ThumbnailsPtrBase* c) {
    return ((Djinni.detail.ThumbnailsProxyEntry*)*(long*)c);
  }
  /// <summary>
  /// Copies _Other into c by calling CopySharedPtr on the ThumbnailsPtrBase views at the same
  /// addresses.
  /// </summary>
  internal static unsafe void AssignFrom(StdLib.ThumbnailsSharedPtr* c, StdLib.ThumbnailsSharedPtr* _Other) {
    CopySharedPtr((StdLib.ThumbnailsPtrBase*)c, (StdLib.ThumbnailsPtrBase*)_Other);
  }
  /// <summary>
  /// Runs DestroyVector on the vector without freeing the vector's own block, like
  /// ScalarDeletingDestructor with flags = 0.
  /// </summary>
  internal static unsafe void DestroyScalar(StdLib.ThumbnailTaskVector* c) {
    DestroyVector(c);
  }
  /// <summary>
  /// Does nothing; the object and its memory are left as they are.
  /// </summary>
  internal static unsafe void NoOpDispose(Djinni.detail.ThumbnailsCallbackBase* c) {
  }
  /// <summary>
  /// Destroys the expected value's contents with DestroyStorage and frees its 56-byte block only
  /// when bit 0 of flags is set. The pointer is returned either way.
  /// </summary>
  internal static unsafe void* ScalarDeletingDestructor(Tl.ThumbnailListExpected* c, uint flags) {
    DestroyStorage((Tl.detail.ThumbnailListDestructBase*)c);
    {
      if ((flags & 1) != 0) {
        delete((void*)c, 56UL);
      }
    }
    return (void*)c;
  }
  /// <summary>
  /// Copies the 8-byte pointer stored at e into c. The tag argument only selects this overload, and
  /// e keeps its value.
  /// </summary>
  internal static unsafe StdLib.StdRecord26* ConstructFromPointer(StdLib.StdRecord26* c, StdLib._Zero_then_variadic_args_t __unnamed000, Djinni.detail.DetailSlot24Part26** e) {
    *(long*)(c) = *(long*)(e);
    return c;
  }
  /// <summary>
  /// Writes the pointer found at _New_val into _Val and returns _Val's old value. If _Val holds A
  /// and _New_val holds B, _Val ends up holding B and A is returned. _New_val is left unchanged,
  /// and the exchange is a plain read then write, not an atomic one.
  /// </summary>
  internal static unsafe Djinni.detail.DetailSlot24Part26* ExchangePointer(Djinni.detail.DetailSlot24Part26** _Val, void** _New_val) {
    Djinni.detail.DetailSlot24Part26* _Result = (Djinni.detail.DetailSlot24Part26*)(*(Djinni.detail.DetailSlot24Part26**)(_Val));
    *(Djinni.detail.DetailSlot24Part26**)(_Val) = (Djinni.detail.DetailSlot24Part26*)*(void**)(_New_val);
    return _Result;
  }
  /// <summary>
  /// Same exchange as above with both locations typed as ThumbnailsCallbackBase pointers: the old
  /// value of _Val is returned and _New_val is left as it was.
  /// </summary>
  internal static unsafe Djinni.detail.ThumbnailsCallbackBase* ExchangePointer(Djinni.detail.ThumbnailsCallbackBase** _Val, Djinni.detail.ThumbnailsCallbackBase** _New_val) {
    Djinni.detail.ThumbnailsCallbackBase* _Result = (Djinni.detail.ThumbnailsCallbackBase*)(*(Djinni.detail.ThumbnailsCallbackBase**)(_Val));
    *(Djinni.detail.ThumbnailsCallbackBase**)(_Val) = *(Djinni.detail.ThumbnailsCallbackBase**)(_New_val);
    return _Result;
  }
  internal static unsafe Tl.detail.ThumbnailListOperationsBase* Identity(Tl.detail.ThumbnailListOperationsBase* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Reinterprets the storage base as an ExpectedValue at the same start address.
  /// </summary>
  internal static unsafe Tl.ExpectedValue* CastToBase(Tl.detail.ThumbnailListStorageBase* c) {
    return (Tl.ExpectedValue*)c;
  }
  /// <summary>
  /// Empties the optional by running ResetOptionalStorage on it; the nullopt argument only selects
  /// this overload.
  /// </summary>
  internal static unsafe StdLib.ThumbnailListOptional* ResetOptional(StdLib.ThumbnailListOptional* c, StdLib.nullopt_t A_0) {
    ResetOptionalStorage((StdLib.ThumbnailListOptionalStorage*)c);
    return c;
  }
  /// <summary>
  /// Views the expected value's storage as an Error at its start address without checking which
  /// alternative it currently holds. The caller must already know that it holds an error.
  /// </summary>
  internal static unsafe melranex.locker.bindings.Error* AsError(Tl.ThumbnailListExpected* c) {
    return (melranex.locker.bindings.Error*)c;
  }
  internal static unsafe Djinni.detail.DetailSlot24Part26** Identity(Djinni.detail.DetailSlot24Part26** _Arg) {
    return _Arg;
  }
  internal static unsafe StdLib.ThumbnailTaskVector* Identity(StdLib.ThumbnailTaskVector* _Val) {
    return _Val;
  }
  internal static unsafe Tl.detail.ThumbnailListOperationsBase* Identity2(Tl.detail.ThumbnailListOperationsBase* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Reinterprets the expected value's storage as the task vector at offset zero. As with AsError,
  /// nothing checks that a value rather than an error is held.
  /// </summary>
  internal static unsafe StdLib.ThumbnailTaskVector* CastToCppBase(Tl.ThumbnailListExpected* c) {
    return (StdLib.ThumbnailTaskVector*)c;
  }
  internal static unsafe StdLib.ThumbnailTaskVector* Identity2(StdLib.ThumbnailTaskVector* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.ThumbnailTaskEntry* Identity(Djinni.ThumbnailTaskEntry* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Exchanges the two stored pointers through a temporary: left A and right B become left B and
  /// right A. Passing the same location twice leaves it unchanged.
  /// </summary>
  internal static unsafe void SwapPointers(Djinni.detail.ThumbnailsProxyEntry** _Left, Djinni.detail.ThumbnailsProxyEntry** _Right) {
    Djinni.detail.ThumbnailsProxyEntry* _Tmp = (Djinni.detail.ThumbnailsProxyEntry*)(*(Djinni.detail.ThumbnailsProxyEntry**)(_Left));
    *(Djinni.detail.ThumbnailsProxyEntry**)(_Left) = *(Djinni.detail.ThumbnailsProxyEntry**)(_Right);
    *(Djinni.detail.ThumbnailsProxyEntry**)(_Right) = _Tmp;
  }
  internal static unsafe StdLib.ThumbnailTaskVector* CastToCppBase(Tl.detail.ThumbnailListStorageBase* c) {
    return (StdLib.ThumbnailTaskVector*)c;
  }
  /// <summary>
  /// Reads the slot's first 8 bytes as a 64-bit value and leaves the verdict to
  /// IsThumbnailHandleValid, without changing the slot.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool HandleIsValid(Djinni.Layout64.Slot16Part64* c) {
    return IsThumbnailHandleValid(*(long*)c);
  }
  /// <summary>
  /// Obtains a handle from the promise through CreateDucHandle, then gives c its own new GCHandle
  /// to the same target via the ThumbnailTcsHandle CopyHandle overload.
  /// </summary>
  internal static unsafe Djinni.Layout48.Slot8Part48* CopyHandle(Djinni.Layout48.Slot8Part48* c, Djinni.ThumbnailPromise* __promise_cs) {
    CopyHandle((ThumbnailTcsHandle*)c, (ThumbnailTcsHandle*)CreateDucHandle(__promise_cs));
    return c;
  }
  internal static unsafe Djinni.Layout48.Slot8Part48* CopyHandle(Djinni.Layout48.Slot8Part48* c, Djinni.Layout48.Slot8Part48* A_0) {
    CopyHandle((ThumbnailTcsHandle*)c, (ThumbnailTcsHandle*)A_0);
    return c;
  }
  internal static unsafe Tl.ExpectedValue* CastToBase(Tl.ThumbnailListExpected* c) {
    return (Tl.ExpectedValue*)c;
  }
  /// <summary>
  /// Reinterprets the vector as its allocator part at offset zero.
  /// </summary>
  internal static unsafe StdLib.ThumbnailTaskAllocator* CastToRangeBase(StdLib.ThumbnailTaskVector* c) {
    return (StdLib.ThumbnailTaskAllocator*)c;
  }
  /// <summary>
  /// Reads the vector's first 8 bytes as the start of its entry buffer; an empty vector may yield
  /// null.
  /// </summary>
  internal static unsafe Djinni.ThumbnailTaskEntry* LoadBufferPointer(StdLib.ThumbnailTaskVector* c) {
    return ((Djinni.ThumbnailTaskEntry*)*(long*)c);
  }
  /// <summary>
  /// Frees a buffer of _Count entries at 16 bytes each, so 3 entries release 48 bytes. The
  /// allocator argument is not used.
  /// </summary>
  internal static unsafe void DeallocateBuffer(StdLib.ThumbnailTaskAllocator* c, Djinni.ThumbnailTaskEntry* _Ptr, ulong _Count) {
    DeallocateBytes((void*)_Ptr, _Count * 16UL);
  }
  /// <summary>
  /// Releases the thumbnail promise's GCHandle and zeroes its slot through the ThumbnailTcsHandle
  /// overload.
  /// </summary>
  internal static unsafe void FreeGcHandle(Djinni.ThumbnailPromise* c) {
    FreeGcHandle((ThumbnailTcsHandle*)c);
  }
  /// <summary>
  /// Same scheme as the thumbnail-list overloads: every layer is viewed as a ThumbnailDestructBase
  /// at the same address and handed to DestroyStorage.
  /// </summary>
  internal static unsafe void ReleaseCppObject(Tl.ThumbnailExpected* c) {
    DestroyStorage((Tl.detail.ThumbnailDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.ThumbnailCopyAssignBase* c) {
    DestroyStorage((Tl.detail.ThumbnailDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.ThumbnailMoveAssignBase* c) {
    DestroyStorage((Tl.detail.ThumbnailDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.ThumbnailOperationsBase* c) {
    DestroyStorage((Tl.detail.ThumbnailDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.ThumbnailCopyBase* c) {
    DestroyStorage((Tl.detail.ThumbnailDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.ThumbnailStorageBase* c) {
    DestroyStorage((Tl.detail.ThumbnailDestructBase*)c);
  }
  internal static unsafe void FreeGcHandle(Djinni.Layout48.Slot8Part48* c) {
    FreeGcHandle((ThumbnailTcsHandle*)c);
  }
  internal static unsafe StdLib.ThumbnailListExpectedHolder* Identity(StdLib.ThumbnailListExpectedHolder* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.detail.ThumbnailsProxyEntry** Identity(Djinni.detail.ThumbnailsProxyEntry** _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.ThumbnailTaskEntry* Identity2(Djinni.ThumbnailTaskEntry* _Ptr) {
    return _Ptr;
  }
  internal static unsafe StdLib.ThumbnailSharedPtr* Identity(StdLib.ThumbnailSharedPtr* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.ThumbnailPromise* Identity(Djinni.ThumbnailPromise* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.detail.ThumbnailProxyEntry* ReadDetailPointer(StdLib.ThumbnailSharedPtr* c) {
    return ((Djinni.detail.ThumbnailProxyEntry*)*(long*)c);
  }
  internal static unsafe Djinni.Layout48.Slot8Part48* Identity(Djinni.Layout48.Slot8Part48* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.Layout16.Slot16Part16* Identity(Djinni.Layout16.Slot16Part16* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.Layout16.Slot16Part16* Identity2(Djinni.Layout16.Slot16Part16* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Same move as the thumbnail-list version: the pointer is read from _Right, _Right is zeroed,
  /// and then ResetPointer installs the pointer in c.
  /// </summary>
  internal static unsafe StdLib.ThumbnailBaseUniquePtr* MoveAssign(StdLib.ThumbnailBaseUniquePtr* c, StdLib.StdRecord44* _Right) {
    Djinni.detail.DetailSlot24Part12* _Tmp0 = (Djinni.detail.DetailSlot24Part12*)(*(long*)(_Right));
    *(long*)(_Right) = 0L;
    ResetPointer(c, (Djinni.detail.ThumbnailCallbackBase*)_Tmp0);
    return c;
  }
  internal static unsafe Djinni.ThumbnailTaskEntry* Identity3(Djinni.ThumbnailTaskEntry* _Ptr) {
    return _Ptr;
  }
  internal static unsafe StdLib.ThumbnailTaskAllocator* Identity(StdLib.ThumbnailTaskAllocator* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Stores the entry pointer found at _New_val into _Val and returns the previous one; _New_val is
  /// left unchanged.
  /// </summary>
  internal static unsafe Djinni.ThumbnailTaskEntry* ExchangePointer(Djinni.ThumbnailTaskEntry** _Val, void** _New_val) {
    Djinni.ThumbnailTaskEntry* _Result = (Djinni.ThumbnailTaskEntry*)(*(Djinni.ThumbnailTaskEntry**)(_Val));
    *(Djinni.ThumbnailTaskEntry**)(_Val) = (Djinni.ThumbnailTaskEntry*)*(void**)(_New_val);
    return _Result;
  }
  [DebuggerStepThrough, SecurityCritical]
  internal static unsafe void FreeGcHandle(ThumbnailTcsHandle* c) {
    GCHandle __rpc_recvr_ptr = (GCHandle)new IntPtr(*(long*)c);
    __rpc_recvr_ptr.Free();
    *(long*)c = 0L;
  }
  /// <summary>
  /// Returns the Task of the thumbnail source behind the slot. It completes when CompleteTask runs
  /// for that source.
  /// </summary>
  internal static unsafe Task<ralveria.Result<ralveria.Thumbnail>> GetTaskFromHandle(Djinni.ThumbnailPromise* c) {
    return GetCompletionSource((ThumbnailTcsHandle*)c).Task;
  }
  /// <summary>
  /// Converts the native expected thumbnail with ToCsResult, then sets it on the source. A second
  /// completion of the same source throws, and the slot still has to be freed afterwards.
  /// </summary>
  internal static unsafe void CompleteTask(Djinni.ThumbnailPromise* c, Tl.ThumbnailExpected* cpp) {
    TaskCompletionSource<ralveria.Result<ralveria.Thumbnail>> __promise = GetCompletionSource((ThumbnailTcsHandle*)c);
    ralveria.Result<ralveria.Thumbnail> __cs_result = ToCsResult(cpp);
    __promise.SetResult(__cs_result);
  }
  internal static unsafe Djinni.ThumbnailPromise* CopyHandle(Djinni.ThumbnailPromise* c, Djinni.ThumbnailPromise* ctcs) {
    CopyHandle((ThumbnailTcsHandle*)c, (ThumbnailTcsHandle*)ctcs);
    return c;
  }
  /// <summary>
  /// Creates a thumbnail TaskCompletionSource whose continuations run asynchronously and stores a
  /// new GCHandle to it in the slot. Any earlier slot value is overwritten without being freed.
  /// </summary>
  internal static unsafe Djinni.ThumbnailPromise* AllocateCompletionSource(Djinni.ThumbnailPromise* c) {
    *(long*)c = (long)(IntPtr)GCHandle.Alloc(new TaskCompletionSource<ralveria.Result<ralveria.Thumbnail>>(TaskCreationOptions.RunContinuationsAsynchronously) );
    return c;
  }
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsHandleSet(StdLib.ThumbnailSharedPtr* c) {
    return ((*(void**)c != null) ? 1 : 0) != 0;
  }
  /// <summary>
  /// Reinterprets the vector pair as its allocator part at offset zero.
  /// </summary>
  internal static unsafe StdLib.ThumbnailTaskAllocator* CastToRangeBase(StdLib.ThumbnailTaskVectorPair* c) {
    return (StdLib.ThumbnailTaskAllocator*)c;
  }
  /// <summary>
  /// Reinterprets the holder as the expected value stored at its start.
  /// </summary>
  internal static unsafe Tl.ThumbnailListExpected* CastToCppBase(StdLib.ThumbnailListExpectedHolder* c) {
    return (Tl.ThumbnailListExpected*)c;
  }
  /// <summary>
  /// Leaves c untouched and ignores the source allocator; nothing is copied.
  /// </summary>
  [SpecialName]
  internal static unsafe StdLib.ThumbnailTaskAllocator* InitializeEmpty(StdLib.ThumbnailTaskAllocator* c, StdLib.ThumbnailTaskAllocator* A_0) {
    return c;
  }
  internal static unsafe Tl.ThumbnailExpected* CopyAssign(Tl.ThumbnailExpected* c, Tl.ThumbnailExpected* rhs) {
    AssignStorage((Tl.detail.ThumbnailOperationsBase*)c, (Tl.detail.ThumbnailOperationsBase*)rhs);
    return c;
  }
  internal static unsafe Tl.detail.ThumbnailCopyAssignBase* CopyAssign(Tl.detail.ThumbnailCopyAssignBase* c, Tl.detail.ThumbnailCopyAssignBase* rhs) {
    AssignStorage((Tl.detail.ThumbnailOperationsBase*)c, (Tl.detail.ThumbnailOperationsBase*)rhs);
    return c;
  }
  internal static unsafe Tl.detail.ThumbnailMoveAssignBase* CopyAssign(Tl.detail.ThumbnailMoveAssignBase* c, Tl.detail.ThumbnailMoveAssignBase* rhs) {
    AssignStorage((Tl.detail.ThumbnailOperationsBase*)c, (Tl.detail.ThumbnailOperationsBase*)rhs);
    return c;
  }
  internal static unsafe StdLib.ThumbnailDeleterPair* InitializeEmpty(StdLib.ThumbnailDeleterPair* c, StdLib.ThumbnailDeleter* A_0) {
    return c;
  }
  internal static unsafe Tl.ThumbnailListExpected* Identity2(Tl.ThumbnailListExpected* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Assigns c into the existing object at _Obj through AssignStorage. Note that the destination is
  /// the first parameter here.
  /// </summary>
  internal static unsafe void AssignInPlace(Tl.ThumbnailListExpected* _Obj, Tl.ThumbnailListExpected* c) {
    AssignStorage((Tl.detail.ThumbnailListOperationsBase*)_Obj, (Tl.detail.ThumbnailListOperationsBase*)c);
  }
  internal static unsafe StdLib.StdRecord44* StorePointer(StdLib.StdRecord44* c, Djinni.detail.DetailSlot24Part12* _Ptr) {
    *(long*)(c) = (long)_Ptr;
    return c;
  }
  internal static unsafe StdLib.ThumbnailDeleter* Identity(StdLib.ThumbnailDeleter* _Arg) {
    return _Arg;
  }
  internal static unsafe StdLib.ThumbnailTaskAllocator* Identity2(StdLib.ThumbnailTaskAllocator* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.ThumbnailTaskEntry** Identity(Djinni.ThumbnailTaskEntry** _Arg) {
    return _Arg;
  }
  internal static unsafe StdLib.ThumbnailOptional* CopyAssign(StdLib.ThumbnailOptional* c, StdLib.ThumbnailOptional* A_0) {
    AssignOptional((StdLib.ThumbnailOptionalBase*)c, (StdLib.ThumbnailOptionalBase*)A_0);
    return c;
  }
  internal static unsafe Tl.ThumbnailExpected* Identity(Tl.ThumbnailExpected* _Arg) {
    return _Arg;
  }
  internal static unsafe ThumbnailTcsHandle* Identity(ThumbnailTcsHandle* _Arg) {
    return _Arg;
  }
  internal static unsafe StdLib.ThumbnailDeleter* CastToPointerBase(StdLib.StdRecord12* c) {
    return (StdLib.ThumbnailDeleter*)c;
  }
  internal static unsafe Djinni.detail.DetailSlot24Part12* TakeOwnership(StdLib.StdRecord44* c) {
    Djinni.detail.DetailSlot24Part12* _Tmp0 = (Djinni.detail.DetailSlot24Part12*)(*(long*)(c));
    *(long*)(c) = 0L;
    return _Tmp0;
  }
  internal static unsafe StdLib.ThumbnailDeleterPair* CastToPointerBase(StdLib.ThumbnailBasePtrPair* c) {
    return (StdLib.ThumbnailDeleterPair*)c;
  }
  [SecuritySafeCritical]
  internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.Thumbnail>> GetCompletionSource(ThumbnailTcsHandle* c) {
    GCHandle __rpc_recvr_ptr = (GCHandle)new IntPtr(*(long*)c);
    return (TaskCompletionSource<ralveria.Result<ralveria.Thumbnail>>)__rpc_recvr_ptr.Target;
  }
  [SpecialName]
  internal static unsafe ThumbnailTcsHandle* CopyHandle(ThumbnailTcsHandle* c, ThumbnailTcsHandle* r) {
    GCHandle __rpc_to_clone_ptr = (GCHandle)new IntPtr(*(long*)r);
    *(long*)c = (long)(IntPtr)GCHandle.Alloc(__rpc_to_clone_ptr.Target) ;
    return c;
  }
  internal static unsafe ThumbnailTcsHandle* StoreCompletionSource(ThumbnailTcsHandle* c, TaskCompletionSource<ralveria.Result<ralveria.Thumbnail>> t) {
    *(long*)c = (long)(IntPtr)GCHandle.Alloc(t) ;
    return c;
  }
  internal static unsafe Djinni.detail.ThumbnailProxyEntry* ReadDetailPointer(StdLib.ThumbnailPtrBase* c) {
    return ((Djinni.detail.ThumbnailProxyEntry*)*(long*)c);
  }
  internal static unsafe void AssignFrom(StdLib.ThumbnailSharedPtr* c, StdLib.ThumbnailSharedPtr* _Other) {
    CopySharedPtr((StdLib.ThumbnailPtrBase*)c, (StdLib.ThumbnailPtrBase*)_Other);
  }
  internal static unsafe void NoOpDispose(Djinni.detail.ThumbnailCallbackBase* c) {
  }
  /// <summary>
  /// Destroys the thumbnail expected value with DestroyStorage and frees its 56-byte block only
  /// when bit 0 of flags is set.
  /// </summary>
  internal static unsafe void* ScalarDeletingDestructor(Tl.ThumbnailExpected* c, uint flags) {
    DestroyStorage((Tl.detail.ThumbnailDestructBase*)c);
    {
      if ((flags & 1) != 0) {
        delete((void*)c, 56UL);
      }
    }
    return (void*)c;
  }
  internal static unsafe Tl.ThumbnailListExpected* Identity3(Tl.ThumbnailListExpected* _Val) {
    return _Val;
  }
  /// <summary>
  /// Assigns c into the object at _Location through AssignStorage and returns _Location.
  /// </summary>
  internal static unsafe Tl.ThumbnailListExpected* AssignInPlace2(Tl.ThumbnailListExpected* _Location, Tl.ThumbnailListExpected* c) {
    AssignStorage((Tl.detail.ThumbnailListOperationsBase*)_Location, (Tl.detail.ThumbnailListOperationsBase*)c);
    return _Location;
  }
  /// <summary>
  /// Copies the 8-byte pointer stored at e into c; e keeps its value.
  /// </summary>
  internal static unsafe StdLib.StdRecord12* ConstructFromPointer(StdLib.StdRecord12* c, StdLib._Zero_then_variadic_args_t __unnamed000, Djinni.detail.DetailSlot24Part12** e) {
    *(long*)(c) = *(long*)(e);
    return c;
  }
  internal static unsafe Djinni.detail.DetailSlot24Part12* ExchangePointer(Djinni.detail.DetailSlot24Part12** _Val, void** _New_val) {
    Djinni.detail.DetailSlot24Part12* _Result = (Djinni.detail.DetailSlot24Part12*)(*(Djinni.detail.DetailSlot24Part12**)(_Val));
    *(Djinni.detail.DetailSlot24Part12**)(_Val) = (Djinni.detail.DetailSlot24Part12*)*(void**)(_New_val);
    return _Result;
  }
  internal static unsafe Djinni.detail.ThumbnailCallbackBase* ExchangePointer(Djinni.detail.ThumbnailCallbackBase** _Val, Djinni.detail.ThumbnailCallbackBase** _New_val) {
    Djinni.detail.ThumbnailCallbackBase* _Result = (Djinni.detail.ThumbnailCallbackBase*)(*(Djinni.detail.ThumbnailCallbackBase**)(_Val));
    *(Djinni.detail.ThumbnailCallbackBase**)(_Val) = *(Djinni.detail.ThumbnailCallbackBase**)(_New_val);
    return _Result;
  }
  internal static unsafe Tl.detail.ThumbnailOperationsBase* Identity(Tl.detail.ThumbnailOperationsBase* _Arg) {
    return _Arg;
  }
  internal static unsafe StdLib.ThumbnailOptional* ResetOptional(StdLib.ThumbnailOptional* c, StdLib.nullopt_t A_0) {
    ResetOptionalStorage((StdLib.ThumbnailOptionalStorage*)c);
    return c;
  }
  internal static unsafe Tl.ExpectedValue* CastToBase(Tl.detail.ThumbnailStorageBase* c) {
    return (Tl.ExpectedValue*)c;
  }
  internal static unsafe melranex.locker.bindings.Error* AsError(Tl.ThumbnailExpected* c) {
    return (melranex.locker.bindings.Error*)c;
  }
  internal static unsafe Djinni.detail.DetailSlot24Part12** Identity(Djinni.detail.DetailSlot24Part12** _Arg) {
    return _Arg;
  }
  internal static unsafe melranex.locker.bindings.Thumbnail* Identity(melranex.locker.bindings.Thumbnail* _Val) {
    return _Val;
  }
  internal static unsafe Tl.detail.ThumbnailOperationsBase* Identity2(Tl.detail.ThumbnailOperationsBase* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Views the expected value's storage as a Thumbnail at its start address without checking that a
  /// value, not an error, is held.
  /// </summary>
  internal static unsafe melranex.locker.bindings.Thumbnail* AsThumbnail(Tl.ThumbnailExpected* c) {
    return (melranex.locker.bindings.Thumbnail*)c;
  }
  internal static unsafe melranex.locker.bindings.Thumbnail* Identity2(melranex.locker.bindings.Thumbnail* _Arg) {
    return _Arg;
  }
  internal static unsafe void SwapPointers(Djinni.detail.ThumbnailProxyEntry** _Left, Djinni.detail.ThumbnailProxyEntry** _Right) {
    Djinni.detail.ThumbnailProxyEntry* _Tmp = (Djinni.detail.ThumbnailProxyEntry*)(*(Djinni.detail.ThumbnailProxyEntry**)(_Left));
    *(Djinni.detail.ThumbnailProxyEntry**)(_Left) = *(Djinni.detail.ThumbnailProxyEntry**)(_Right);
    *(Djinni.detail.ThumbnailProxyEntry**)(_Right) = _Tmp;
  }
  internal static unsafe melranex.locker.bindings.Thumbnail* AsThumbnail(Tl.detail.ThumbnailStorageBase* c) {
    return (melranex.locker.bindings.Thumbnail*)c;
  }
  internal static unsafe Tl.ExpectedValue* CastToBase(Tl.ThumbnailExpected* c) {
    return (Tl.ExpectedValue*)c;
  }
  internal static unsafe StdLib.ThumbnailExpectedHolder* Identity(StdLib.ThumbnailExpectedHolder* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.detail.ThumbnailProxyEntry** Identity(Djinni.detail.ThumbnailProxyEntry** _Arg) {
    return _Arg;
  }
  internal static unsafe Tl.ThumbnailExpected* CastToCppBase(StdLib.ThumbnailExpectedHolder* c) {
    return (Tl.ThumbnailExpected*)c;
  }
  internal static unsafe Tl.ThumbnailExpected* Identity2(Tl.ThumbnailExpected* _Arg) {
    return _Arg;
  }
  internal static unsafe void AssignInPlace(Tl.ThumbnailExpected* _Obj, Tl.ThumbnailExpected* c) {
    AssignStorage((Tl.detail.ThumbnailOperationsBase*)_Obj, (Tl.detail.ThumbnailOperationsBase*)c);
  }
  internal static unsafe Tl.ThumbnailExpected* Identity3(Tl.ThumbnailExpected* _Val) {
    return _Val;
  }
  internal static unsafe Tl.ThumbnailExpected* AssignInPlace2(Tl.ThumbnailExpected* _Location, Tl.ThumbnailExpected* c) {
    AssignStorage((Tl.detail.ThumbnailOperationsBase*)_Location, (Tl.detail.ThumbnailOperationsBase*)c);
    return _Location;
  }
  internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, TranslationUnitB.__clr_placement_new_t __unnamed002) {
    return _Where;
  }
  internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, TranslationUnitC.__clr_placement_new_t __unnamed002) {
    return _Where;
  }
  internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, TranslationUnitD.__clr_placement_new_t __unnamed002) {
    return _Where;
  }
  internal static unsafe melranex.locker.bindings.TraceBackResolution* Identity(melranex.locker.bindings.TraceBackResolution* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Converts by plain numeric cast, so the two enum types must keep the same underlying value for
  /// each member. There is no range check: a number with no matching member passes through
  /// unchanged.
  /// </summary>
  internal static ralveria.TraceBackResolution ToPublicTraceBackResolution(melranex.locker.bindings.TraceBackResolution e) {
    return (ralveria.TraceBackResolution)e;
  }
  /// <summary>
  /// Reverse of ToPublicTraceBackResolution, under the same rule that member values match one to
  /// one.
  /// </summary>
  internal static melranex.locker.bindings.TraceBackResolution ToInternalTraceBackResolution(ralveria.TraceBackResolution e) {
    return (melranex.locker.bindings.TraceBackResolution)e;
  }
  internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, TranslationUnitE.__clr_placement_new_t __unnamed002) {
    return _Where;
  }
  /// <summary>
  /// Reads the first 8 bytes of the holder as the traced transaction's address; zero yields null.
  /// </summary>
  internal static unsafe melranex.locker.bindings.TracedBackMarkedNodeTransaction* LoadTracedTransactionPointer(StdLib.CppTracedBackMarkedNodeTransaction* c) {
    return ((melranex.locker.bindings.TracedBackMarkedNodeTransaction*)*(long*)c);
  }
  internal static unsafe Djinni.TracedBackMarkedNodeTransactionTraits* Identity(Djinni.TracedBackMarkedNodeTransactionTraits* _Arg) {
    return _Arg;
  }
  internal static unsafe StdLib.CppTracedBackMarkedNodeTransaction* Identity(StdLib.CppTracedBackMarkedNodeTransaction* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Delegates straight to GetTracedBackMarkedNodeTransactionProxy with the same native reference.
  /// </summary>
  internal static unsafe ralveria.TracedBackMarkedNodeTransactionCppProxy WrapTracedBackMarkedNodeTransaction(StdLib.CppTracedBackMarkedNodeTransaction* cppRef) {
    return GetTracedBackMarkedNodeTransactionProxy(cppRef);
  }
  /// <summary>
  /// Reads the slot's first 8 bytes as a 64-bit value and leaves the verdict to
  /// IsTracedNodeHandleValid.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool HandleIsValid(Djinni.Layout65.Slot16Part65* c) {
    return IsTracedNodeHandleValid(*(long*)c);
  }
  /// <summary>
  /// Obtains a handle from the promise through CreateDxaHandle and copies it into c. Unlike the
  /// thumbnail families, this goes through CopyGCHandle rather than a CopyHandle overload.
  /// </summary>
  internal static unsafe Djinni.Layout49.Slot8Part49* CopyHandle(Djinni.Layout49.Slot8Part49* c, Djinni.TracedNodePromise* __promise_cs) {
    CopyGCHandle((TracedNodeTcsHandle*)c, (TracedNodeTcsHandle*)CreateDxaHandle(__promise_cs));
    return c;
  }
  internal static unsafe Djinni.Layout49.Slot8Part49* CopyHandle(Djinni.Layout49.Slot8Part49* c, Djinni.Layout49.Slot8Part49* A_0) {
    CopyGCHandle((TracedNodeTcsHandle*)c, (TracedNodeTcsHandle*)A_0);
    return c;
  }
  /// <summary>
  /// True when the traced transaction holder's first word is non-null.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsHandleSet(StdLib.CppTracedBackMarkedNodeTransaction* c) {
    return ((*(void**)c != null) ? 1 : 0) != 0;
  }
  /// <summary>
  /// Releases the traced-node promise's GCHandle and zeroes its slot through the
  /// TracedNodeTcsHandle overload.
  /// </summary>
  internal static unsafe void FreeGcHandle(Djinni.TracedNodePromise* c) {
    FreeGcHandle((TracedNodeTcsHandle*)c);
  }
  /// <summary>
  /// Views every traced-node layer as a TracedNodeDestructBase at the same address and runs
  /// DestroyStorage on it.
  /// </summary>
  internal static unsafe void ReleaseCppObject(Tl.TracedNodeExpected* c) {
    DestroyStorage((Tl.detail.TracedNodeDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.TracedNodeCopyAssignBase* c) {
    DestroyStorage((Tl.detail.TracedNodeDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.TracedNodeMoveAssignBase* c) {
    DestroyStorage((Tl.detail.TracedNodeDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.TracedNodeOperationsBase* c) {
    DestroyStorage((Tl.detail.TracedNodeDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.TracedNodeCopyBase* c) {
    DestroyStorage((Tl.detail.TracedNodeDestructBase*)c);
  }
  internal static unsafe void ReleaseCppObject(Tl.detail.TracedNodeStorageBase* c) {
    DestroyStorage((Tl.detail.TracedNodeDestructBase*)c);
  }
  internal static unsafe void FreeGcHandle(Djinni.Layout49.Slot8Part49* c) {
    FreeGcHandle((TracedNodeTcsHandle*)c);
  }
  /// <summary>
  /// Tears the proxy down with DestroyProxy and frees its 32-byte block only when bit 0 of flags is
  /// set; the pointer is returned either way.
  /// </summary>
  internal static unsafe void* ScalarDeletingDestructor(Djinni.Proxies.NativeTracedBackMarkedNodeTransaction* c, uint flags) {
    DestroyProxy(c);
    {
      if ((flags & 1) != 0) {
        delete((void*)c, 32UL);
      }
    }
    return (void*)c;
  }
  internal static unsafe StdLib.CppTracedBackMarkedNodeTransaction* Identity2(StdLib.CppTracedBackMarkedNodeTransaction* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.TracedNodePromise* Identity(Djinni.TracedNodePromise* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.detail.TracedNodeProxyEntry* ReadDetailPointer(StdLib.TracedNodeSharedPtr* c) {
    return ((Djinni.detail.TracedNodeProxyEntry*)*(long*)c);
  }
  internal static unsafe Djinni.Layout49.Slot8Part49* Identity(Djinni.Layout49.Slot8Part49* _Arg) {
    return _Arg;
  }
  internal static unsafe StdLib.TracedNodeSharedPtr* Identity(StdLib.TracedNodeSharedPtr* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.Layout17.Slot16Part17* Identity(Djinni.Layout17.Slot16Part17* _Arg) {
    return _Arg;
  }
  internal static unsafe Djinni.Layout17.Slot16Part17* Identity2(Djinni.Layout17.Slot16Part17* _Arg) {
    return _Arg;
  }
  /// <summary>
  /// Takes the pointer from _Right, zeroes _Right, and then passes the pointer to ResetPointer on
  /// c, so _Right has let go before c takes it.
  /// </summary>
  internal static unsafe StdLib.TracedNodeBaseUniquePtr* MoveAssign(StdLib.TracedNodeBaseUniquePtr* c, StdLib.StdRecord45* _Right) {
    Djinni.detail.DetailSlot24Part13* _Tmp0 = (Djinni.detail.DetailSlot24Part13*)(*(long*)(_Right));
    *(long*)(_Right) = 0L;
    ResetPointer(c, (Djinni.detail.TracedNodeCallbackBase*)_Tmp0);
    return c;
  }
  [DebuggerStepThrough, SecurityCritical]
  internal static unsafe void FreeGcHandle(TracedNodeTcsHandle* c) {
    GCHandle __rpc_recvr_ptr = (GCHandle)new IntPtr(*(long*)c);
    __rpc_recvr_ptr.Free();
    *(long*)c = 0L;
  }
  /// <summary>
  /// Returns the Task of the traced-node source, looked up through GetNodeTaskSource rather than
  /// GetCompletionSource.
  /// </summary>
  internal static unsafe Task<ralveria.Result<ralveria.TracedBackMarkedNode>> GetTaskFromHandle(Djinni.TracedNodePromise* c) {
    return GetNodeTaskSource((TracedNodeTcsHandle*)c).Task;
  }
  /// <summary>
  /// Converts the native expected node with ToCsResult and sets the result on the source found by
  /// GetNodeTaskSource. A second completion throws, and the slot is not freed here.
  /// </summary>
  internal static unsafe void CompleteTask(Djinni.TracedNodePromise* c, Tl.TracedNodeExpected* cpp) {
    TaskCompletionSource<ralveria.Result<ralveria.TracedBackMarkedNode>> __promise = GetNodeTaskSource((TracedNodeTcsHandle*)c);
    ralveria.Result<ralveria.TracedBackMarkedNode> __cs_result = ToCsResult(cpp);
    __promise.SetResult(__cs_result);
  }
}
