/*
 * Provides pointer-level helpers for a native interop layer. These cover raw byte and two-byte
 * char buffers, GCHandle slots that let native memory keep managed objects alive, single-pointer
 * holders that are moved, swapped or exchanged, mutex and condition-variable calls, and enum casts
 * between the ralveria and bindings namespaces. Most helpers treat their first argument as a block
 * whose first 8 bytes hold a pointer or handle, and they read or write that slot directly.
 * Allocation sizes are kept in pairs: helpers that reserve one extra element are matched by
 * deallocators that free Capacity+1 elements. Most char and byte allocators go through
 * AllocateBytesChecked.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Dynamic;
using System.IO.Compression;
using System.Numerics;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using ralveria;
using StdLib;


internal partial class Module1
{
    /// <summary>
    /// Returns _Where unchanged and ignores the size and tag arguments, so nothing is allocated or
    /// cleared. The caller must already own storage large enough for the object. The other
    /// PlacementNew overloads behave the same way and differ only in the tag parameter's type.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, bq.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Passes the pointer straight to __ExceptionPtrDestroy with no null check. AssignExceptionPtr
    /// further down is the matching assignment helper.
    /// </summary>
    internal static unsafe void DestroyExceptionPtr(exception_ptr* c)
    {
        __ExceptionPtrDestroy(c);
    }

    /// <summary>
    /// Returns the target without copying anything from A_0, so the target keeps whatever bytes it
    /// already held.
    /// </summary>
    [SpecialName]
    internal static unsafe lm* CopyAssignLm(lm* c, lm* A_0)
    {
        return c;
    }

    /// <summary>
    /// Copies only the first 8 bytes of _Right into c. Any bytes past offset 8 in the target are
    /// left as they were.
    /// </summary>
    internal static unsafe _Iterator_base12* CopyAssignIteratorBase(_Iterator_base12* c, _Iterator_base12* _Right)
    {
        *(long*)c = *(long*)_Right;
        return c;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, j.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Has no inputs and returns false on every call.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AlwaysFalse()
    {
        return false;
    }

    /// <summary>
    /// Like PlacementNew, it returns _Where untouched whatever _Size is, so a size of 0 or a huge
    /// size changes nothing.
    /// </summary>
    internal static unsafe void* PlacementNewSized(ulong _Size, void* _Where)
    {
        return _Where;
    }

    internal static unsafe exception_ptr* AssignExceptionPtr(exception_ptr* c, exception_ptr* _Rhs)
    {
        __ExceptionPtrAssign(c, _Rhs);
        return c;
    }

    internal static unsafe void* AllocateBytes(ulong _Bytes)
    {
        return @new(_Bytes);
    }

    /// <summary>
    /// This and the next four container and proxy hooks have empty bodies or return their first
    /// argument unchanged, so calling them writes no memory.
    /// </summary>
    internal static unsafe void ReleaseContainerBase(_Container_base0* c)
    {
    }

    internal static unsafe void CopyContainerBase(_Container_base0* c, _Container_base0* A_0)
    {
    }

    internal static unsafe void BindContainerAllocator(_Container_base0* c, _Fake_allocator* A_0)
    {
    }

    internal static unsafe _Fake_proxy_ptr_impl* InitFakeProxyPtr(_Fake_proxy_ptr_impl* c, _Fake_allocator* A_0, _Container_base0* A_1)
    {
        return c;
    }

    internal static unsafe void ReleaseFakeProxyPtr(_Fake_proxy_ptr_impl* c)
    {
    }

    /// <summary>
    /// Accepts any order value and does no check, so an out-of-range value is not rejected here.
    /// </summary>
    internal static void _Check_memory_order(uint _Order)
    {
    }

    /// <summary>
    /// The lock call takes no argument, so c plays no part in the locking and every caller shares
    /// one lock. Each call must be balanced by UnlockSharedPtrSpin, which also ignores its
    /// argument.
    /// </summary>
    internal static unsafe _Shared_ptr_spin_lock* LockSharedPtrSpin(_Shared_ptr_spin_lock* c)
    {
        _Lock_shared_ptr_spin_lock();
        return c;
    }

    internal static unsafe void UnlockSharedPtrSpin(_Shared_ptr_spin_lock* c)
    {
        _Unlock_shared_ptr_spin_lock();
    }

    /// <summary>
    /// Ignores default_value, so a call that passes true still gets false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool FalseWithDefault([MarshalAs(UnmanagedType.U1)] bool default_value)
    {
        return false;
    }

    internal static unsafe void NoOpBoolPtr(bool* A_0)
    {
    }

    /// <summary>
    /// Compares the pointed-to values and returns a pointer, not a value. On a tie the left pointer
    /// wins: with 5 and 5, _Left is returned.
    /// </summary>
    internal static unsafe ulong* SelectGreaterOrEqualUlong(ulong* _Left, ulong* _Right)
    {
        if (*_Left >= *_Right)
        {
            return _Left;
        }

        return _Right;
    }

    /// <summary>
    /// Copies the state pointer so both tokens share the same state object; the state is not
    /// cloned. When the pointer is non-null, ExchangeAtomicFlag is called on it with 1 and relaxed
    /// ordering. A null source copies null and touches nothing else.
    /// </summary>
    [SpecialName]
    internal static unsafe stop_token* CopyStopToken(stop_token* c, stop_token* _Other)
    {
        _Stop_state* state = *(_Stop_state**)(void*)_Other;
        *(_Stop_state**)(void*)c = state;
        if (state != null)
        {
            ExchangeAtomicFlag((StdRecord70*)state, 1u, memory_order.relaxed);
        }

        return c;
    }

    /// <summary>
    /// CastToMtxImpl is a plain cast with no offset, so the mutex block itself is handed to
    /// _Mtx_unlock.
    /// </summary>
    internal static unsafe void UnlockMutexBase(_Mutex_base* c)
    {
        _Mtx_unlock(CastToMtxImpl(c));
    }

    internal static unsafe _Mtx_internal_imp_t* CastToMtxImpl(_Mutex_base* c)
    {
        return (_Mtx_internal_imp_t*)c;
    }

    /// <summary>
    /// Broadcasts on the condition-variable block itself, because CastToCndImpl reinterprets the
    /// same address without an offset.
    /// </summary>
    internal static unsafe void NotifyAllCondition(condition_variable* c)
    {
        _Cnd_broadcast(CastToCndImpl(c));
    }

    internal static unsafe _Cnd_internal_imp_t* CastToCndImpl(condition_variable* c)
    {
        return (_Cnd_internal_imp_t*)c;
    }

    internal static unsafe void* DestroyDjinniObject(DjinniObject* c, uint flags)
    {
        skl((DjinniCore*)c);
        if ((flags & 1u) != 0)
        {
            @delete(c, 32uL);
        }

        return c;
    }

    /// <summary>
    /// Does the same teardown as DestroyDjinniObject with flags 0, so the storage itself is never
    /// freed here.
    /// </summary>
    internal static unsafe void ReleaseDjinniObject(DjinniObject* c)
    {
        skl((DjinniCore*)c);
    }

    /// <summary>
    /// Writes the type_info pointer into the first slot and returns the target, which allows
    /// chained use.
    /// </summary>
    internal static unsafe type_index* AssignTypeIndex(type_index* c, type_info* _Tinfo)
    {
        *(type_info**)c = _Tinfo;
        return c;
    }

    /// <summary>
    /// Frees the managed handle held in the first 8 bytes through FreeGcHandle. That slot must hold
    /// a handle made by AllocGcHandle or a copy helper.
    /// </summary>
    internal static unsafe void ReleaseDjinniHandle(DjinniHandle* c)
    {
        FreeGcHandle((GcHandleBox*)c);
    }

    /// <summary>
    /// Returns the pointer to the smaller value. On a tie, _Right &gt;= _Left holds, so _Left is
    /// returned: with 7 and 7, _Left.
    /// </summary>
    internal static unsafe ulong* SelectLesserUlong(ulong* _Left, ulong* _Right)
    {
        if (*_Right >= *_Left)
        {
            return _Left;
        }

        return _Right;
    }

    internal static unsafe void** IdentityVoidPtrPtr(void** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reads the first 8 bytes as a pointer with no null check, so an empty cell yields null.
    /// </summary>
    internal static unsafe DjinniVk* GetSharedStateImpl(OptionalThCell* c)
    {
        return *(DjinniVk**)(void*)c;
    }

    internal static unsafe OptionalThCell* IdentitySharedState(OptionalThCell* _Arg)
    {
        return _Arg;
    }

    internal static unsafe NativeObjectResult* IdentityTq(NativeObjectResult* _Arg)
    {
        return _Arg;
    }

    internal static unsafe OxHandle* IdentityOx(OxHandle* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Delegates wholly to sog, passing cppRef unchanged.
    /// </summary>
    internal static unsafe AnalyticsCppProxy ToAnalyticsProxy(OxHandle* cppRef)
    {
        return sog(cppRef);
    }

    /// <summary>
    /// Casts by numeric value, so each member maps to the bindings member with the same underlying
    /// number, not the same name, and out-of-range numbers pass through unchecked.
    /// </summary>
    internal static melranex.locker.bindings.Environment ToBindingsEnvironment(ralveria.Environment e)
    {
        return (melranex.locker.bindings.Environment)e;
    }

    /// <summary>
    /// Rebuilds the GCHandle from the raw 8-byte slot and frees it, which lets the managed object
    /// be collected if nothing else refers to it. The slot is then zeroed so no stale handle value
    /// stays behind.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeGcHandle(GcHandleBox* c)
    {
        IntPtr intPtr = new IntPtr(*(long*)(void*)c);
        ((GCHandle)intPtr).Free();
        *(long*)(void*)c = 0;
    }

    /// <summary>
    /// Returns the managed object by reading the stored handle's Target through GetGcHandleTarget.
    /// The handle is neither freed nor changed.
    /// </summary>
    internal static unsafe object GetGcHandleObject(DjinniHandle* c)
    {
        return GetGcHandleTarget((GcHandleBox*)c);
    }

    internal static unsafe DjinniHandle* AllocGcHandle(DjinniHandle* c, object @ref)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(@ref);
        *(void**)c = intPtr.ToPointer();
        return c;
    }

    /// <summary>
    /// Tests only whether the first 8 bytes are non-zero and does not validate what they point to.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsNonNullOx(OxHandle* c)
    {
        int value;
        if (*(long*)(void*)c != 0)
        {
            value = 1;
        }
        else
        {
            value = 0;
        }

        return ((nint)value != 0);
    }

    /// <summary>
    /// Allocates a second, independent Normal handle to the same target instead of copying the
    /// handle value. Each copy then owns its own handle and must be freed on its own, and freeing
    /// one leaves the other valid.
    /// </summary>
    [SpecialName]
    internal static unsafe GcHandleCopy* CopyGcHandle(GcHandleCopy* c, GcHandleCopy* r)
    {
        IntPtr intPtr = new IntPtr(*(long*)(void*)r);
        GCHandle gCHandle = (GCHandle)intPtr;
        IntPtr intPtr2 = (IntPtr)GCHandle.Alloc(gCHandle.Target);
        *(void**)c = intPtr2.ToPointer();
        return c;
    }

    /// <summary>
    /// Reads the shared state's base pointer and adds 160 bytes to reach the exception slot: a base
    /// at address B gives B+160. It then assigns into that slot the exception_ptr whose address is
    /// held in c.
    /// </summary>
    internal static unsafe void AssignSharedStateException(Djinni.detail.iz.__l2.vu* c, OptionalThCell* sharedState)
    {
        __ExceptionPtrAssign(*(byte**)sharedState + 160L, *(void**)c);
    }

    /// <summary>
    /// Stores the address, not a copy, so the exception_ptr must outlive this holder.
    /// </summary>
    internal static unsafe Djinni.detail.iz.__l2.vu* AssignExceptionHolder(Djinni.detail.iz.__l2.vu* c, exception_ptr* __ex)
    {
        *(exception_ptr**)c = __ex;
        return c;
    }

    /// <summary>
    /// Stores only the bool's address, so the bool must stay alive while the holder is used.
    /// </summary>
    internal static unsafe Djinni.detail.jd.__l2.vv* AssignBoolPtrHolder(Djinni.detail.jd.__l2.vv* c, bool* __val)
    {
        *(bool**)c = __val;
        return c;
    }

    /// <summary>
    /// Unlocks the mutex whose pointer LockMutexHolder saved in the holder's first slot.
    /// </summary>
    internal static unsafe void UnlockMutexHolder(vw* c)
    {
        _Mtx_unlock((_Mtx_internal_imp_t*)*(mutex**)c);
    }

    /// <summary>
    /// Saves the mutex pointer before calling skc on it, so UnlockMutexHolder later finds and
    /// unlocks this same mutex.
    /// </summary>
    internal static unsafe vw* LockMutexHolder(vw* c, mutex* _Mtx)
    {
        *(mutex**)c = _Mtx;
        skc((_Mutex_base*)_Mtx);
        return c;
    }

    /// <summary>
    /// Hands ownership of the buffer to the caller: it returns the pointer and zeroes the slot, so
    /// the holder no longer refers to it. GetBufferPointer, by contrast, leaves the slot intact.
    /// </summary>
    internal static unsafe sbyte* ReleaseBuffer(DetailHandleA* c)
    {
        sbyte* result = *(sbyte**)c;
        *(long*)(void*)c = 0L;
        return result;
    }

    internal static unsafe sbyte* GetBufferPointer(DetailHandleA* c)
    {
        return *(sbyte**)c;
    }

    /// <summary>
    /// Passes the stored pointer to ReleaseHandle without clearing the slot afterwards.
    /// </summary>
    internal static unsafe void FreeBuffer(DetailHandleA* c)
    {
        ReleaseHandle(*(ulong**)(void*)c);
    }

    /// <summary>
    /// Calls the one-argument AllocateBuffer overload and stores its result in the holder's first
    /// slot, overwriting any pointer already there.
    /// </summary>
    internal static unsafe DetailHandleA* AllocateBuffer(DetailHandleA* c, ulong _size)
    {
        *(sbyte**)c = (sbyte*)AllocateBuffer(_size);
        return c;
    }

    internal static unsafe void DisposeYl(yl* c)
    {
    }

    internal static unsafe void DisposeYm(ym* c)
    {
    }

    /// <summary>
    /// Reinterprets the block and delegates to aijg to obtain the character pointer.
    /// </summary>
    internal static unsafe sbyte* GetOmChars(om* c)
    {
        return aijg((xa*)c);
    }

    internal static unsafe void DisposeYn(StdRecord102* c)
    {
    }

    internal static unsafe void DisposeXa(xa* c)
    {
    }

    internal static unsafe UuAllocator* IdentityUu(UuAllocator* c)
    {
        return c;
    }

    [SpecialName]
    internal static unsafe NativeHandle* CopyNr(NativeHandle* c, NativeHandle* A_0)
    {
        *(long*)c = *(long*)A_0;
        return c;
    }

    /// <summary>
    /// Runs snh, then frees the 96-byte block only when bit 0 of flags is set. The original address
    /// is returned either way.
    /// </summary>
    internal static unsafe void* DestroyUtm(UtmTagSet* c, uint flags)
    {
        snh(c);
        if ((flags & 1u) != 0)
        {
            @delete(c, 96uL);
        }

        return c;
    }

    /// <summary>
    /// Bit 0 of flags decides whether the 32-byte block is freed after spe runs.
    /// </summary>
    internal static unsafe void* DestroyPj(Djinni.pi.pj* c, uint flags)
    {
        spe(c);
        if ((flags & 1u) != 0)
        {
            @delete(c, 32uL);
        }

        return c;
    }

    internal static unsafe bool* IdentityBoolPtr(bool* _Arg)
    {
        return _Arg;
    }

    internal static unsafe OxHandle* IdentityOxRef(OxHandle* _Arg)
    {
        return _Arg;
    }

    internal static unsafe bool* IdentityBoolPtrAlt(bool* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reinterprets the record as an int pointer at the same address; no value is converted.
    /// </summary>
    internal static unsafe int* CastToIntPtr(StdRecord76* _Source)
    {
        return (int*)_Source;
    }

    internal static unsafe sbyte* IdentitySbytePtr(sbyte* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe ZoAllocator* IdentityZo(ZoAllocator* _Arg)
    {
        return _Arg;
    }

    internal static unsafe UuAllocator* IdentityUuPtr(UuAllocator* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Counts above 2^63-1 go to shr before the multiply. Each char takes 2 bytes, so a count of 10
    /// asks AllocateBytesChecked for 20 bytes. DeallocCharBuffer frees the same Count*2 size.
    /// </summary>
    internal static unsafe char* AllocCharBuffer(ZoAllocator* _Al, ulong* _Count)
    {
        ulong count = *_Count;
        if (count > 9223372036854775807L)
        {
            shr();
        }

        return (char*)AllocateBytesChecked(count * 2);
    }

    internal static unsafe char* IdentityCharPtr(char* _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Uses one byte per element and has no upper-limit check, unlike the char allocator.
    /// </summary>
    internal static unsafe sbyte* AllocSbyteBuffer(UuAllocator* _Al, ulong* _Count)
    {
        return (sbyte*)AllocateBytesChecked(*_Count);
    }

    internal static unsafe melranex.locker.bindings.Analytics* GetAnalyticsPtr(zj* c)
    {
        return *(melranex.locker.bindings.Analytics**)(void*)c;
    }

    /// <summary>
    /// Turns the raw 8-byte slot back into a GCHandle and returns its Target, leaving the handle
    /// allocated.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe object GetGcHandleTarget(GcHandleBox* c)
    {
        IntPtr intPtr = new IntPtr(*(long*)(void*)c);
        GCHandle gCHandle = (GCHandle)intPtr;
        return gCHandle.Target;
    }

    /// <summary>
    /// Same as AllocGcHandle but typed for a handle box: it makes a Normal handle and stores its
    /// pointer value in the first slot.
    /// </summary>
    internal static unsafe GcHandleBox* AllocVqHandle(GcHandleBox* c, object t)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
        *(void**)c = intPtr.ToPointer();
        return c;
    }

    internal static unsafe zm* CastToZm(aax* c)
    {
        return (zm*)c;
    }

    internal static unsafe DjinniVk* GetVkPtr(tn* c)
    {
        return *(DjinniVk**)(void*)c;
    }

    /// <summary>
    /// Delegates the whole copy to ssc, passing both cells unchanged.
    /// </summary>
    internal static unsafe void CopySharedState(OptionalThCell* c, OptionalThCell* _Other)
    {
        ssc((tn*)c, (tn*)_Other);
    }

    internal static unsafe melranex.locker.bindings.Error* CastToError(NativeObjectResult* c)
    {
        return (melranex.locker.bindings.Error*)c;
    }

    internal static unsafe void DisposeYmBxty(ym._Bxty* c)
    {
    }

    internal static unsafe void DisposeXaBxty(xa._Bxty* c)
    {
    }

    internal static unsafe UuAllocator* ReturnUu(UuAllocator* c, UuAllocator* _Al)
    {
        return c;
    }

    internal static unsafe ZoAllocator* CastToZo(qp* c)
    {
        return (ZoAllocator*)c;
    }

    internal static unsafe UuAllocator* CastToUu(om* c)
    {
        return (UuAllocator*)c;
    }

    internal static unsafe UuAllocator* CastToUuAlt(om* c)
    {
        return (UuAllocator*)c;
    }

    /// <summary>
    /// The size cap is 2^63-1, which matches the limit tested in the char allocators.
    /// </summary>
    internal static unsafe ulong MaxSizeOm(om* c)
    {
        return 9223372036854775807uL;
    }

    /// <summary>
    /// Frees Count*2 bytes, matching AllocCharBuffer and AllocCharBufferCount. The count passed
    /// must be the one used at allocation.
    /// </summary>
    internal static unsafe void DeallocCharBuffer(ZoAllocator* c, char* _Ptr, ulong _Count)
    {
        srs(_Ptr, _Count * 2);
    }

    /// <summary>
    /// Frees Count bytes, matching the one-byte-per-element allocators.
    /// </summary>
    internal static unsafe void DeallocSbyteBuffer(UuAllocator* c, sbyte* _Ptr, ulong _Count)
    {
        srs(_Ptr, _Count);
    }

    [SpecialName]
    internal static unsafe UuAllocator* CopyUu(UuAllocator* c, UuAllocator* A_0)
    {
        return c;
    }

    /// <summary>
    /// Frees the managed handle in the first slot through FreeGcHandle, which also zeroes that
    /// slot.
    /// </summary>
    internal static unsafe void ReleaseAac(aac* c)
    {
        FreeGcHandle((GcHandleBox*)c);
    }

    [SpecialName]
    internal static unsafe WfAllocator* CopyWf(WfAllocator* c, WfAllocator* A_0)
    {
        return c;
    }

    [SpecialName]
    internal static unsafe aal* CopyAal(aal* c, aal* A_0)
    {
        return c;
    }

    [SpecialName]
    internal static unsafe aan* CopyAan(aan* c, aan* A_0)
    {
        return c;
    }

    [SpecialName]
    internal static unsafe aap* CopyAap(aap* c, aap* A_0)
    {
        return c;
    }

    [SpecialName]
    internal static unsafe ZoAllocator* CopyZo(ZoAllocator* c, ZoAllocator* A_0)
    {
        return c;
    }

    internal static long MaxLong()
    {
        return long.MaxValue;
    }

    /// <summary>
    /// Writes null without reading the old value, so any pointer already stored there is dropped
    /// and not released.
    /// </summary>
    internal static unsafe vl* ZeroVl(vl* c)
    {
        *(Djinni.detail.aay**)(void*)c = null;
        return c;
    }

    /// <summary>
    /// Takes the pointer out of _Right and nulls _Right before passing the pointer to spl with c,
    /// so the moved-from holder is left empty.
    /// </summary>
    internal static unsafe vl* MoveVl(vl* c, vl* _Right)
    {
        Djinni.detail.aay* ptr = *(Djinni.detail.aay**)(void*)_Right;
        *(Djinni.detail.aay**)(void*)_Right = null;
        spl(c, ptr);
        return c;
    }

    internal static unsafe a.pl* IdentityPl(a.pl* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reserves one extra byte: a capacity of 15 allocates 16 bytes, then *_Capacity is put back to
    /// 15. DeallocSbyteBufferAlt frees Capacity+1 bytes, so both sizes agree.
    /// </summary>
    internal static unsafe sbyte* AllocUuBuffer(UuAllocator* _Al, ulong* _Capacity)
    {
        *_Capacity += 1;
        void* result = AllocateBytesChecked(*_Capacity);
        *_Capacity -= 1;
        return (sbyte*)result;
    }

    /// <summary>
    /// Copies the pointer value, not the bytes it points to.
    /// </summary>
    internal static unsafe void AssignSbytePtr(sbyte** _Obj, sbyte** _New_val)
    {
        *(sbyte**)(void*)_Obj = *_New_val;
    }

    internal static unsafe runtime_error* IdentityRuntimeError(runtime_error* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Gives the target its own fresh handle through CopyVqHandle, so both holders must be released
    /// separately.
    /// </summary>
    internal static unsafe DjinniHandle* CopyDjinniHandle(DjinniHandle* c, DjinniHandle* A_0)
    {
        CopyVqHandle((GcHandleBox*)c, (GcHandleBox*)A_0);
        return c;
    }

    internal static unsafe vl* IdentityVl(vl* _Arg)
    {
        return _Arg;
    }

    internal static unsafe ZoAllocator* IdentityZoAlt(ZoAllocator* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// The range check runs on the incremented capacity, and the allocation is (capacity+1)*2
    /// bytes: a capacity of 7 allocates 16 bytes. The capacity is restored afterwards, and
    /// DeallocCharBufferAlt frees the same (Capacity+1)*2.
    /// </summary>
    internal static unsafe char* AllocCharBufferGrow(ZoAllocator* _Al, ulong* _Capacity)
    {
        *_Capacity += 1;
        ulong count = *_Capacity;
        if (count > 9223372036854775807L)
        {
            shr();
        }

        void* result = AllocateBytesChecked(count * 2);
        *_Capacity -= 1;
        return (char*)result;
    }

    internal static unsafe void AssignCharPtr(char** _Obj, char** _New_val)
    {
        *(char**)(void*)_Obj = *_New_val;
    }

    internal static unsafe UuAllocator* IdentityUuAlt(UuAllocator* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reads the first 8 bytes as the Analytics pointer with no null check.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Analytics* GetAnalyticsFromOx(OxHandle* ptr)
    {
        return *(melranex.locker.bindings.Analytics**)(void*)ptr;
    }

    /// <summary>
    /// Swaps in the new 8-byte value and returns the old one, without releasing the old pointer.
    /// The caller owns whatever comes back.
    /// </summary>
    internal static unsafe Djinni.detail.aay* ExchangeAay(Djinni.detail.aay** _Val, Djinni.detail.aay** _New_val)
    {
        long result = *(long*)_Val;
        *(long*)_Val = *(long*)_New_val;
        return (Djinni.detail.aay*)result;
    }

    internal static unsafe melranex.locker.bindings.Error* IdentityError(melranex.locker.bindings.Error* _Arg)
    {
        return _Arg;
    }

    internal static unsafe ym* IdentityYm(ym* _Val)
    {
        return _Val;
    }

    internal static unsafe void AssignCharPtrAlt(char** _Obj, char** _New_val)
    {
        *(char**)(void*)_Obj = *_New_val;
    }

    internal static unsafe xa* IdentityXa(xa* _Val)
    {
        return _Val;
    }

    internal static unsafe void AssignSbytePtrAlt(sbyte** _Obj, sbyte** _New_val)
    {
        *(sbyte**)(void*)_Obj = *_New_val;
    }

    internal static unsafe melranex.locker.bindings.Error* CastToErrorZi(ExpectedValue* c)
    {
        return (melranex.locker.bindings.Error*)c;
    }

    internal static unsafe void* GetAchPointer(ach* c)
    {
        return *(void**)(void*)c;
    }

    /// <summary>
    /// Reports whether the first 8 bytes are non-zero. GetVlValue reads the pointer without
    /// clearing it, while TakeVl clears it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasVlValue(vl* c)
    {
        byte hasValue;
        if (*(long*)(void*)c != 0)
        {
            hasValue = 1;
        }
        else
        {
            hasValue = 0;
        }

        return hasValue != 0;
    }

    internal static unsafe Djinni.detail.aay* GetVlValue(vl* c)
    {
        return *(Djinni.detail.aay**)(void*)c;
    }

    internal static unsafe ExpectedValue* CastToZi(NativeObjectResult* c)
    {
        return (ExpectedValue*)c;
    }

    internal static unsafe ZoAllocator* CastToZoYl(yl* c)
    {
        return (ZoAllocator*)c;
    }

    internal static unsafe void DisposeYmBxtyAlt(ym._Bxty* c)
    {
    }

    internal static unsafe void DisposeYmAlt(ym* c)
    {
    }

    internal static unsafe ZoAllocator* ReturnZo(ZoAllocator* c, ZoAllocator* _Al)
    {
        return c;
    }

    internal static unsafe UuAllocator* CastToUuYn(StdRecord102* c)
    {
        return (UuAllocator*)c;
    }

    internal static unsafe UuAllocator* CastToUuYnAlt(StdRecord102* c)
    {
        return (UuAllocator*)c;
    }

    internal static unsafe void DisposeXaBxtyAlt(xa._Bxty* c)
    {
    }

    internal static unsafe void DisposeXaAlt(xa* c)
    {
    }

    /// <summary>
    /// Returns ulong.MaxValue, unlike the 2^63-1 caps of MaxSizeOm and MaxSizeZo.
    /// </summary>
    internal static unsafe ulong MaxUlongUu(UuAllocator* A_0)
    {
        return 18446744073709551615uL;
    }

    internal static unsafe ZoAllocator* CastToZoQp(qp* c)
    {
        return (ZoAllocator*)c;
    }

    internal static unsafe void NoOpQpAssign(qp* c, qp* _Right)
    {
    }

    /// <summary>
    /// Returns 2^63-2, one less than the 2^63-1 caps elsewhere in this file.
    /// </summary>
    internal static unsafe ulong MaxSizeQp(qp* c)
    {
        return 9223372036854775806uL;
    }

    /// <summary>
    /// Frees (Capacity+1)*2 bytes, matching the extra element reserved by AllocCharBufferGrow.
    /// </summary>
    internal static unsafe void DeallocCharBufferAlt(ZoAllocator* _Al, char* _Old_ptr, ulong _Capacity)
    {
        srs(_Old_ptr, (_Capacity + 1) * 2);
    }

    internal static unsafe void NoOpOmAssign(om* c, om* _Right)
    {
    }

    /// <summary>
    /// Frees Capacity+1 bytes, matching AllocUuBuffer's extra byte.
    /// </summary>
    internal static unsafe void DeallocSbyteBufferAlt(UuAllocator* _Al, sbyte* _Old_ptr, ulong _Capacity)
    {
        srs(_Old_ptr, _Capacity + 1);
    }

    internal static unsafe void AssignSbyte(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Copies the raw 16 bits through ushort, so any char value, including lone surrogates, passes
    /// through unchanged.
    /// </summary>
    internal static unsafe void AssignChar(char* _Left, char* _Right)
    {
        *(ushort*)_Left = *(ushort*)_Right;
    }

    /// <summary>
    /// Has the same 2^63-1 guard and 2-bytes-per-char sizing as AllocCharBuffer, but takes the
    /// count by value.
    /// </summary>
    internal static unsafe char* AllocCharBufferCount(ZoAllocator* c, ulong _Count)
    {
        if (_Count > 9223372036854775807L)
        {
            shr();
        }

        return (char*)AllocateBytesChecked(_Count * 2);
    }

    internal static unsafe sbyte* AllocSbyteBufferCount(UuAllocator* c, ulong _Count)
    {
        return (sbyte*)AllocateBytesChecked(_Count);
    }

    /// <summary>
    /// Ignores the tag argument and sets the first slot to null, again without releasing an earlier
    /// value.
    /// </summary>
    internal static unsafe aax* ZeroAax(aax* c, _Zero_then_variadic_args_t A_0)
    {
        *(OxHandle**)(void*)c = null;
        return c;
    }

    internal static unsafe zm* IdentityZm(zm* _Arg)
    {
        return _Arg;
    }

    internal static unsafe sbyte** IdentitySbytePtrPtr(sbyte** _Arg)
    {
        return _Arg;
    }

    internal static unsafe sbyte** IdentitySbytePtrPtrAlt(sbyte** _Val)
    {
        return _Val;
    }

    internal static unsafe sbyte** IdentitySbytePtrPtrBeta(sbyte** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies the pointer stored at _Wanted into _Location and returns _Location, which allows
    /// chaining.
    /// </summary>
    internal static unsafe sbyte** AssignSbytePtrPtr(sbyte** _Location, sbyte** _Wanted)
    {
        *(sbyte**)(void*)_Location = *(sbyte**)(void*)_Wanted;
        return _Location;
    }

    internal static unsafe DjinniHandle* IdentityDjinniHandle(DjinniHandle* _Arg)
    {
        return _Arg;
    }

    internal static unsafe char** IdentityCharPtrPtr(char** _Val)
    {
        return _Val;
    }

    internal static unsafe char** IdentityCharPtrPtrAlt(char** _Arg)
    {
        return _Arg;
    }

    internal static unsafe char** AssignCharPtrPtr(char** _Location, char** _Wanted)
    {
        *(char**)(void*)_Location = *(char**)(void*)_Wanted;
        return _Location;
    }

    internal static unsafe char** IdentityCharPtrPtrBeta(char** _Arg)
    {
        return _Arg;
    }

    internal static unsafe char** AssignCharPtrPtrAlt(char** _Location, char** _Wanted)
    {
        *(char**)(void*)_Location = *(char**)(void*)_Wanted;
        return _Location;
    }

    internal static unsafe sbyte** AssignSbytePtrPtrAlt(sbyte** _Location, sbyte** _Wanted)
    {
        *(sbyte**)(void*)_Location = *(sbyte**)(void*)_Wanted;
        return _Location;
    }

    /// <summary>
    /// Swaps the two pointers with a plain read and write that is not atomic. The pointees are not
    /// touched.
    /// </summary>
    internal static unsafe void SwapVk(DjinniVk** _Left, DjinniVk** _Right)
    {
        DjinniVk* ptr = *(DjinniVk**)(void*)_Left;
        *(DjinniVk**)(void*)_Left = *(DjinniVk**)(void*)_Right;
        *(DjinniVk**)(void*)_Right = ptr;
    }

    /// <summary>
    /// Swaps only the pointers, so neither reference count is raised or lowered.
    /// </summary>
    internal static unsafe void SwapRefCount(_Ref_count_base** _Left, _Ref_count_base** _Right)
    {
        _Ref_count_base* ptr = *(_Ref_count_base**)(void*)_Left;
        *(_Ref_count_base**)(void*)_Left = *(_Ref_count_base**)(void*)_Right;
        *(_Ref_count_base**)(void*)_Right = ptr;
    }

    internal static unsafe void NoOpCharPtrPtr(char** _Obj)
    {
    }

    internal static unsafe void NoOpSbytePtrPtr(sbyte** _Obj)
    {
    }

    /// <summary>
    /// Counts above 2^63-1 go to shr; otherwise the result is the count doubled, so 3 gives 6.
    /// </summary>
    internal static ulong ScaleByTwo(ulong _Count)
    {
        if (_Count > 9223372036854775807L)
        {
            shr();
        }

        return _Count * 2;
    }

    internal static unsafe void* AllocateBytesChecked(ulong _Bytes)
    {
        if (_Bytes == 0L)
        {
            return null;
        }

        if (_Bytes >= 4096)
        {
            return suq(_Bytes);
        }

        return @new(_Bytes);
    }

    internal static ulong IdentityUlong(ulong _Count)
    {
        return _Count;
    }

    /// <summary>
    /// Allocates a new Normal handle to the same Target rather than sharing the handle value, so
    /// each box must be freed on its own.
    /// </summary>
    [SpecialName]
    internal static unsafe GcHandleBox* CopyVqHandle(GcHandleBox* c, GcHandleBox* r)
    {
        IntPtr intPtr = new IntPtr(*(long*)(void*)r);
        GCHandle gCHandle = (GCHandle)intPtr;
        IntPtr intPtr2 = (IntPtr)GCHandle.Alloc(gCHandle.Target);
        *(void**)c = intPtr2.ToPointer();
        return c;
    }

    /// <summary>
    /// Returns the stored pointer and leaves null behind, which passes ownership to the caller.
    /// </summary>
    internal static unsafe Djinni.detail.aay* TakeVl(vl* c)
    {
        Djinni.detail.aay* ptr = *(Djinni.detail.aay**)(void*)c;
        *(Djinni.detail.aay**)(void*)c = null;
        return ptr;
    }

    /// <summary>
    /// Stores the byte pointer in the first slot; the characters themselves are not copied.
    /// </summary>
    internal static unsafe NativeRecord* AssignAco(NativeRecord* c, sbyte* x)
    {
        *(sbyte**)(void*)c = x;
        return c;
    }

    internal static unsafe ZoAllocator* CastToZoYlAlt(yl* c)
    {
        return (ZoAllocator*)c;
    }

    internal static unsafe ulong MaxSizeZo(ZoAllocator* A_0)
    {
        return 9223372036854775807uL;
    }

    internal static unsafe void CopySbyte(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    internal static unsafe void CopyChar(char* _Left, char* _Right)
    {
        *(ushort*)_Left = *(ushort*)_Right;
    }

    internal static unsafe DjinniVk** IdentityVkPtrPtr(DjinniVk** _Arg)
    {
        return _Arg;
    }

    internal static unsafe _Ref_count_base** IdentityRefCountPtrPtr(_Ref_count_base** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same exchange as ExchangeAay but reads the new value through a void** source.
    /// </summary>
    internal static unsafe Djinni.detail.aay* ExchangeAayVoid(Djinni.detail.aay** _Val, void** _New_val)
    {
        long result = *(long*)_Val;
        *(long*)_Val = *(long*)_New_val;
        return (Djinni.detail.aay*)result;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, n.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe long* IdentityLongPtr(long* _Arg)
    {
        return _Arg;
    }

    internal static unsafe int* IdentityIntPtr(int* _Arg)
    {
        return _Arg;
    }

    internal static long IdentityLong(long x)
    {
        return x;
    }

    internal static long IdentityLongAlt(long x)
    {
        return x;
    }

    internal static int IdentityInt(int x)
    {
        return x;
    }

    internal static int IdentityIntAlt(int x)
    {
        return x;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, dk.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe _Nontrivial_dummy_type* IdentityDummyType(_Nontrivial_dummy_type* c)
    {
        return c;
    }

    /// <summary>
    /// Delegates the copy entirely to sve on both blocks.
    /// </summary>
    internal static unsafe qq* CopyQq(qq* c, qq* A_0)
    {
        sve((OpaqueBlock104_120*)c, (OpaqueBlock104_120*)A_0);
        return c;
    }

    internal static unsafe melranex.locker.bindings.UnlockType* IdentityUnlockTypePtr(melranex.locker.bindings.UnlockType* _Arg)
    {
        return _Arg;
    }

    internal static unsafe qq* IdentityQq(qq* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Enum casts in both directions keep the underlying number, so a value with no named member in
    /// the target type still passes through.
    /// </summary>
    internal static ralveria.UnlockType ToRalveriaUnlockType(melranex.locker.bindings.UnlockType e)
    {
        return (ralveria.UnlockType)e;
    }

    internal static melranex.locker.bindings.UnlockType ToBindingsUnlockType(ralveria.UnlockType e)
    {
        return (melranex.locker.bindings.UnlockType)e;
    }

    internal static unsafe UtmTagSet* CastToUtm(qv* c)
    {
        return (UtmTagSet*)c;
    }

    internal static unsafe qv* IdentityQv(qv* _Arg)
    {
        return _Arg;
    }

    internal static unsafe UtmTagSet* IdentityUtm(UtmTagSet* _Arg)
    {
        return _Arg;
    }

    internal static unsafe UtmTagSet* CastToUtmAlt(qv* c)
    {
        return (UtmTagSet*)c;
    }

    /// <summary>
    /// Discards swb's result; AssignUtmReturn below returns it.
    /// </summary>
    internal static unsafe void AssignUtm(UtmTagSet* _Obj, UtmTagSet* c)
    {
        swb(_Obj, c);
    }

    internal static unsafe UtmTagSet* IdentityUtmAlt(UtmTagSet* _Arg)
    {
        return _Arg;
    }

    internal static unsafe UtmTagSet* IdentityUtmBeta(UtmTagSet* _Val)
    {
        return _Val;
    }

    internal static unsafe UtmTagSet* AssignUtmReturn(UtmTagSet* _Location, UtmTagSet* c)
    {
        return swb(_Location, c);
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, cv.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, dq.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, be.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, z.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, bs.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, ay.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, ct.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, bk.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, br.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, cq.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, cr.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, cc.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Releases the content hash through sxn as a WeBuffer, the same call as ReleaseWe.
    /// </summary>
    internal static unsafe void DisposeContentHash(melranex.locker.bindings.ContentHash* c)
    {
        sxn((WeBuffer*)c);
    }

    internal static unsafe WeBuffer* IdentityWe(WeBuffer* _Arg)
    {
        return _Arg;
    }

    internal static unsafe melranex.locker.bindings.HashType* IdentityHashTypePtr(melranex.locker.bindings.HashType* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Both hash-type casts convert by numeric value with no range check.
    /// </summary>
    internal static ralveria.HashType ToRalveriaHashType(melranex.locker.bindings.HashType e)
    {
        return (ralveria.HashType)e;
    }

    internal static melranex.locker.bindings.HashType ToBindingsHashType(ralveria.HashType e)
    {
        return (melranex.locker.bindings.HashType)e;
    }

    /// <summary>
    /// Adds _Pos to the data pointer without comparing it to any size, so the caller must keep it
    /// in range. With base B and position 8, the result is B+8.
    /// </summary>
    internal static unsafe byte* OffsetWeData(WeBuffer* c, ulong _Pos)
    {
        return *(byte**)c + (long)_Pos;
    }

    internal static unsafe byte* GetWeData(WeBuffer* c)
    {
        return *(byte**)c;
    }

    internal static unsafe void ReleaseWe(WeBuffer* c)
    {
        sxn(c);
    }

    internal static unsafe WfAllocator* InitWf(WfAllocator* c)
    {
        return c;
    }

    internal static unsafe byte* IdentityBytePtr(byte* _Val)
    {
        return _Val;
    }

    internal static unsafe byte* IdentityBytePtrAlt(byte* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe WfAllocator* IdentityWf(WfAllocator* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Returns the old byte pointer and stores the new one, leaving the old buffer unreleased.
    /// </summary>
    internal static unsafe byte* ExchangeBytePtr(byte** _Val, void** _New_val)
    {
        long result = *(long*)_Val;
        *(long*)_Val = *(long*)_New_val;
        return (byte*)result;
    }

    internal static unsafe WfAllocator* CastToWf(WeBuffer* c)
    {
        return (WfAllocator*)c;
    }

    internal static unsafe WfAllocator* IdentityWfAlt(WfAllocator* _Arg)
    {
        return _Arg;
    }

    internal static unsafe byte** IdentityBytePtrPtr(byte** _Arg)
    {
        return _Arg;
    }

    internal static unsafe WfAllocator* IdentityWfBeta(WfAllocator* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void NoOpRangeWf(byte* _First, byte* _Last, WfAllocator* _Al)
    {
    }

    internal static unsafe WfAllocator* CastToWfAai(aai* c)
    {
        return (WfAllocator*)c;
    }

    /// <summary>
    /// Calls sxn only when the first 8 bytes are non-zero, so an empty holder is skipped.
    /// </summary>
    internal static unsafe void ReleaseAcj(acj* c)
    {
        ulong num = (ulong)(*(long*)c);
        if (num != 0)
        {
            sxn(num);
        }
    }

    /// <summary>
    /// A request above MaxSizeWe (2^63-1) goes to syf before syg is called. A request of 100 passes
    /// the check and goes straight to syg.
    /// </summary>
    internal static unsafe void ReserveWe(WeBuffer* c, ulong _Newcapacity)
    {
        if (_Newcapacity > MaxSizeWe(c))
        {
            syf();
        }

        syg(c, _Newcapacity);
    }

    /// <summary>
    /// Frees Count bytes; the count must match the one used for AllocBytesCounted or
    /// AllocBytesCount.
    /// </summary>
    internal static unsafe void DeallocBytes(WfAllocator* c, byte* _Ptr, ulong _Count)
    {
        srs(_Ptr, _Count);
    }

    internal static unsafe byte* IdentityBytePtrBeta(byte* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe byte* GetBytePtr(byte** _Val)
    {
        return *(byte**)_Val;
    }

    internal static unsafe void NoOpAdg(adg* c)
    {
    }

    internal static unsafe ulong MaxSizeWe(WeBuffer* c)
    {
        return 9223372036854775807uL;
    }

    /// <summary>
    /// One byte per element, so the zero-size and 4096-byte routing in AllocateBytesChecked applies
    /// as it does elsewhere.
    /// </summary>
    internal static unsafe byte* AllocBytesCounted(WfAllocator* _Al, ulong* _Count)
    {
        return (byte*)AllocateBytesChecked(*_Count);
    }

    internal static unsafe ulong MaxUlongWf(WfAllocator* A_0)
    {
        return ulong.MaxValue;
    }

    internal static unsafe WfAllocator* CastToWfWe(WeBuffer* c)
    {
        return (WfAllocator*)c;
    }

    internal static unsafe WfAllocator* CastToWfAaiAlt(aai* c)
    {
        return (WfAllocator*)c;
    }

    internal static unsafe byte* AllocBytesCount(WfAllocator* c, ulong _Count)
    {
        return (byte*)AllocateBytesChecked(_Count);
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, cg.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Has an empty body, so nothing is freed for storage set up by the matching PlacementNew.
    /// </summary>
    internal static unsafe void @delete(void* A_0, void* A_1, cg.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void NoOpRefCount(_Ref_count_base* c)
    {
    }

    /// <summary>
    /// Returns null for every type_info, including a null one.
    /// </summary>
    internal static unsafe void* ReturnNullRefCount(_Ref_count_base* c, type_info* A_0)
    {
        return null;
    }

    /// <summary>
    /// Reinterprets the block and hands it to taf; ReleaseDjinniAna does the same with taa.
    /// </summary>
    internal static unsafe void ReleaseDjinniTo(Djinni.to* c)
    {
        taf((vr*)c);
    }

    internal static unsafe void ReleaseDjinniAna(Djinni.ana* c)
    {
        taa((ano*)c);
    }

    internal static unsafe void NoOpDataReader(melranex.locker.bindings.DataReader* c)
    {
    }

    /// <summary>
    /// Delegates the copy to tab and returns the target, which allows chained assignment.
    /// </summary>
    internal static unsafe Djinni.ana* CopyDjinniAna(Djinni.ana* c, Djinni.ana* A_0)
    {
        tab((ano*)c, (ano*)A_0);
        return c;
    }
}
