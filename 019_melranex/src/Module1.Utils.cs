/*
 * Provides low-level helpers that let managed code work directly on memory laid out like native
 * structures. Most methods forward, reinterpret or exchange raw pointers, reading or writing only
 * the first field of a block. Several keep managed objects (byte arrays, arbitrary objects and
 * weak references) reachable from native memory by storing a GCHandle as an 8-byte integer in a
 * slot; that slot must be allocated before it is read or set, and freed last. Mutex helpers wrap
 * Win32 critical sections, and the remaining helpers build, compare and read iterators, entries
 * and buckets of two keyed tables and one name table.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1 {
    /// <summary>
    /// Copies the pointer held in *source into the first pointer-sized field of record and returns
    /// record so calls can chain. The tag argument is never read; it only selects this overload.
    /// </summary>
    internal static unsafe StdRecord15* AssignPointerFromEej(StdRecord15* record, StdLib._Zero_then_variadic_args_t tag, DetailSlot24Part15** source) {
        *(DetailSlot24Part15**)record = *source;
        return record;
    }

    /// <summary>
    /// Stores a new pointer and returns the old one: *value receives *newValue reinterpreted as the
    /// slot's pointer type. For example, if the slot holds A and newValue points at B, the slot
    /// ends up holding B and A is returned, so the caller holds the only remaining copy of A.
    /// </summary>
    internal static unsafe DetailSlot24Part15* ExchangeEejPointer(DetailSlot24Part15** value, void** newValue) {
        DetailSlot24Part15* old = *value;
        *value = (DetailSlot24Part15*)*newValue;
        return old;
    }

    /// <summary>
    /// Uses the same exchange pattern as ExchangeEejPointer but for slot-state pointers. If the
    /// returned pointer is discarded, this code keeps no other reference to it.
    /// </summary>
    internal static unsafe Djinni.detail.SlotState* ExchangeEeyPointer(Djinni.detail.SlotState** value, Djinni.detail.SlotState** newValue) {
        Djinni.detail.SlotState* old = *value;
        *value = *newValue;
        return old;
    }

    /// <summary>
    /// Returns its argument unchanged, as do the other Forward* helpers in this class. None of them
    /// checks anything, so a null pointer comes straight back as null.
    /// </summary>
    internal static unsafe Tl.detail.ExpectedStorageBase* ForwardEebPointer(Tl.detail.ExpectedStorageBase* arg) {
        return arg;
    }

    /// <summary>
    /// Reinterprets the payload address as an ExpectedValue without converting or checking it. The
    /// caller must already know that the payload holds that type.
    /// </summary>
    internal static unsafe ExpectedValue* CastEedToZi(Tl.detail.ExpectedPayload* payload) {
        return (ExpectedValue*)payload;
    }

    /// <summary>
    /// Views the storage address as an Error. This only makes sense when the storage currently
    /// holds the error alternative, which the method does not check.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Error* CastEdsToError(Tl.ExpectedStorage* storage) {
        return (melranex.locker.bindings.Error*)storage;
    }

    internal static unsafe DetailSlot24Part15** ForwardEejHandle(DetailSlot24Part15** arg) {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.UnlockResult* ForwardUnlockResultPointer(melranex.locker.bindings.UnlockResult* value) {
        return value;
    }

    internal static unsafe Tl.detail.ExpectedStorageBase* ForwardEebHandle(Tl.detail.ExpectedStorageBase* arg) {
        return arg;
    }

    /// <summary>
    /// Mirrors CastEdsToError for the success alternative: the same address is viewed as an
    /// UnlockResult. Choosing between the two casts is left entirely to the caller.
    /// </summary>
    internal static unsafe melranex.locker.bindings.UnlockResult* CastEdsToUnlockResult(Tl.ExpectedStorage* storage) {
        return (melranex.locker.bindings.UnlockResult*)storage;
    }

    internal static unsafe melranex.locker.bindings.UnlockResult* ForwardUnlockResultHandle(melranex.locker.bindings.UnlockResult* arg) {
        return arg;
    }

    /// <summary>
    /// Swaps the two slot-handle pointers through a temporary. Passing the same address for left
    /// and right leaves that slot unchanged.
    /// </summary>
    internal static unsafe void SwapEehPointers(Djinni.detail.SlotHandle** left, Djinni.detail.SlotHandle** right) {
        Djinni.detail.SlotHandle* temp = *left;
        *left = *right;
        *right = temp;
    }

    internal static unsafe melranex.locker.bindings.UnlockResult* CastEedToUnlockResult(Tl.detail.ExpectedPayload* payload) {
        return (melranex.locker.bindings.UnlockResult*)payload;
    }

    internal static unsafe ExpectedValue* CastEdsToZiHandle(Tl.ExpectedStorage* storage) {
        return (ExpectedValue*)storage;
    }

    internal static unsafe StdLib.ExpectedSource* ForwardEetPointer(StdLib.ExpectedSource* arg) {
        return arg;
    }

    internal static unsafe Djinni.detail.SlotHandle** ForwardEehHandle(Djinni.detail.SlotHandle** arg) {
        return arg;
    }

    internal static unsafe Tl.ExpectedStorage* CastEetToEds(StdLib.ExpectedSource* source) {
        return (Tl.ExpectedStorage*)source;
    }

    internal static unsafe Tl.ExpectedStorage* ForwardEdsPointer(Tl.ExpectedStorage* arg) {
        return arg;
    }

    /// <summary>
    /// Views both storages as their base type and delegates to AssignExpectedBase, so the actual
    /// copying or destroying happens only in that routine.
    /// </summary>
    internal static unsafe void AssignEdsValue(Tl.ExpectedStorage* target, Tl.ExpectedStorage* source) {
        AssignExpectedBase((Tl.detail.ExpectedStorageBase*)target, (Tl.detail.ExpectedStorageBase*)source);
    }

    internal static unsafe Tl.ExpectedStorage* ForwardEdsValue(Tl.ExpectedStorage* value) {
        return value;
    }

    /// <summary>
    /// Does the same assignment as AssignEdsValue but returns target, which gives it the shape of
    /// an assignment operator that can be chained.
    /// </summary>
    internal static unsafe Tl.ExpectedStorage* AssignEdsAndReturn(Tl.ExpectedStorage* target, Tl.ExpectedStorage* source) {
        AssignExpectedBase((Tl.detail.ExpectedStorageBase*)target, (Tl.detail.ExpectedStorageBase*)source);
        return target;
    }

    /// <summary>
    /// Allocates nothing: size is ignored and where is returned, so the caller constructs its
    /// object in a buffer it already owns. The tag type only picks the overload, and every other
    /// PlacementNew overload here behaves the same way.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong size, void* where, Unit01.__clr_placement_new_t tag) {
        return where;
    }

    internal static unsafe void* PlacementNew(ulong size, void* where, Unit02.__clr_placement_new_t tag) {
        return where;
    }

    internal static unsafe melranex.locker.bindings.AccessType* ForwardAccessTypePointer(melranex.locker.bindings.AccessType* arg) {
        return arg;
    }

    /// <summary>
    /// Converts between the two AccessType enums with a plain numeric cast and no range check. Any
    /// underlying value passes through unchanged, including one with no named member;
    /// FromCoreAccessType is the reverse cast.
    /// </summary>
    internal static ralveria.AccessType ToCoreAccessType(melranex.locker.bindings.AccessType value) {
        return (ralveria.AccessType)value;
    }

    internal static melranex.locker.bindings.AccessType FromCoreAccessType(ralveria.AccessType value) {
        return (melranex.locker.bindings.AccessType)value;
    }

    internal static unsafe void* PlacementNew(ulong size, void* where, Unit03.__clr_placement_new_t tag) {
        return where;
    }

    internal static unsafe void* PlacementNew(ulong size, void* where, Unit04.__clr_placement_new_t tag) {
        return where;
    }

    internal static unsafe NativeUtilsRef* ForwardEgkPointer(NativeUtilsRef* arg) {
        return arg;
    }

    /// <summary>
    /// Passes the native reference to GetUtilsProxy; whether a proxy is reused or newly created is
    /// decided there.
    /// </summary>
    internal static unsafe ralveria.UtilsCppProxy WrapUtilsProxy(NativeUtilsRef* cppRef) {
        return GetUtilsProxy(cppRef);
    }

    /// <summary>
    /// Returns true when the first pointer field of the reference is non-null. Because that field
    /// is dereferenced, handle itself must not be null.
    /// </summary>
    internal static unsafe bool IsNonNullHandle(NativeUtilsRef* handle) {
        return *(void**)handle != null;
    }

    /// <summary>
    /// Runs the entry's destructor, then frees its 32-byte block only when bit 0 of flags is set:
    /// flags 1 destroys and frees, while flags 0 only destroys. The same address is returned either
    /// way, and it must not be dereferenced after a free.
    /// </summary>
    internal static unsafe void* DisposeWithFlags(Djinni.pi.ProxyEntry* entry, uint flags) {
        DestructProxyEntry(entry);
        if ((flags & 1u) != 0u) {
            delete((void*)entry, 32ul);
        }
        return (void*)entry;
    }

    internal static unsafe NativeUtilsRef* ForwardEgkHandle(NativeUtilsRef* arg) {
        return arg;
    }

    /// <summary>
    /// Loads the Utils pointer stored in the owner's first field. This copies the pointer, not the
    /// object, so ownership stays with the owner.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Utils* ReadUtilsHandle(StdLib.UtilsOwner* owner) {
        return *(melranex.locker.bindings.Utils**)owner;
    }

    internal static unsafe Unit09.ProxyArgument* ForwardEgmPointer(Unit09.ProxyArgument* arg) {
        return arg;
    }

    /// <summary>
    /// Performs the same load as ReadUtilsHandle but starts from a native reference.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Utils* ReadUtilsPointer(NativeUtilsRef* ptr) {
        return *(melranex.locker.bindings.Utils**)ptr;
    }

    internal static unsafe void* PlacementNew(ulong size, void* where, Unit05.__clr_placement_new_t tag) {
        return where;
    }

    internal static unsafe void* PlacementNew(ulong size, void* where, Unit06.__clr_placement_new_t tag) {
        return where;
    }

    internal static unsafe void* PlacementNew(ulong size, void* where, Unit07.__clr_placement_new_t tag) {
        return where;
    }

    internal static unsafe void ReleaseDataRefImpl(Djinni.DataRef.Impl* impl) {
    }

    /// <summary>
    /// The first 8 bytes of the handle hold a GCHandle stored as an integer; this rebuilds the
    /// GCHandle and casts its target to byte[]. A null target gives null, and a target that is not
    /// a byte array throws InvalidCastException. A zero slot, as left by FreeHandle, makes
    /// GCHandle.FromIntPtr throw.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe byte[] GetByteArrayFromHandle(ByteArrayHandle* handle) {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        return (byte[])gcHandle.Target;
    }

    /// <summary>
    /// Reads the slot exactly as GetByteArrayFromHandle does, with the same null, cast and
    /// zero-slot behaviour.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe byte[] ReadByteArrayHandle(ByteArrayHandle* handle) {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        return (byte[])gcHandle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ByteArrayHandle* SetByteArrayHandle(ByteArrayHandle* handle, byte[] bytes) {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        gcHandle.Target = bytes;
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeHandle(ByteArrayHandle* handle) {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)handle));
        gcHandle.Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Allocates a normal (strong) GCHandle with a null target and writes its integer value over
    /// whatever the slot held. Call this before SetByteArrayHandle, and balance it with FreeHandle,
    /// or the handle stays allocated.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe ByteArrayHandle* AllocHandle(ByteArrayHandle* handle) {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    internal static unsafe ulong* ForwardUlongPointer(ulong* arg) {
        return arg;
    }

    internal static unsafe void** ForwardVoidPointer(void** arg) {
        return arg;
    }

    /// <summary>
    /// Dereferences the length and passes it by value to ConstructDataRef. Each Init* method has an
    /// Assign* twin below that calls the same constructor and also returns its result.
    /// </summary>
    internal static unsafe void InitDataRefFromValue(Djinni.DataRefCs* dataRef, ulong* length) {
        ConstructDataRef(dataRef, *length);
    }

    /// <summary>
    /// Reads both the data pointer and the length out of their slots, then constructs from the
    /// pair.
    /// </summary>
    internal static unsafe void InitDataRefFromPair(Djinni.DataRefCs* dataRef, void** data, ulong* length) {
        ConstructDataRef(dataRef, *data, *length);
    }

    /// <summary>
    /// Constructs the data reference from the buffer pointer itself; the buffer is not dereferenced
    /// here.
    /// </summary>
    internal static unsafe void InitDataRefFromWe(Djinni.DataRefCs* dataRef, WeBuffer* buffer) {
        ConstructDataRef(dataRef, buffer);
    }

    internal static unsafe void InitDataRefFromOm(Djinni.DataRefCs* dataRef, StdLib.OmBuffer* buffer) {
        ConstructDataRef(dataRef, buffer);
    }

    internal static unsafe Djinni.DataRefCs* AssignDataRefFromValue(Djinni.DataRefCs* dataRef, ulong* length) {
        return ConstructDataRef(dataRef, *length);
    }

    internal static unsafe Djinni.DataRefCs* AssignDataRefFromPair(Djinni.DataRefCs* dataRef, void** data, ulong* length) {
        return ConstructDataRef(dataRef, *data, *length);
    }

    internal static unsafe Djinni.DataRefCs* AssignDataRefFromWe(Djinni.DataRefCs* dataRef, WeBuffer* buffer) {
        return ConstructDataRef(dataRef, buffer);
    }

    internal static unsafe Djinni.DataRefCs* AssignDataRefFromOm(Djinni.DataRefCs* dataRef, StdLib.OmBuffer* buffer) {
        return ConstructDataRef(dataRef, buffer);
    }

    internal static unsafe void* PlacementNew(ulong size, void* where, Unit08.__clr_placement_new_t tag) {
        return where;
    }

    internal static unsafe void PlacementDelete(void* pointer, void* where, Unit08.__clr_placement_new_t tag) {
    }

    internal static unsafe void ReleaseIteratorBase(StdLib._Iterator_base0* iterator, void* owner) {
    }

    /// <summary>
    /// Subtracts one, passes the result to GetHashValue and adds one to what comes back. In C#'s
    /// default unchecked context an input of 0 wraps to ulong.MaxValue before the call.
    /// </summary>
    internal static uint CeilLog2(ulong value) {
        return GetHashValue(value - 1ul) + 1u;
    }

    /// <summary>
    /// Reads the first 8 bytes of the type_index as a number, adds 8 and passes the sum to
    /// __std_type_info_hash. The type_index must therefore hold a valid address in that field.
    /// </summary>
    internal static unsafe ulong HashTypeIndex(StdLib.type_index* typeIndex) {
        return __std_type_info_hash(*(long*)typeIndex + 8L);
    }

    /// <summary>
    /// Reads the WeakReference stored behind the handle slot and returns true once IsAlive is
    /// false, meaning its target has been collected.
    /// </summary>
    internal static unsafe bool IsWeakRefDead(Djinni.WeakCsRef* weakRef) {
        return !ReadWeakReferenceHandle((WeakGcHandleBox*)weakRef).IsAlive;
    }

    /// <summary>
    /// Treats each Mutex as a Win32 critical section stored in place. InitMutex must run before
    /// LockMutex or UnlockMutex, and each LockMutex needs a matching UnlockMutex on the same
    /// thread. DestroyMutex comes last, once no thread is inside.
    /// </summary>
    internal static unsafe Mutex* InitMutex(Mutex* mutex) {
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)mutex);
        return mutex;
    }

    internal static unsafe void DestroyMutex(Mutex* mutex) {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)mutex);
    }

    internal static unsafe void LockMutex(Mutex* mutex) {
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)mutex);
    }

    internal static unsafe void UnlockMutex(Mutex* mutex) {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)mutex);
    }

    /// <summary>
    /// Returns the shared holder from AngCacheHolder.Instance; GetEilSingleton does the same for
    /// the pi cache. ReadAngPimpl and ReadPiPimpl then load the implementation pointer out of the
    /// holder.
    /// </summary>
    internal static unsafe StdLib.AngPimplPtr* GetEikSingleton() {
        return Djinni.AngCacheHolder.Instance;
    }

    internal static unsafe StdLib.PiPimplPtr* GetEilSingleton() {
        return Djinni.PiCacheHolder.Instance;
    }

    internal static unsafe WeakReference GetWeakReference(Djinni.WeakHandle* handle) {
        return ReadWeakReferenceHandle((WeakGcHandleBox*)handle);
    }

    /// <summary>
    /// Delegates to CopyWeakHandle after viewing both handles as weak GCHandle boxes, then returns
    /// target.
    /// </summary>
    internal static unsafe Djinni.WeakHandle* AssignWeakRef(Djinni.WeakHandle* target, Djinni.WeakHandle* source) {
        CopyWeakHandle((WeakGcHandleBox*)target, (WeakGcHandleBox*)source);
        return target;
    }

    /// <summary>
    /// Copies an object reference, not the object. The source slot's target is read and stored into
    /// the target slot's existing GCHandle, after which both handles refer to the same object. The
    /// target slot must already hold an allocated handle, for example from AllocObjectHandle.
    /// </summary>
    internal static unsafe DjinniHandle* AssignObjectToHandle(DjinniHandle* target, DjinniHandle* source) {
        object value = GetGcHandleTarget((GcHandleBox*)source);
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)target));
        gcHandle.Target = value;
        return target;
    }

    /// <summary>
    /// Unlike AssignObjectToHandle, this leaves the whole copy to CopyVqHandle and does no GCHandle
    /// work of its own.
    /// </summary>
    internal static unsafe DjinniHandle* AssignObjectRef(DjinniHandle* target, DjinniHandle* source) {
        CopyVqHandle((GcHandleBox*)target, (GcHandleBox*)source);
        return target;
    }

    internal static unsafe Djinni.ang.Pimpl* ReadAngPimpl(StdLib.AngPimplPtr* ptr) {
        return *(Djinni.ang.Pimpl**)ptr;
    }

    internal static unsafe Djinni.pi.Pimpl* ReadPiPimpl(StdLib.PiPimplPtr* ptr) {
        return *(Djinni.pi.Pimpl**)ptr;
    }

    internal static unsafe bool IsWeakRefDeadPointer(Djinni.WeakCsRef* ptr) {
        return IsWeakRefDead(ptr);
    }

    internal static unsafe void* ReadVoidHandle(StdLib.VoidHandle* ptr) {
        return *(void**)ptr;
    }

    internal static unsafe bool IsEndSentinel(StdLib.ListEnd* ptr) {
        return CheckEndSentinel(ptr);
    }

    internal static unsafe object ReadObjectFromTp(DjinniHandle* ptr) {
        return GetGcHandleTarget((GcHandleBox*)ptr);
    }

    internal static unsafe ulong HashKeyPointer(void** key) {
        return ComputePointerHash(key);
    }

    /// <summary>
    /// Treats two iterators as equal when their first pointer field, the current node, is the same.
    /// IsSameEjfNode, IsSameEjgNode and IsSameEjiNode use the same test.
    /// </summary>
    internal static unsafe bool IsSameEjdNode(StdLib.PiHashIterator* left, StdLib.PiHashIterator* right) {
        return *(void**)left == *(void**)right;
    }

    /// <summary>
    /// Returns the address 16 bytes past the start of the node the iterator points to, where the
    /// entry is read from. Every Get*ValueAddress helper here uses that same offset, so any change
    /// in node layout has to be made in all of them.
    /// </summary>
    internal static unsafe StdLib.PiEntry* GetEipValueAddress(StdLib.PiListConstIterator* iterator) {
        return (StdLib.PiEntry*)(*(byte**)iterator + 16);
    }

    internal static unsafe bool IsSameEjfNode(StdLib.PiHashConstIterator* left, StdLib.PiHashConstIterator* right) {
        return *(void**)left == *(void**)right;
    }

    internal static unsafe StdLib.PiEntry* GetEimValueAddress(StdLib.PiListIterator* iterator) {
        return (StdLib.PiEntry*)(*(byte**)iterator + 16);
    }

    internal static unsafe bool IsSameEjgNode(StdLib.AngHashIterator* left, StdLib.AngHashIterator* right) {
        return *(void**)left == *(void**)right;
    }

    internal static unsafe StdLib.AngEntry* GetEiqValueAddress(StdLib.AngListConstIterator* iterator) {
        return (StdLib.AngEntry*)(*(byte**)iterator + 16);
    }

    internal static unsafe bool IsSameEjiNode(StdLib.AngHashConstIterator* left, StdLib.AngHashConstIterator* right) {
        return *(void**)left == *(void**)right;
    }

    internal static unsafe StdLib.AngEntry* GetEinValueAddress(StdLib.AngListIterator* iterator) {
        return (StdLib.AngEntry*)(*(byte**)iterator + 16);
    }

    /// <summary>
    /// Reads back the mutex pointer that EnterMutexHandle stored in the guard and leaves that
    /// critical section. The guard must not be overwritten between the two calls.
    /// </summary>
    internal static unsafe void LeaveMutexHandle(SizedBlock8* guard) {
        LeaveCriticalSection(*(_RTL_CRITICAL_SECTION**)guard);
    }

    /// <summary>
    /// Records the mutex in the guard before entering, so that LeaveMutexHandle can find it later.
    /// Each enter needs exactly one leave on the same thread.
    /// </summary>
    internal static unsafe SizedBlock8* EnterMutexHandle(SizedBlock8* guard, Mutex* mutex) {
        *(Mutex**)guard = mutex;
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)mutex);
        return guard;
    }

    internal static unsafe void ReleaseEjkNode(StdLib.PiMapTable* table) {
        DestroyPiMapTable(table);
    }

    internal static unsafe void ReleaseEjlNode(StdLib.NameMapTable* table) {
        DestroyNameMapTable(table);
    }

    /// <summary>
    /// Compares the two void pointers the keys hold, by address only; the comparer argument is
    /// never used.
    /// </summary>
    internal static unsafe bool IsSameEjmKey(StdLib.PointerKeyEqual* comparer, void** left, void** right) {
        return *left == *right;
    }

    internal static unsafe bool HasHandleValue(StdLib.VoidHandle* handle) {
        return *(void**)handle != null;
    }

    /// <summary>
    /// Performs the same reference copy as AssignObjectToHandle but on raw boxes: both slots end up
    /// pointing at one object, and target must already hold an allocated handle.
    /// </summary>
    internal static unsafe GcHandleBox* AssignVqObject(GcHandleBox* target, GcHandleBox* source) {
        object value = GetGcHandleTarget(source);
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)target));
        gcHandle.Target = value;
        return target;
    }

    internal static unsafe WeakReference GetWeakReferenceAlt(Djinni.WeakHandle* handle) {
        return ReadWeakReferenceHandle((WeakGcHandleBox*)handle);
    }

    /// <summary>
    /// Returns true when the handle's object is non-null. The slot must still contain an allocated
    /// handle, or the lookup fails before the test is reached.
    /// </summary>
    internal static unsafe bool HasObjectValue(DjinniHandle* handle) {
        return GetGcHandleTarget((GcHandleBox*)handle) != null;
    }

    /// <summary>
    /// Allocates a strong GCHandle with a null target for an object slot, in the same way
    /// AllocHandle does for byte arrays, and overwrites the slot's previous value.
    /// </summary>
    internal static unsafe DjinniHandle* AllocObjectHandle(DjinniHandle* handle) {
        *(IntPtr*)handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        return handle;
    }

    /// <summary>
    /// Copies the stored float by viewing both holders as float boxes and calling AssignFloatBox.
    /// </summary>
    internal static unsafe StdLib.LoadFactorHolder* AssignEitNode(StdLib.LoadFactorHolder* target, StdLib.LoadFactorHolder* source) {
        AssignFloatBox((StdLib.FloatBox*)target, (StdLib.FloatBox*)source);
        return target;
    }

    /// <summary>
    /// Hashes the key with the implementation's key-hash functor, which it gets by reinterpreting
    /// traits. HashAngKey does the same for the other table.
    /// </summary>
    internal static unsafe ulong HashPiKey(StdLib.PiHashTraits* traits, StdLib.PiKey* key) {
        return ComputePiKeyHash((Djinni.pi.Pimpl.KeyHash*)traits, key);
    }

    internal static unsafe ulong HashAngKey(StdLib.AngHashTraits* traits, StdLib.AngKey* key) {
        return ComputeAngKeyHash((Djinni.ang.Pimpl.KeyHash*)traits, key);
    }

    internal static unsafe StdLib.type_index* ForwardTypeIndex(StdLib.type_index* arg) {
        return arg;
    }

    internal static unsafe void** ForwardVoidHandle(void** arg) {
        return arg;
    }

    internal static unsafe StdLib.PiKey* ForwardEiuKey(StdLib.PiKey* arg) {
        return arg;
    }

    internal static unsafe DjinniHandle* ForwardTpObject(DjinniHandle* arg) {
        return arg;
    }

    /// <summary>
    /// Returns the entry's own address as the key address, because the key occupies the start of
    /// the entry; CastEjhToEiv relies on the same layout.
    /// </summary>
    internal static unsafe StdLib.PiKey* CastEjeToEiu(StdLib.PiEntry* entry) {
        return (StdLib.PiKey*)entry;
    }

    internal static unsafe Djinni.WeakCsRef* ForwardWeakCsRef(Djinni.WeakCsRef* arg) {
        return arg;
    }

    internal static unsafe StdLib.AngKey* ForwardEivKey(StdLib.AngKey* arg) {
        return arg;
    }

    internal static unsafe StdLib.VoidHandle* ForwardAadHandle(StdLib.VoidHandle* arg) {
        return arg;
    }

    internal static unsafe StdLib.AngKey* CastEjhToEiv(StdLib.AngEntry* entry) {
        return (StdLib.AngKey*)entry;
    }

    internal static unsafe StdLib.LoadFactorHolder* ForwardEitNode(StdLib.LoadFactorHolder* arg) {
        return arg;
    }

    internal static unsafe StdLib.AngEntry* ForwardEjhValue(StdLib.AngEntry* value) {
        return value;
    }

    internal static unsafe StdLib.PiEntry* ForwardEjeValue(StdLib.PiEntry* value) {
        return value;
    }

    /// <summary>
    /// Returns key and ignores the value argument; ForwardEiuWithTp behaves the same way.
    /// </summary>
    internal static unsafe StdLib.AngKey* ForwardEivWithAad(StdLib.AngKey* key, StdLib.VoidHandle* value) {
        return key;
    }

    internal static unsafe StdLib.PiKey* ForwardEiuWithTp(StdLib.PiKey* key, DjinniHandle* value) {
        return key;
    }

    internal static unsafe Djinni.pi.Pimpl* ReadPiPimplFromAbm(StdLib.PiPimplRef* ptr) {
        return *(Djinni.pi.Pimpl**)ptr;
    }

    internal static unsafe Djinni.ang.Pimpl* ReadAngPimplFromAny(StdLib.AngPimplRef* ptr) {
        return *(Djinni.ang.Pimpl**)ptr;
    }

    internal static unsafe void ReleaseEkiNode(StdLib.PiNodeHolder* holder) {
        DestroyPiNodeHolder(holder);
    }

    internal static unsafe StdLib.PiEntry* GetEjdValueAddress(StdLib.PiHashIterator* iterator) {
        return (StdLib.PiEntry*)(*(byte**)iterator + 16);
    }

    internal static unsafe StdLib.PiEntry* GetEimValueAddressAlt(StdLib.PiListIterator* iterator) {
        return (StdLib.PiEntry*)(*(byte**)iterator + 16);
    }

    internal static unsafe StdLib.PiAllocator* CastEkjToEjt(StdLib.PiEntryList* list) {
        return (StdLib.PiAllocator*)list;
    }

    /// <summary>
    /// Stores the node pointer in the iterator's first field; the list argument is not read. The
    /// Init*Node helpers further down build their iterators the same way.
    /// </summary>
    internal static unsafe StdLib.PiListIterator* InitEimFromNode(StdLib.PiEntryList* list, StdLib.PiListIterator* iterator, StdLib.PiListNode* where) {
        *(StdLib.PiListNode**)iterator = where;
        return iterator;
    }

    /// <summary>
    /// Copies the list's first pointer field into the iterator, so the iterator starts at whichever
    /// node that field currently holds.
    /// </summary>
    internal static unsafe StdLib.PiListConstIterator* CopyEipFromEkj(StdLib.PiEntryList* list, StdLib.PiListConstIterator* iterator) {
        *(void**)iterator = *(void**)list;
        return iterator;
    }

    internal static unsafe StdLib.PiListIterator* CopyEimFromEkj(StdLib.PiEntryList* list, StdLib.PiListIterator* iterator) {
        *(void**)iterator = *(void**)list;
        return iterator;
    }

    internal static unsafe void ClearEkjNodes(StdLib.PiEntryList* list) {
        ClearPiEntryList(list);
    }

    internal static unsafe void ClearEkkNodes(StdLib.NameEntryList* list) {
        ClearNameEntryList(list);
    }

    internal static unsafe StdLib.AngEntry* GetEjgValueAddress(StdLib.AngHashIterator* iterator) {
        return (StdLib.AngEntry*)(*(byte**)iterator + 16);
    }

    internal static unsafe StdLib.AngEntry* GetEinValueAddressAlt(StdLib.AngListIterator* iterator) {
        return (StdLib.AngEntry*)(*(byte**)iterator + 16);
    }

    internal static unsafe StdLib.AngAllocator* CastEklToEjx(StdLib.AngEntryList* list) {
        return (StdLib.AngAllocator*)list;
    }

    internal static unsafe StdLib.AngListIterator* InitEinFromNode(StdLib.AngEntryList* list, StdLib.AngListIterator* iterator, StdLib.AngListNode* where) {
        *(StdLib.AngListNode**)iterator = where;
        return iterator;
    }

    internal static unsafe StdLib.AngListConstIterator* CopyEiqFromEkl(StdLib.AngEntryList* list, StdLib.AngListConstIterator* iterator) {
        *(void**)iterator = *(void**)list;
        return iterator;
    }

    internal static unsafe StdLib.AngListIterator* CopyEinFromEkl(StdLib.AngEntryList* list, StdLib.AngListIterator* iterator) {
        *(void**)iterator = *(void**)list;
        return iterator;
    }

    internal static unsafe void ClearEklNodes(StdLib.AngEntryList* list) {
        ClearAngEntryList(list);
    }

    /// <summary>
    /// Writes 0.0f into the first four bytes of traits and returns traits. ZeroPiFloat and
    /// ZeroAngFloat do the same for their tables.
    /// </summary>
    internal static unsafe StdLib.NameHashTraits* ZeroFloatValue(StdLib.NameHashTraits* traits) {
        *(float*)traits = 0f;
        return traits;
    }

    internal static unsafe ulong HashKeyPointerAlt(void** key) {
        return ComputePointerHash(key);
    }

    /// <summary>
    /// Views both handles as their shared base type and delegates the copy to CopySharedHandle.
    /// </summary>
    internal static unsafe void CopyAadOther(StdLib.VoidHandle* target, StdLib.VoidHandle* other) {
        CopySharedHandle((StdLib.SharedHandleBase*)target, (StdLib.SharedHandleBase*)other);
    }

    [SecuritySafeCritical]
    internal static unsafe WeakReference ReadWeakReferenceHandle(WeakGcHandleBox* box) {
        GCHandle gcHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)box));
        return (WeakReference)gcHandle.Target;
    }

    internal static unsafe StdLib.NameMapHandle* ForwardEknPointer(StdLib.NameMapHandle* handle) {
        return handle;
    }

    internal static unsafe StdLib.PiListIterator* InitEimNode(StdLib.PiListIterator* iterator, StdLib.PiListNode* node, StdLib.PiNodeList* list) {
        *(StdLib.PiListNode**)iterator = node;
        return iterator;
    }

    internal static unsafe StdLib.PiListConstIterator* InitEipNode(StdLib.PiListConstIterator* iterator, StdLib.PiListNode* node, StdLib.PiNodeList* list) {
        *(StdLib.PiListNode**)iterator = node;
        return iterator;
    }

    internal static unsafe StdLib.AngListIterator* InitEinNode(StdLib.AngListIterator* iterator, StdLib.AngListNode* node, StdLib.AngNodeList* list) {
        *(StdLib.AngListNode**)iterator = node;
        return iterator;
    }

    internal static unsafe StdLib.AngListConstIterator* InitEiqNode(StdLib.AngListConstIterator* iterator, StdLib.AngListNode* node, StdLib.AngNodeList* list) {
        *(StdLib.AngListNode**)iterator = node;
        return iterator;
    }

    internal static unsafe StdLib.PiHashConstIterator* InitEjfNode(StdLib.PiHashConstIterator* iterator, StdLib.PiListNode* node, StdLib.PiNodeList* list) {
        *(StdLib.PiListNode**)iterator = node;
        return iterator;
    }

    internal static unsafe StdLib.AngHashConstIterator* InitEjiNode(StdLib.AngHashConstIterator* iterator, StdLib.AngListNode* node, StdLib.AngNodeList* list) {
        *(StdLib.AngListNode**)iterator = node;
        return iterator;
    }

    /// <summary>
    /// Negates ArePiKeysEqual, so true means the two keys differ; the equality functor is obtained
    /// by reinterpreting traits.
    /// </summary>
    internal static unsafe bool IsKeyNotEqualPi(StdLib.PiHashTraits* traits, StdLib.PiKey* first, StdLib.PiKey* second) {
        return !ArePiKeysEqual((Djinni.pi.Pimpl.KeyEqual*)traits, first, second);
    }

    internal static unsafe StdLib.PiEntry* ForwardEjeHandle(StdLib.PiEntry* value) {
        return value;
    }

    /// <summary>
    /// Builds the key/value pair directly in the entry's memory through ConstructPiPair. The
    /// allocator argument is not used.
    /// </summary>
    internal static unsafe void ConstructPiEntry(StdLib.PiAllocator* allocator, StdLib.PiEntry* entry, StdLib.PiKey* key, DjinniHandle* value) {
        ConstructPiPair(entry, key, value);
    }

    internal static unsafe StdLib.PiListIterator* ForwardEimPointer(StdLib.PiListIterator* arg) {
        return arg;
    }

    internal static unsafe bool IsKeyNotEqualAng(StdLib.AngHashTraits* traits, StdLib.AngKey* first, StdLib.AngKey* second) {
        return !AreAngKeysEqual((Djinni.ang.Pimpl.KeyEqual*)traits, first, second);
    }

    internal static unsafe StdLib.AngEntry* ForwardEjhHandle(StdLib.AngEntry* value) {
        return value;
    }

    internal static unsafe void ConstructAngEntry(StdLib.AngAllocator* allocator, StdLib.AngEntry* entry, StdLib.AngKey* key, StdLib.VoidHandle* value) {
        ConstructAngPair(entry, key, value);
    }

    internal static unsafe StdLib.AngListIterator* ForwardEinHandle(StdLib.AngListIterator* arg) {
        return arg;
    }

    /// <summary>
    /// Hashes through HashNameKey and ignores traits.
    /// </summary>
    internal static unsafe ulong HashSbyteKey(StdLib.NameHashTraits* traits, sbyte** key) {
        return HashNameKey(key);
    }

    internal static unsafe sbyte** ForwardSbyteHandle(sbyte** arg) {
        return arg;
    }

    /// <summary>
    /// Stores the address of the key slot, not the key itself, in the tuple's first field. The key
    /// slot must therefore outlive any use of the tuple.
    /// </summary>
    internal static unsafe StdLib.NameKeyTuple* InitEkuFromSbyte(StdLib.NameKeyTuple* tuple, sbyte** key) {
        *(sbyte***)tuple = key;
        return tuple;
    }

    internal static unsafe StdLib.NameMapValue* ForwardLmPointer(StdLib.NameMapValue* value) {
        return value;
    }

    internal static unsafe sbyte** CastEkyToSbyte(StdLib.NameMapEntry* entry) {
        return (sbyte**)entry;
    }

    /// <summary>
    /// Exchanges list-node pointers in the same way as ExchangeEejPointer: the new node is stored
    /// and the previous one is returned.
    /// </summary>
    internal static unsafe StdLib.AngListNode* ExchangeEkaPointer(StdLib.AngListNode** value, void** newValue) {
        StdLib.AngListNode* old = *value;
        *value = (StdLib.AngListNode*)*newValue;
        return old;
    }

    /// <summary>
    /// Destroys the pair in place through DestroyAngPair. The allocator is not used and the entry's
    /// memory is not freed here.
    /// </summary>
    internal static unsafe void ReleaseEjhEntry(StdLib.AngAllocator* allocator, StdLib.AngEntry* entry) {
        DestroyAngPair(entry);
    }

    internal static unsafe StdLib.PiListNode* ExchangeEjzPointer(StdLib.PiListNode** value, void** newValue) {
        StdLib.PiListNode* old = *value;
        *value = (StdLib.PiListNode*)*newValue;
        return old;
    }

    internal static unsafe StdLib.PiNodeList* ForwardEkpPointer(StdLib.PiNodeList* value) {
        return value;
    }

    internal static unsafe StdLib.PiNodeList* ForwardEkpHandle(StdLib.PiNodeList* value) {
        return value;
    }

    internal static unsafe void CopyEjzPointer(StdLib.PiListNode** target, StdLib.PiListNode** source) {
        *target = *source;
    }

    internal static unsafe StdLib.AngNodeList* ForwardEkqPointer(StdLib.AngNodeList* value) {
        return value;
    }

    internal static unsafe StdLib.AngNodeList* ForwardEkqHandle(StdLib.AngNodeList* value) {
        return value;
    }

    internal static unsafe void CopyEkaPointer(StdLib.AngListNode** target, StdLib.AngListNode** source) {
        *target = *source;
    }

    internal static unsafe void ReleaseEioRange(StdLib.BucketSlot* first, StdLib.BucketSlot* last) {
    }

    /// <summary>
    /// Frees exactly 32 bytes at node, so a node must have been allocated with that same size.
    /// </summary>
    internal static unsafe void FreeEkzBlock(StdLib.NameNodeAllocator* allocator, StdLib.NameMapNode* node) {
        DeallocateBytes((void*)node, 32ul);
    }

    internal static unsafe StdLib.BucketSlotAllocator* ForwardElaPointer(StdLib.BucketSlotAllocator* arg) {
        return arg;
    }

    /// <summary>
    /// Stores *newValue and returns the previous value: if the slot holds 5 and newValue points at
    /// 9, the slot becomes 9 and 5 is returned. ExchangeULongValueAlt is identical.
    /// </summary>
    internal static unsafe ulong ExchangeULongValue(ulong* value, ulong* newValue) {
        ulong old = *value;
        *value = *newValue;
        return old;
    }

    internal static unsafe ulong ExchangeULongValueAlt(ulong* value, ulong* newValue) {
        ulong old = *value;
        *value = *newValue;
        return old;
    }

    /// <summary>
    /// Copies the float into the pair's first four bytes; both tag arguments are ignored.
    /// </summary>
    internal static unsafe StdLib.NameHashPair* InitElbFromFloat(StdLib.NameHashPair* pair, StdLib._Zero_then_variadic_args_t tag, StdLib._Zero_then_variadic_args_t* innerTag, float* value) {
        *(float*)pair = *value;
        return pair;
    }

    /// <summary>
    /// Calls DeleteAngPimpl with 1 only when the stored pointer is non-null. The holder is not
    /// cleared afterwards, so it must not be released a second time.
    /// </summary>
    internal static unsafe void ReleaseAngPimplRef(StdLib.AngPimplHolder* holder) {
        Djinni.ang.Pimpl* pimpl = *(Djinni.ang.Pimpl**)holder;
        if (pimpl != null) {
            DeleteAngPimpl(pimpl, 1u);
        }
    }

    /// <summary>
    /// Overwrites the holder with the new pointer; any pointer already in the holder is replaced
    /// without being released.
    /// </summary>
    internal static unsafe StdLib.AngPimplHolder* AssignAngPimpl(StdLib.AngPimplHolder* holder, Djinni.ang.Pimpl* pimpl) {
        *(Djinni.ang.Pimpl**)holder = pimpl;
        return holder;
    }

    /// <summary>
    /// Applies the same null check and release to the pi holder, again leaving the holder's pointer
    /// in place.
    /// </summary>
    internal static unsafe void ReleasePiPimplRef(StdLib.PiPimplHolder* holder) {
        Djinni.pi.Pimpl* pimpl = *(Djinni.pi.Pimpl**)holder;
        if (pimpl != null) {
            DeletePiPimpl(pimpl, 1u);
        }
    }

    internal static unsafe StdLib.PiPimplHolder* AssignPiPimpl(StdLib.PiPimplHolder* holder, Djinni.pi.Pimpl* pimpl) {
        *(Djinni.pi.Pimpl**)holder = pimpl;
        return holder;
    }

    internal static unsafe StdLib.PiAllocator* CastElhToEjt(StdLib.PiAllocatorPair* pair) {
        return (StdLib.PiAllocator*)pair;
    }

    internal static unsafe StdLib.PiHashIterator* InitEjdNode(StdLib.PiHashIterator* iterator, StdLib.PiListNode* node, StdLib.PiNodeList* list) {
        *(StdLib.PiListNode**)iterator = node;
        return iterator;
    }

    internal static unsafe StdLib.PiEntry* GetEjfValueAddress(StdLib.PiHashConstIterator* iterator) {
        return (StdLib.PiEntry*)(*(byte**)iterator + 16);
    }

    /// <summary>
    /// Returns a fixed constant whatever list is passed; GetEklMaxSize returns a different fixed
    /// constant for the other list type.
    /// </summary>
    internal static unsafe ulong GetEkjMaxSize(StdLib.PiEntryList* list) {
        return 384307168202282325ul;
    }

    internal static unsafe Djinni.pi.Pimpl.KeyHash* CastEliToPiKeyHash(StdRecord92* record) {
        return (Djinni.pi.Pimpl.KeyHash*)record;
    }

    /// <summary>
    /// Reads the float stored in the first four bytes of the load-factor field.
    /// </summary>
    internal static unsafe float ReadFloatValue(StdLib.PiLoadFactor* loadFactor) {
        return *(float*)loadFactor;
    }

    internal static unsafe StdLib.PiHashTraits* ZeroPiFloat(StdLib.PiHashTraits* traits) {
        *(float*)traits = 0f;
        return traits;
    }

    internal static unsafe StdLib.PiTableHandle* ForwardEljPointer(StdLib.PiTableHandle* handle) {
        return handle;
    }

    internal static unsafe StdLib.AngAllocator* CastElkToEjx(StdLib.AngAllocatorPair* pair) {
        return (StdLib.AngAllocator*)pair;
    }

    internal static unsafe StdLib.AngHashIterator* InitEjgNode(StdLib.AngHashIterator* iterator, StdLib.AngListNode* node, StdLib.AngNodeList* list) {
        *(StdLib.AngListNode**)iterator = node;
        return iterator;
    }

    internal static unsafe StdLib.AngEntry* GetEjiValueAddress(StdLib.AngHashConstIterator* iterator) {
        return (StdLib.AngEntry*)(*(byte**)iterator + 16);
    }

    internal static unsafe ulong GetEklMaxSize(StdLib.AngEntryList* list) {
        return 329406144173384850ul;
    }

    internal static unsafe Djinni.ang.Pimpl.KeyHash* CastEllToAngKeyHash(StdRecord94* record) {
        return (Djinni.ang.Pimpl.KeyHash*)record;
    }

    internal static unsafe float ReadFloatValueAlt(StdLib.AngLoadFactor* loadFactor) {
        return *(float*)loadFactor;
    }

    internal static unsafe StdLib.AngHashTraits* ZeroAngFloat(StdLib.AngHashTraits* traits) {
        *(float*)traits = 0f;
        return traits;
    }

    internal static unsafe StdLib.AngTableHandle* ForwardElmPointer(StdLib.AngTableHandle* handle) {
        return handle;
    }

    internal static unsafe StdLib.BucketSlotAllocator* CastElnToEla(StdLib.BucketSlotAllocatorPair* pair) {
        return (StdLib.BucketSlotAllocator*)pair;
    }

    /// <summary>
    /// Frees count times 8 bytes starting at slots; for example, a count of 16 frees 128 bytes.
    /// Count must match the value used when the buckets were allocated.
    /// </summary>
    internal static unsafe void FreeEioBlock(StdLib.BucketSlotAllocator* allocator, StdLib.BucketSlot* slots, ulong count) {
        DeallocateBytes((void*)slots, count * 8ul);
    }

    internal static unsafe StdLib.NameNodeAllocator* CastEjlToEkw(StdLib.NameMapTable* table) {
        return (StdLib.NameNodeAllocator*)table;
    }

    /// <summary>
    /// Copies the table's first pointer field into the bucket slot and returns that slot.
    /// </summary>
    internal static unsafe StdLib.BucketSlot* CopyEioFromEjl(StdLib.NameMapTable* table, StdLib.BucketSlot* slot) {
        *(void**)slot = *(void**)table;
        return slot;
    }

    internal static unsafe float* CastEiwToFloat(StdLib.FloatBox* box) {
        return (float*)box;
    }

    internal static unsafe void ReleaseEldNode(StdLib.AngPimplGuard* guard) {
    }

    internal static unsafe void ReleaseElfNode(StdLib.PiPimplGuard* guard) {
    }

    /// <summary>
    /// Stores the node pointer in the slot; the owner argument is not read.
    /// </summary>
    internal static unsafe StdLib.BucketSlot* InitEioNode(StdLib.BucketSlot* slot, StdLib.NameMapNode* node, StdLib.BucketSlotOwner* owner) {
        *(StdLib.NameMapNode**)slot = node;
        return slot;
    }

    internal static unsafe StdLib.FloatPair* InitElqFromFloat(StdLib.FloatPair* pair, StdLib._Zero_then_variadic_args_t tag, float* value) {
        *(float*)pair = *value;
        return pair;
    }

    internal static unsafe StdLib.AngEntry* InitEjhEntry(StdLib.AngEntry* entry, StdLib.AngKey* key, StdLib.VoidHandle* value) {
        return ConstructAngPair(entry, key, value);
    }

    /// <summary>
    /// Compares the two char pointers, not the strings they point to: equal text at two different
    /// addresses counts as not equal. Traits is unused.
    /// </summary>
    internal static unsafe bool IsNotEqualSbyteKey(StdLib.NameHashTraits* traits, sbyte** first, sbyte** second) {
        return *first != *second;
    }

    internal static unsafe StdLib.NameKeyTuple* InitEkuFromSbyteAlt(StdLib.NameKeyTuple* tuple, sbyte** key) {
        *(sbyte***)tuple = key;
        return tuple;
    }

    internal static unsafe StdLib.NameMapEntry* ForwardEkyPointer(StdLib.NameMapEntry* value) {
        return value;
    }

    internal static unsafe StdLib.piecewise_construct_t* ForwardPiecewiseTag(StdLib.piecewise_construct_t* arg) {
        return arg;
    }

    internal static unsafe StdLib.NameKeyTuple* ForwardEkuPointer(StdLib.NameKeyTuple* arg) {
        return arg;
    }

    internal static unsafe StdLib.NameMapValue* ForwardLmHandle(StdLib.NameMapValue* arg) {
        return arg;
    }

    /// <summary>
    /// Delegates construction to ConstructNameEntry and never reads the allocator argument.
    /// </summary>
    internal static unsafe void ConstructEkyEntry(StdLib.NameNodeAllocator* allocator, StdLib.NameMapEntry* entry, StdLib.piecewise_construct_t* tag, StdLib.NameKeyTuple* key, StdLib.NameMapValue* value) {
        ConstructNameEntry(entry, tag, key, value);
    }

    internal static unsafe StdLib.NameMapNode** ForwardEkzPointer(StdLib.NameMapNode** arg) {
        return arg;
    }

    internal static unsafe StdLib.NameMapNode** ForwardEkzHandle(StdLib.NameMapNode** arg) {
        return arg;
    }

    internal static unsafe StdLib.PiListNode** ForwardEjzPointer(StdLib.PiListNode** value) {
        return value;
    }

    internal static unsafe StdLib.PiListNode** ForwardEjzHandle(StdLib.PiListNode** arg) {
        return arg;
    }

    /// <summary>
    /// Copies the node pointer from source into target and returns target so the call can be
    /// chained.
    /// </summary>
    internal static unsafe StdLib.PiListNode** AssignEjzPointer(StdLib.PiListNode** target, StdLib.PiListNode** source) {
        *target = *source;
        return target;
    }

    internal static unsafe StdLib.AngListNode** ForwardEkaPointer(StdLib.AngListNode** value) {
        return value;
    }

    internal static unsafe StdLib.AngListNode** ForwardEkaHandle(StdLib.AngListNode** arg) {
        return arg;
    }
}
