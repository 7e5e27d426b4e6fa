/*
 * Connects native share-link storage for the creation, info and unlock operations to managed
 * TaskCompletionSource objects and raw native pointers. A promise or completion slot is an 8-byte
 * cell that holds a GCHandle to a completion source. Create and Alloc place a new handle in a
 * cell. Copy gives the destination its own handle to the same source. Resolve reads the source
 * back, Complete converts a native expected value and sets the task result, and Free releases the
 * handle and zeroes the cell. Every handle stays alive until it is freed, independently of its
 * copies. The other members reinterpret, forward, swap, exchange, take or destroy native storage,
 * and pass the real work to helper calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

internal partial class Module1
{
    /// <summary>
    /// Reads the first 8 bytes of c as a GCHandle value and casts the handle's target back to the
    /// creation completion source. A zero cell makes GCHandle.FromIntPtr throw
    /// InvalidOperationException. A target of another type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.ShareLinkCreationResult>> ResolveCreationCompletion(CreationCompletionHandle* c)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)c));
        return (TaskCompletionSource<ralveria.Result<ralveria.ShareLinkCreationResult>>)handle.Target;
    }

    /// <summary>
    /// Gives c a new GCHandle to the same object that source refers to, instead of copying the
    /// handle value. Both cells then keep the completion source reachable, and each must be freed
    /// on its own. The old contents of c are overwritten without being read.
    /// </summary>
    internal static unsafe CreationCompletionHandle* CopyCreationHandle(CreationCompletionHandle* c, CreationCompletionHandle* source)
    {
        GCHandle original = GCHandle.FromIntPtr(new IntPtr(*(long*)source));
        *(long*)c = (long)GCHandle.ToIntPtr(GCHandle.Alloc(original.Target));
        return c;
    }

    /// <summary>
    /// Stores a new normal GCHandle for completion in the cell. This does not pin the object. It
    /// keeps the object reachable from native memory until the handle is freed.
    /// </summary>
    internal static unsafe CreationCompletionHandle* AllocCreationHandle(CreationCompletionHandle* c, TaskCompletionSource<ralveria.Result<ralveria.ShareLinkCreationResult>> completion)
    {
        *(long*)c = (long)GCHandle.ToIntPtr(GCHandle.Alloc(completion));
        return c;
    }

    /// <summary>
    /// Returns the first pointer-sized field of the vector storage, read as a creation result
    /// pointer.
    /// </summary>
    internal static unsafe Djinni.detail.CreationResultPointer* GetCreationPointer(StdLib.CreationResultVector* c)
    {
        return *(Djinni.detail.CreationResultPointer**)c;
    }

    /// <summary>
    /// Reinterprets both base pointers as the full vector type at the same address and hands the
    /// assignment to aagz.
    /// </summary>
    internal static unsafe void AssignCreationVector(StdLib.CreationVectorBase* c, StdLib.CreationVectorBase* other)
    {
        aagz((StdLib.CreationResultVector*)c, (StdLib.CreationResultVector*)other);
    }

    /// <summary>
    /// Has an empty body, so a call releases nothing and leaves the deleter memory untouched.
    /// </summary>
    internal static unsafe void ReleaseCreationDeleter(Djinni.detail.CreationResultDeleter* c)
    {
    }

    /// <summary>
    /// Destroys the contents through aadx. The 56-byte block is released only when bit 0 of flags
    /// is set. With flags 1, 1 &amp; 1 = 1, so the block is deleted. With flags 0, only aadx runs
    /// and the memory stays with its owner. The same pointer is returned in both cases, so after a
    /// deleting call it must not be dereferenced.
    /// </summary>
    internal static unsafe void* DestroyCreationResult(Tl.CreationExpected* c, uint flags)
    {
        aadx((Tl.detail.dio*)c);
        if ((flags & 1u) != 0u)
        {
            delete((void*)c, 56ul);
        }
        return (void*)c;
    }

    /// <summary>
    /// Copies the pointer value held at *pointer into the first 8 bytes of c. The tag argument is
    /// not read. The source is not cleared, so both locations hold the same raw pointer afterwards.
    /// </summary>
    internal static unsafe StdLib.StdRecord09* ConstructCreationPointer(StdLib.StdRecord09* c, StdLib._Zero_then_variadic_args_t tag, Djinni.detail.DetailSlot24Part09** pointer)
    {
        *(long*)c = *(long*)pointer;
        return c;
    }

    /// <summary>
    /// Writes *newValue into *value and returns the previous pointer, so the caller can take charge
    /// of the old object. newValue itself is not modified.
    /// </summary>
    internal static unsafe Djinni.detail.DetailSlot24Part09* ExchangeCreationPointer(Djinni.detail.DetailSlot24Part09** value, void** newValue)
    {
        Djinni.detail.DetailSlot24Part09* old = *value;
        *value = (Djinni.detail.DetailSlot24Part09*)*newValue;
        return old;
    }

    /// <summary>
    /// Does the same exchange as ExchangeCreationPointer for the deleter pointer: *value takes
    /// *newValue, and the prior deleter is returned.
    /// </summary>
    internal static unsafe Djinni.detail.CreationResultDeleter* ExchangeCreationDeleter(Djinni.detail.CreationResultDeleter** value, Djinni.detail.CreationResultDeleter** newValue)
    {
        Djinni.detail.CreationResultDeleter* old = *value;
        *value = *newValue;
        return old;
    }

    /// <summary>
    /// Identity forwarder that returns its argument unchanged, so the same storage address passes
    /// through with no copy.
    /// </summary>
    internal static unsafe Tl.detail.CreationStorage* ForwardCreationResult(Tl.detail.CreationStorage* arg)
    {
        return arg;
    }

    /// <summary>
    /// Views the result storage as the expected-value type at the same address. No bytes move.
    /// </summary>
    internal static unsafe Tl.ExpectedValue* AsCreationValue(Tl.detail.CreationResultStorage* c)
    {
        return (Tl.ExpectedValue*)c;
    }

    /// <summary>
    /// Resets the optional through aahl on its base view. The none argument only selects this
    /// overload and is not read.
    /// </summary>
    internal static unsafe StdLib.CreationOptional* ResetCreationOptional(StdLib.CreationOptional* c, StdLib.nullopt_t none)
    {
        aahl((StdLib.CreationOptionalBase*)c);
        return c;
    }

    /// <summary>
    /// Views the expected at offset zero as the error type. This is meaningful only when the
    /// expected holds an error, and this method does not check that.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Error* AsCreationErrorPtr(Tl.CreationExpected* c)
    {
        return (melranex.locker.bindings.Error*)c;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part09** ForwardCreationPointer(Djinni.detail.DetailSlot24Part09** arg)
    {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkCreationResult* ForwardCreationResultPtr(melranex.locker.bindings.ShareLinkCreationResult* value)
    {
        return value;
    }

    internal static unsafe Tl.detail.CreationStorage* ForwardCreationStorage(Tl.detail.CreationStorage* arg)
    {
        return arg;
    }

    /// <summary>
    /// Views the same address as the creation result. The caller must already know that the
    /// expected holds a value, because no state is checked here.
    /// </summary>
    internal static unsafe melranex.locker.bindings.ShareLinkCreationResult* AsCreationResult(Tl.CreationExpected* c)
    {
        return (melranex.locker.bindings.ShareLinkCreationResult*)c;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkCreationResult* ForwardCreationResultRef(melranex.locker.bindings.ShareLinkCreationResult* arg)
    {
        return arg;
    }

    /// <summary>
    /// Swaps the two pointers through a temporary. When left and right are the same address, the
    /// stored value is unchanged.
    /// </summary>
    internal static unsafe void SwapCreationPointers(Djinni.detail.CreationResultPointer** left, Djinni.detail.CreationResultPointer** right)
    {
        Djinni.detail.CreationResultPointer* temp = *left;
        *left = *right;
        *right = temp;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkCreationResult* AsCreationResultStorage(Tl.detail.CreationResultStorage* c)
    {
        return (melranex.locker.bindings.ShareLinkCreationResult*)c;
    }

    internal static unsafe Tl.ExpectedValue* AsCreationValueStorage(Tl.CreationExpected* c)
    {
        return (Tl.ExpectedValue*)c;
    }

    internal static unsafe StdLib.CreationExpectedHolder* ForwardCreationOptional(StdLib.CreationExpectedHolder* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.CreationResultPointer** ForwardCreationPointerRef(Djinni.detail.CreationResultPointer** arg)
    {
        return arg;
    }

    internal static unsafe Tl.CreationExpected* AsCreationExpected(StdLib.CreationExpectedHolder* c)
    {
        return (Tl.CreationExpected*)c;
    }

    internal static unsafe Tl.CreationExpected* ForwardCreationExpected(Tl.CreationExpected* arg)
    {
        return arg;
    }

    /// <summary>
    /// Assigns by passing both storage views to aafr. It returns nothing, unlike
    /// EmplaceCreationExpected, which calls the same helper and returns the location.
    /// </summary>
    internal static unsafe void AssignCreationExpected(Tl.CreationExpected* target, Tl.CreationExpected* source)
    {
        aafr((Tl.detail.CreationStorage*)target, (Tl.detail.CreationStorage*)source);
    }

    internal static unsafe Tl.CreationExpected* ForwardCreationExpectedRef(Tl.CreationExpected* value)
    {
        return value;
    }

    /// <summary>
    /// Calls the same aafr helper as AssignCreationExpected, then returns location so the caller
    /// gets the address of the written expected.
    /// </summary>
    internal static unsafe Tl.CreationExpected* EmplaceCreationExpected(Tl.CreationExpected* location, Tl.CreationExpected* source)
    {
        aafr((Tl.detail.CreationStorage*)location, (Tl.detail.CreationStorage*)source);
        return location;
    }

    /// <summary>
    /// Reads the transaction pointer from the first field of the wrapper. The value can be zero,
    /// which is exactly what IsInfoTransactionEngaged tests.
    /// </summary>
    internal static unsafe melranex.locker.bindings.ShareLinkInfoTransaction* GetInfoTransactionPointer(StdLib.InfoTransactionPointer* c)
    {
        return *(melranex.locker.bindings.ShareLinkInfoTransaction**)c;
    }

    internal static unsafe Djinni.ShareLinkInfoTransactionRef* ForwardInfoTransactionRef(Djinni.ShareLinkInfoTransactionRef* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.InfoTransactionPointer* ForwardInfoTransactionOptional(StdLib.InfoTransactionPointer* arg)
    {
        return arg;
    }

    /// <summary>
    /// Wraps the native reference in a managed proxy through aajm. No reference counting happens in
    /// this method.
    /// </summary>
    internal static unsafe ralveria.ShareLinkInfoTransactionCppProxy WrapInfoTransactionProxy(StdLib.InfoTransactionPointer* cppRef)
    {
        return aajm(cppRef);
    }

    /// <summary>
    /// The U1 attribute marshals the bool as one byte for native callers. The first 8 bytes of c
    /// are passed to aako as a long.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasInfoTransactionValue(Djinni.Layout62.Slot16Part62* c)
    {
        return aako(*(long*)c);
    }

    /// <summary>
    /// Gets a slot from the promise through CreateDkuHandle, then copies that slot's target into c
    /// as a fresh handle. c owns its own handle, which ReleaseInfoCompletion frees. This method
    /// frees nothing.
    /// </summary>
    internal static unsafe Djinni.Layout45.Slot8Part45* BindInfoCompletion(Djinni.Layout45.Slot8Part45* c, Djinni.ShareLinkInfoPromise* promise)
    {
        InfoCompletionSlot* slot = (InfoCompletionSlot*)CreateDkuHandle(promise);
        CopyInfoHandle((InfoCompletionSlot*)c, slot);
        return c;
    }

    /// <summary>
    /// Gives c its own handle to the completion source behind other. Releasing other afterwards
    /// does not invalidate c.
    /// </summary>
    internal static unsafe Djinni.Layout45.Slot8Part45* CopyInfoCompletion(Djinni.Layout45.Slot8Part45* c, Djinni.Layout45.Slot8Part45* other)
    {
        CopyInfoHandle((InfoCompletionSlot*)c, (InfoCompletionSlot*)other);
        return c;
    }

    /// <summary>
    /// Engaged means the stored transaction pointer is non-zero. For example, a zero field returns
    /// false, and any other value returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsInfoTransactionEngaged(StdLib.InfoTransactionPointer* c)
    {
        return *(long*)c != 0L;
    }

    /// <summary>
    /// Frees the promise's handle and zeroes its cell. A second call on the same cell passes zero
    /// to GCHandle.FromIntPtr, which throws InvalidOperationException.
    /// </summary>
    internal static unsafe void ReleaseInfoPromise(Djinni.ShareLinkInfoPromise* c)
    {
        FreeInfoHandle((InfoCompletionSlot*)c);
    }

    /// <summary>
    /// Destroys the info expected through aake. Each DestroyInfoStorage overload below sends its
    /// own layer to the same helper at the same address, so all these views share one destruction
    /// path.
    /// </summary>
    internal static unsafe void DestroyInfoResult(Tl.InfoExpected* c)
    {
        aake((Tl.detail.InfoAlternative*)c);
    }

    internal static unsafe void DestroyInfoStorage(Tl.detail.InfoVariantBase* c)
    {
        aake((Tl.detail.InfoAlternative*)c);
    }

    internal static unsafe void DestroyInfoStorage(Tl.detail.InfoVariantA* c)
    {
        aake((Tl.detail.InfoAlternative*)c);
    }

    internal static unsafe void DestroyInfoStorage(Tl.detail.InfoStorage* c)
    {
        aake((Tl.detail.InfoAlternative*)c);
    }

    internal static unsafe void DestroyInfoStorage(Tl.detail.InfoVariantC* c)
    {
        aake((Tl.detail.InfoAlternative*)c);
    }

    internal static unsafe void DestroyInfoStorage(Tl.detail.InfoValueStorage* c)
    {
        aake((Tl.detail.InfoAlternative*)c);
    }

    /// <summary>
    /// Releases the handle held in the completion slot, using the same path as ReleaseInfoPromise,
    /// and leaves the cell zeroed.
    /// </summary>
    internal static unsafe void ReleaseInfoCompletion(Djinni.Layout45.Slot8Part45* c)
    {
        FreeInfoHandle((InfoCompletionSlot*)c);
    }

    /// <summary>
    /// Runs aakq on the holder, then deletes its 32-byte block only when bit 0 of flags is set. For
    /// example, flags 1 deletes the block and flags 0 does not. The pointer is returned either way.
    /// </summary>
    internal static unsafe void* DestroyInfoCallback(Djinni.pi.InfoCallbackHolder* c, uint flags)
    {
        aakq(c);
        if ((flags & 1u) != 0u)
        {
            delete((void*)c, 32ul);
        }
        return (void*)c;
    }

    internal static unsafe StdLib.InfoTransactionPointer* ForwardInfoTransactionStorage(StdLib.InfoTransactionPointer* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.ShareLinkInfoPromise* ForwardInfoPromise(Djinni.ShareLinkInfoPromise* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.ShareLinkInfoPointer* GetInfoPointer(StdLib.InfoPointerHolder* c)
    {
        return *(Djinni.detail.ShareLinkInfoPointer**)c;
    }

    internal static unsafe Djinni.Layout45.Slot8Part45* ForwardInfoCompletion(Djinni.Layout45.Slot8Part45* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.InfoPointerHolder* ForwardInfoPointerStorage(StdLib.InfoPointerHolder* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.Layout13.Slot16Part13* ForwardInfoHandle(Djinni.Layout13.Slot16Part13* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.Layout13.Slot16Part13* ForwardInfoHandleRef(Djinni.Layout13.Slot16Part13* arg)
    {
        return arg;
    }

    /// <summary>
    /// Moves ownership. It reads the box pointer from right, zeroes right so right no longer refers
    /// to the box, and then passes the pointer to aalw as the deleter type to initialise c. The
    /// read must come before the zeroing, or aalw would receive a null pointer.
    /// </summary>
    internal static unsafe StdLib.InfoUniquePointer* MoveInfoUnique(StdLib.InfoUniquePointer* c, StdLib.StdRecord42* right)
    {
        Djinni.detail.DetailSlot24Part10* box = *(Djinni.detail.DetailSlot24Part10**)right;
        *(long*)right = 0L;
        aalw(c, (Djinni.detail.ShareLinkInfoDeleter*)box);
        return c;
    }

    /// <summary>
    /// Frees the GCHandle and then zeroes the cell, so the stale handle value cannot be resolved
    /// again. A later Resolve or Free on this cell passes zero to FromIntPtr and throws.
    /// </summary>
    internal static unsafe void FreeInfoHandle(InfoCompletionSlot* c)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)c));
        handle.Free();
        *(long*)c = 0L;
    }

    /// <summary>
    /// Returns the task of the completion source behind the promise. Awaiting it waits until
    /// CompleteInfoPromise sets a result on the same source, through this cell or through any copy
    /// of it.
    /// </summary>
    internal static unsafe Task<ralveria.Result<ralveria.ShareLinkInfo>> GetInfoTask(Djinni.ShareLinkInfoPromise* c)
    {
        return ResolveInfoCompletion((InfoCompletionSlot*)c).Task;
    }

    /// <summary>
    /// Converts the native expected into a managed Result through aamd, then completes the task.
    /// Copies of a promise share one source, and SetResult throws InvalidOperationException on an
    /// already completed source, so only one completion may happen across all copies.
    /// </summary>
    internal static unsafe void CompleteInfoPromise(Djinni.ShareLinkInfoPromise* c, Tl.InfoExpected* cpp)
    {
        TaskCompletionSource<ralveria.Result<ralveria.ShareLinkInfo>> completion = ResolveInfoCompletion((InfoCompletionSlot*)c);
        ralveria.Result<ralveria.ShareLinkInfo> result = aamd(cpp);
        completion.SetResult(result);
    }

    /// <summary>
    /// Copies a promise by giving c a new handle to the same completion source. Completing either
    /// promise therefore completes the task that both return.
    /// </summary>
    internal static unsafe Djinni.ShareLinkInfoPromise* CopyInfoPromise(Djinni.ShareLinkInfoPromise* c, Djinni.ShareLinkInfoPromise* other)
    {
        CopyInfoHandle((InfoCompletionSlot*)c, (InfoCompletionSlot*)other);
        return c;
    }

    /// <summary>
    /// Creates a completion source with RunContinuationsAsynchronously, so code awaiting the task
    /// does not run synchronously inside the SetResult call. A handle to the source is then stored
    /// in c. This handle must later be freed with ReleaseInfoPromise.
    /// </summary>
    internal static unsafe Djinni.ShareLinkInfoPromise* CreateInfoPromise(Djinni.ShareLinkInfoPromise* c)
    {
        var completion = new TaskCompletionSource<ralveria.Result<ralveria.ShareLinkInfo>>(TaskCreationOptions.RunContinuationsAsynchronously);
        *(long*)c = (long)GCHandle.ToIntPtr(GCHandle.Alloc(completion));
        return c;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasInfoPointer(StdLib.InfoPointerHolder* c)
    {
        // Tests whether the holder's first field is non-zero. Zero means no info pointer is held.
        return *(long*)c != 0L;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkInfoTransaction* ReadInfoTransaction(StdLib.InfoTransactionHolder* c)
    {
        return *(melranex.locker.bindings.ShareLinkInfoTransaction**)c;
    }

    /// <summary>
    /// Destroys the info through aahy. The 64-byte block is deleted only when bit 0 of flags is
    /// set, and the pointer is returned unchanged.
    /// </summary>
    internal static unsafe void* DestroyShareLinkInfo(melranex.locker.bindings.ShareLinkInfo* c, uint flags)
    {
        aahy(c);
        if ((flags & 1u) != 0u)
        {
            delete((void*)c, 64ul);
        }
        return (void*)c;
    }

    /// <summary>
    /// Assigns through aaly on the storage views of both operands, then returns c so the call can
    /// be chained like an assignment.
    /// </summary>
    internal static unsafe Tl.InfoExpected* AssignInfoResult(Tl.InfoExpected* c, Tl.InfoExpected* rhs)
    {
        aaly((Tl.detail.InfoStorage*)c, (Tl.detail.InfoStorage*)rhs);
        return c;
    }

    internal static unsafe Tl.detail.InfoVariantBase* AssignInfoAlternative(Tl.detail.InfoVariantBase* c, Tl.detail.InfoVariantBase* rhs)
    {
        aaly((Tl.detail.InfoStorage*)c, (Tl.detail.InfoStorage*)rhs);
        return c;
    }

    internal static unsafe Tl.detail.InfoVariantA* AssignInfoVariant(Tl.detail.InfoVariantA* c, Tl.detail.InfoVariantA* rhs)
    {
        aaly((Tl.detail.InfoStorage*)c, (Tl.detail.InfoStorage*)rhs);
        return c;
    }

    /// <summary>
    /// Returns c without writing to it. The none argument is not read, so the optional's memory
    /// stays as it was.
    /// </summary>
    internal static unsafe StdLib.InfoOptional* InitInfoNullopt(StdLib.InfoOptional* c, StdLib.InfoNullopt* none)
    {
        return c;
    }

    internal static unsafe a.InfoAllocator* ForwardInfoAllocator(a.InfoAllocator* arg)
    {
        return arg;
    }

    /// <summary>
    /// Stores the box pointer in the first field of c without reading or releasing the previous
    /// value.
    /// </summary>
    internal static unsafe StdLib.StdRecord42* SetInfoBoxPointer(StdLib.StdRecord42* c, Djinni.detail.DetailSlot24Part10* pointer)
    {
        *(Djinni.detail.DetailSlot24Part10**)c = pointer;
        return c;
    }

    internal static unsafe StdLib.InfoNullopt* ForwardInfoNullopt(StdLib.InfoNullopt* arg)
    {
        return arg;
    }

    /// <summary>
    /// Copies the optional through aall on the base views of both holders.
    /// </summary>
    internal static unsafe StdLib.InfoOptionalHolder* CopyInfoOptional(StdLib.InfoOptionalHolder* c, StdLib.InfoOptionalHolder* other)
    {
        aall((StdLib.InfoOptionalBase*)c, (StdLib.InfoOptionalBase*)other);
        return c;
    }

    internal static unsafe Tl.InfoExpected* ForwardInfoResult(Tl.InfoExpected* arg)
    {
        return arg;
    }

    internal static unsafe InfoCompletionSlot* ForwardInfoCompletionRef(InfoCompletionSlot* arg)
    {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkInfoTransaction* ReadInfoTransactionPtr(StdLib.InfoTransactionPointer* ptr)
    {
        return *(melranex.locker.bindings.ShareLinkInfoTransaction**)ptr;
    }

    internal static unsafe StdLib.InfoNullopt* AsInfoNullopt(StdLib.StdRecord10* c)
    {
        return (StdLib.InfoNullopt*)c;
    }

    /// <summary>
    /// Takes the box pointer out of c and zeroes the field, so c no longer refers to the box and
    /// the caller becomes responsible for it. For example, a field holding p returns p and is left
    /// at 0.
    /// </summary>
    internal static unsafe Djinni.detail.DetailSlot24Part10* TakeInfoBoxPointer(StdLib.StdRecord42* c)
    {
        Djinni.detail.DetailSlot24Part10* box = *(Djinni.detail.DetailSlot24Part10**)c;
        *(long*)c = 0L;
        return box;
    }

    internal static unsafe StdLib.InfoOptional* AsInfoOptional(StdLib.InfoOptionalStorage* c)
    {
        return (StdLib.InfoOptional*)c;
    }

    /// <summary>
    /// Resolves the info completion source from the GCHandle value in the cell. This has the same
    /// preconditions as ResolveCreationCompletion: the cell must be non-zero, and its target must
    /// be of this exact completion type.
    /// </summary>
    internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.ShareLinkInfo>> ResolveInfoCompletion(InfoCompletionSlot* c)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)c));
        return (TaskCompletionSource<ralveria.Result<ralveria.ShareLinkInfo>>)handle.Target;
    }

    /// <summary>
    /// Gives c a separate handle to the source's target. The two cells are then freed
    /// independently, and the source cell is left unchanged.
    /// </summary>
    internal static unsafe InfoCompletionSlot* CopyInfoHandle(InfoCompletionSlot* c, InfoCompletionSlot* source)
    {
        GCHandle original = GCHandle.FromIntPtr(new IntPtr(*(long*)source));
        *(long*)c = (long)GCHandle.ToIntPtr(GCHandle.Alloc(original.Target));
        return c;
    }

    /// <summary>
    /// Stores a new handle to completion in c. Any previous contents of c are overwritten without
    /// being freed.
    /// </summary>
    internal static unsafe InfoCompletionSlot* AllocInfoHandle(InfoCompletionSlot* c, TaskCompletionSource<ralveria.Result<ralveria.ShareLinkInfo>> completion)
    {
        *(long*)c = (long)GCHandle.ToIntPtr(GCHandle.Alloc(completion));
        return c;
    }

    internal static unsafe Djinni.detail.ShareLinkInfoPointer* GetInfoRawPointer(StdLib.InfoPointerBase* c)
    {
        return *(Djinni.detail.ShareLinkInfoPointer**)c;
    }

    /// <summary>
    /// Assigns pointer storage through aang on the base views of both holders.
    /// </summary>
    internal static unsafe void AssignInfoPointerStorage(StdLib.InfoPointerHolder* c, StdLib.InfoPointerHolder* other)
    {
        aang((StdLib.InfoPointerBase*)c, (StdLib.InfoPointerBase*)other);
    }

    /// <summary>
    /// Has an empty body, so the info deleter is left as it is.
    /// </summary>
    internal static unsafe void ReleaseInfoDeleter(Djinni.detail.ShareLinkInfoDeleter* c)
    {
    }

    /// <summary>
    /// Destroys the expected through aake. The 80-byte block is deleted only when bit 0 of flags is
    /// set.
    /// </summary>
    internal static unsafe void* DestroyInfoExpected(Tl.InfoExpected* c, uint flags)
    {
        aake((Tl.detail.InfoAlternative*)c);
        if ((flags & 1u) != 0u)
        {
            delete((void*)c, 80ul);
        }
        return (void*)c;
    }

    /// <summary>
    /// Copies the raw pointer from *pointer into c. The tag is not read, and the source keeps its
    /// value.
    /// </summary>
    internal static unsafe StdLib.StdRecord10* ConstructInfoBox(StdLib.StdRecord10* c, StdLib._Zero_then_variadic_args_t tag, Djinni.detail.DetailSlot24Part10** pointer)
    {
        *(long*)c = *(long*)pointer;
        return c;
    }

    /// <summary>
    /// Exchanges the box pointer: *value takes *newValue, and the old box is returned to the
    /// caller.
    /// </summary>
    internal static unsafe Djinni.detail.DetailSlot24Part10* ExchangeInfoBox(Djinni.detail.DetailSlot24Part10** value, void** newValue)
    {
        Djinni.detail.DetailSlot24Part10* old = *value;
        *value = (Djinni.detail.DetailSlot24Part10*)*newValue;
        return old;
    }

    /// <summary>
    /// Exchanges the deleter pointer and returns the previous one. newValue is not modified.
    /// </summary>
    internal static unsafe Djinni.detail.ShareLinkInfoDeleter* ExchangeInfoDeleter(Djinni.detail.ShareLinkInfoDeleter** value, Djinni.detail.ShareLinkInfoDeleter** newValue)
    {
        Djinni.detail.ShareLinkInfoDeleter* old = *value;
        *value = *newValue;
        return old;
    }

    internal static unsafe Tl.detail.InfoStorage* ForwardInfoStorage(Tl.detail.InfoStorage* arg)
    {
        return arg;
    }

    internal static unsafe Tl.ExpectedValue* AsInfoValue(Tl.detail.InfoValueStorage* c)
    {
        return (Tl.ExpectedValue*)c;
    }

    /// <summary>
    /// Empties the optional through aans on its core view. The none argument is not read.
    /// </summary>
    internal static unsafe StdLib.InfoOptionalHolder* ResetInfoOptional(StdLib.InfoOptionalHolder* c, StdLib.nullopt_t none)
    {
        aans((StdLib.InfoOptionalCore*)c);
        return c;
    }

    /// <summary>
    /// Views the expected as the error type at the same address, without checking which alternative
    /// it holds.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Error* AsInfoErrorPtr(Tl.InfoExpected* c)
    {
        return (melranex.locker.bindings.Error*)c;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part10** ForwardInfoBoxRef(Djinni.detail.DetailSlot24Part10** arg)
    {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkInfo* ForwardShareLinkInfo(melranex.locker.bindings.ShareLinkInfo* value)
    {
        return value;
    }

    internal static unsafe Tl.detail.InfoStorage* ForwardInfoStorageRef(Tl.detail.InfoStorage* arg)
    {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkInfo* AsShareLinkInfo(Tl.InfoExpected* c)
    {
        return (melranex.locker.bindings.ShareLinkInfo*)c;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkInfo* ForwardShareLinkInfoRef(melranex.locker.bindings.ShareLinkInfo* arg)
    {
        return arg;
    }

    /// <summary>
    /// Swaps the two info pointers through a temporary. When both arguments are the same address,
    /// nothing changes.
    /// </summary>
    internal static unsafe void SwapInfoPointers(Djinni.detail.ShareLinkInfoPointer** left, Djinni.detail.ShareLinkInfoPointer** right)
    {
        Djinni.detail.ShareLinkInfoPointer* temp = *left;
        *left = *right;
        *right = temp;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkInfo* AsInfoShareLink(Tl.detail.InfoValueStorage* c)
    {
        return (melranex.locker.bindings.ShareLinkInfo*)c;
    }

    internal static unsafe Tl.ExpectedValue* AsInfoValueStorage(Tl.InfoExpected* c)
    {
        return (Tl.ExpectedValue*)c;
    }

    internal static unsafe StdLib.InfoBoxStorage* ForwardInfoBoxStorage(StdLib.InfoBoxStorage* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.ShareLinkInfoPointer** ForwardInfoPointerRef(Djinni.detail.ShareLinkInfoPointer** arg)
    {
        return arg;
    }

    /// <summary>
    /// Views the box storage as the info expected at the same address.
    /// </summary>
    internal static unsafe Tl.InfoExpected* AsInfoResultStorage(StdLib.InfoBoxStorage* c)
    {
        return (Tl.InfoExpected*)c;
    }

    internal static unsafe Tl.InfoExpected* ForwardInfoResultRef(Tl.InfoExpected* arg)
    {
        return arg;
    }

    /// <summary>
    /// Assigns through aaly with no return value. EmplaceInfoExpected uses the same helper and
    /// returns the location.
    /// </summary>
    internal static unsafe void AssignInfoExpected(Tl.InfoExpected* target, Tl.InfoExpected* source)
    {
        aaly((Tl.detail.InfoStorage*)target, (Tl.detail.InfoStorage*)source);
    }

    internal static unsafe Tl.InfoExpected* ForwardInfoExpected(Tl.InfoExpected* value)
    {
        return value;
    }

    internal static unsafe Tl.InfoExpected* EmplaceInfoExpected(Tl.InfoExpected* location, Tl.InfoExpected* source)
    {
        aaly((Tl.detail.InfoStorage*)location, (Tl.detail.InfoStorage*)source);
        return location;
    }

    /// <summary>
    /// Reads the unlock transaction pointer from the first field. The value can be zero, which
    /// IsUnlockTransactionEngaged tests.
    /// </summary>
    internal static unsafe melranex.locker.bindings.ShareLinkUnlockTransaction* GetUnlockTransactionPointer(StdLib.UnlockTransactionPointer* c)
    {
        return *(melranex.locker.bindings.ShareLinkUnlockTransaction**)c;
    }

    internal static unsafe Djinni.ShareLinkUnlockTransactionRef* ForwardUnlockTransactionRef(Djinni.ShareLinkUnlockTransactionRef* arg)
    {
        return arg;
    }

    /// <summary>
    /// Wraps the native unlock reference in a managed proxy through aaps.
    /// </summary>
    internal static unsafe ralveria.ShareLinkUnlockTransactionCppProxy WrapUnlockTransactionProxy(StdLib.UnlockTransactionPointer* cppRef)
    {
        return aaps(cppRef);
    }

    /// <summary>
    /// Passes the first 8 bytes of c as a long to aaqt. The result is marshalled as a one-byte
    /// bool.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasUnlockTransactionValue(Djinni.Layout63.Slot16Part63* c)
    {
        return aaqt(*(long*)c);
    }

    /// <summary>
    /// Gets a slot from the promise through CreateDooHandle, then copies its target into c as a
    /// separate handle that ReleaseUnlockCompletion must free.
    /// </summary>
    internal static unsafe Djinni.Layout46.Slot8Part46* BindUnlockCompletion(Djinni.Layout46.Slot8Part46* c, Djinni.ShareLinkUnlockPromise* promise)
    {
        UnlockCompletionSlot* slot = (UnlockCompletionSlot*)CreateDooHandle(promise);
        CopyUnlockHandle((UnlockCompletionSlot*)c, slot);
        return c;
    }

    internal static unsafe Djinni.Layout46.Slot8Part46* CopyUnlockCompletion(Djinni.Layout46.Slot8Part46* c, Djinni.Layout46.Slot8Part46* other)
    {
        CopyUnlockHandle((UnlockCompletionSlot*)c, (UnlockCompletionSlot*)other);
        return c;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsUnlockTransactionEngaged(StdLib.UnlockTransactionPointer* c)
    {
        return *(long*)c != 0L;
    }

    /// <summary>
    /// Frees the promise's unlock handle and zeroes its cell. A second release of the same cell
    /// throws in FromIntPtr.
    /// </summary>
    internal static unsafe void ReleaseUnlockPromise(Djinni.ShareLinkUnlockPromise* c)
    {
        FreeUnlockHandle((UnlockCompletionSlot*)c);
    }

    internal static unsafe void ReleaseUnlockCompletion(Djinni.Layout46.Slot8Part46* c)
    {
        FreeUnlockHandle((UnlockCompletionSlot*)c);
    }

    /// <summary>
    /// Runs aaqv on the holder. Its 32-byte block is deleted only when bit 0 of flags is set.
    /// </summary>
    internal static unsafe void* DestroyUnlockCallback(Djinni.pi.NativeShareLinkUnlockTransaction* c, uint flags)
    {
        aaqv(c);
        if ((flags & 1u) != 0u)
        {
            delete((void*)c, 32ul);
        }
        return (void*)c;
    }

    internal static unsafe StdLib.UnlockTransactionPointer* ForwardUnlockTransactionStorage(StdLib.UnlockTransactionPointer* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.ShareLinkUnlockPromise* ForwardUnlockPromise(Djinni.ShareLinkUnlockPromise* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.ShareLinkUnlockResultPointer* GetUnlockPointer(StdLib.UnlockPointerHolder* c)
    {
        return *(Djinni.detail.ShareLinkUnlockResultPointer**)c;
    }

    internal static unsafe Djinni.Layout46.Slot8Part46* ForwardUnlockCompletion(Djinni.Layout46.Slot8Part46* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.UnlockPointerHolder* ForwardUnlockPointerStorage(StdLib.UnlockPointerHolder* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.Layout14.Slot16Part14* ForwardUnlockHandle(Djinni.Layout14.Slot16Part14* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.Layout14.Slot16Part14* ForwardUnlockHandleRef(Djinni.Layout14.Slot16Part14* arg)
    {
        return arg;
    }

    /// <summary>
    /// Moves the box pointer out of right, zeroing right first so it no longer refers to the box,
    /// and then initialises c from it through aasa.
    /// </summary>
    internal static unsafe StdLib.UnlockUniquePointer* MoveUnlockUnique(StdLib.UnlockUniquePointer* c, StdLib.StdRecord43* right)
    {
        Djinni.detail.DetailSlot24Part11* box = *(Djinni.detail.DetailSlot24Part11**)right;
        *(long*)right = 0L;
        aasa(c, (Djinni.detail.ShareLinkUnlockDeleter*)box);
        return c;
    }

    /// <summary>
    /// Frees the unlock GCHandle and zeroes the cell, so a later resolve of this cell throws
    /// instead of using a stale value.
    /// </summary>
    internal static unsafe void FreeUnlockHandle(UnlockCompletionSlot* c)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)c));
        handle.Free();
        *(long*)c = 0L;
    }

    /// <summary>
    /// Returns the task of the unlock completion source. It completes when CompleteUnlockPromise
    /// runs on this cell or on any copy of it.
    /// </summary>
    internal static unsafe Task<ralveria.Result<ralveria.ShareLinkUnlockResult>> GetUnlockTask(Djinni.ShareLinkUnlockPromise* c)
    {
        return ResolveUnlockCompletion((UnlockCompletionSlot*)c).Task;
    }

    /// <summary>
    /// Converts the native unlock expected through aash and sets it as the task result. A second
    /// completion of the same source throws InvalidOperationException.
    /// </summary>
    internal static unsafe void CompleteUnlockPromise(Djinni.ShareLinkUnlockPromise* c, Tl.UnlockExpected* cpp)
    {
        TaskCompletionSource<ralveria.Result<ralveria.ShareLinkUnlockResult>> completion = ResolveUnlockCompletion((UnlockCompletionSlot*)c);
        ralveria.Result<ralveria.ShareLinkUnlockResult> result = aash(cpp);
        completion.SetResult(result);
    }

    internal static unsafe Djinni.ShareLinkUnlockPromise* CopyUnlockPromise(Djinni.ShareLinkUnlockPromise* c, Djinni.ShareLinkUnlockPromise* other)
    {
        CopyUnlockHandle((UnlockCompletionSlot*)c, (UnlockCompletionSlot*)other);
        return c;
    }

    /// <summary>
    /// Creates an unlock completion source whose continuations run asynchronously, and stores a new
    /// handle to it in c. ReleaseUnlockPromise frees that handle.
    /// </summary>
    internal static unsafe Djinni.ShareLinkUnlockPromise* CreateUnlockPromise(Djinni.ShareLinkUnlockPromise* c)
    {
        var completion = new TaskCompletionSource<ralveria.Result<ralveria.ShareLinkUnlockResult>>(TaskCreationOptions.RunContinuationsAsynchronously);
        *(long*)c = (long)GCHandle.ToIntPtr(GCHandle.Alloc(completion));
        return c;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasUnlockPointer(StdLib.UnlockPointerHolder* c)
    {
        // Returns true only when the holder's first field is non-zero.
        return *(long*)c != 0L;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkUnlockTransaction* ReadUnlockTransaction(StdLib.UnlockTransactionHolder* c)
    {
        return *(melranex.locker.bindings.ShareLinkUnlockTransaction**)c;
    }

    /// <summary>
    /// Assigns unlock results through aasc on the storage views and returns c for chaining.
    /// </summary>
    internal static unsafe Tl.UnlockExpected* AssignUnlockResult(Tl.UnlockExpected* c, Tl.UnlockExpected* rhs)
    {
        aasc((Tl.detail.UnlockStorage*)c, (Tl.detail.UnlockStorage*)rhs);
        return c;
    }

    internal static unsafe Tl.detail.UnlockVariantA* AssignUnlockAlternative(Tl.detail.UnlockVariantA* c, Tl.detail.UnlockVariantA* rhs)
    {
        aasc((Tl.detail.UnlockStorage*)c, (Tl.detail.UnlockStorage*)rhs);
        return c;
    }

    internal static unsafe Tl.detail.UnlockVariantB* AssignUnlockVariant(Tl.detail.UnlockVariantB* c, Tl.detail.UnlockVariantB* rhs)
    {
        aasc((Tl.detail.UnlockStorage*)c, (Tl.detail.UnlockStorage*)rhs);
        return c;
    }

    /// <summary>
    /// Returns c unchanged without writing anything. The none argument is not read.
    /// </summary>
    internal static unsafe StdLib.UnlockOptional* InitUnlockNullopt(StdLib.UnlockOptional* c, StdLib.UnlockNullopt* none)
    {
        return c;
    }

    internal static unsafe a.UnlockAllocator* ForwardUnlockAllocator(a.UnlockAllocator* arg)
    {
        return arg;
    }

    /// <summary>
    /// Overwrites the first field of c with the box pointer. The previous value is neither read nor
    /// released.
    /// </summary>
    internal static unsafe StdLib.StdRecord43* SetUnlockBoxPointer(StdLib.StdRecord43* c, Djinni.detail.DetailSlot24Part11* pointer)
    {
        *(Djinni.detail.DetailSlot24Part11**)c = pointer;
        return c;
    }

    internal static unsafe StdLib.UnlockNullopt* ForwardUnlockNullopt(StdLib.UnlockNullopt* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.UnlockOptionalHolder* CopyUnlockOptional(StdLib.UnlockOptionalHolder* c, StdLib.UnlockOptionalHolder* other)
    {
        // Copies the unlock optional through aarp on the base views.
        aarp((StdLib.UnlockOptionalBase*)c, (StdLib.UnlockOptionalBase*)other);
        return c;
    }

    internal static unsafe Tl.UnlockExpected* ForwardUnlockResult(Tl.UnlockExpected* arg)
    {
        return arg;
    }

    internal static unsafe UnlockCompletionSlot* ForwardUnlockCompletionRef(UnlockCompletionSlot* arg)
    {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkUnlockTransaction* ReadUnlockTransactionPtr(StdLib.UnlockTransactionPointer* ptr)
    {
        return *(melranex.locker.bindings.ShareLinkUnlockTransaction**)ptr;
    }

    internal static unsafe StdLib.UnlockNullopt* AsUnlockNullopt(StdLib.StdRecord11* c)
    {
        return (StdLib.UnlockNullopt*)c;
    }

    /// <summary>
    /// Takes the box pointer out of c and zeroes the field, which passes responsibility for the box
    /// to the caller.
    /// </summary>
    internal static unsafe Djinni.detail.DetailSlot24Part11* TakeUnlockBoxPointer(StdLib.StdRecord43* c)
    {
        Djinni.detail.DetailSlot24Part11* box = *(Djinni.detail.DetailSlot24Part11**)c;
        *(long*)c = 0L;
        return box;
    }

    internal static unsafe StdLib.UnlockOptional* AsUnlockOptional(StdLib.UnlockOptionalStorage* c)
    {
        return (StdLib.UnlockOptional*)c;
    }

    /// <summary>
    /// Resolves the unlock completion source from the handle in the cell. A zero cell throws, and a
    /// target of the wrong type fails the cast.
    /// </summary>
    internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.ShareLinkUnlockResult>> ResolveUnlockCompletion(UnlockCompletionSlot* c)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)c));
        return (TaskCompletionSource<ralveria.Result<ralveria.ShareLinkUnlockResult>>)handle.Target;
    }

    /// <summary>
    /// Gives c a new handle to the same unlock completion source that source refers to. Each of the
    /// two cells must be freed separately.
    /// </summary>
    internal static unsafe UnlockCompletionSlot* CopyUnlockHandle(UnlockCompletionSlot* c, UnlockCompletionSlot* source)
    {
        GCHandle original = GCHandle.FromIntPtr(new IntPtr(*(long*)source));
        *(long*)c = (long)GCHandle.ToIntPtr(GCHandle.Alloc(original.Target));
        return c;
    }

    /// <summary>
    /// Stores a new handle to completion in c without freeing any handle already there.
    /// </summary>
    internal static unsafe UnlockCompletionSlot* AllocUnlockHandle(UnlockCompletionSlot* c, TaskCompletionSource<ralveria.Result<ralveria.ShareLinkUnlockResult>> completion)
    {
        *(long*)c = (long)GCHandle.ToIntPtr(GCHandle.Alloc(completion));
        return c;
    }

    internal static unsafe Djinni.detail.ShareLinkUnlockResultPointer* GetUnlockPointerRef(StdLib.UnlockPointerBase* c)
    {
        return *(Djinni.detail.ShareLinkUnlockResultPointer**)c;
    }

    internal static unsafe void AssignUnlockPointerStorage(StdLib.UnlockPointerHolder* c, StdLib.UnlockPointerHolder* other)
    {
        // Assigns unlock pointer storage through aatk on the base views of both holders.
        aatk((StdLib.UnlockPointerBase*)c, (StdLib.UnlockPointerBase*)other);
    }

    /// <summary>
    /// Has an empty body, so the unlock deleter is left untouched.
    /// </summary>
    internal static unsafe void ReleaseUnlockDeleter(Djinni.detail.ShareLinkUnlockDeleter* c)
    {
    }

    /// <summary>
    /// Copies the raw pointer from *pointer into c. The tag is ignored, and the source pointer is
    /// not cleared.
    /// </summary>
    internal static unsafe StdLib.StdRecord11* ConstructUnlockNullopt(StdLib.StdRecord11* c, StdLib._Zero_then_variadic_args_t tag, Djinni.detail.DetailSlot24Part11** pointer)
    {
        *(long*)c = *(long*)pointer;
        return c;
    }

    /// <summary>
    /// Replaces *value with *newValue and returns the old unlock box pointer.
    /// </summary>
    internal static unsafe Djinni.detail.DetailSlot24Part11* ExchangeUnlockBox(Djinni.detail.DetailSlot24Part11** value, void** newValue)
    {
        Djinni.detail.DetailSlot24Part11* old = *value;
        *value = (Djinni.detail.DetailSlot24Part11*)*newValue;
        return old;
    }

    /// <summary>
    /// Replaces the stored unlock deleter and returns the previous one.
    /// </summary>
    internal static unsafe Djinni.detail.ShareLinkUnlockDeleter* ExchangeUnlockDeleter(Djinni.detail.ShareLinkUnlockDeleter** value, Djinni.detail.ShareLinkUnlockDeleter** newValue)
    {
        Djinni.detail.ShareLinkUnlockDeleter* old = *value;
        *value = *newValue;
        return old;
    }

    internal static unsafe Tl.detail.UnlockStorage* ForwardUnlockStorage(Tl.detail.UnlockStorage* arg)
    {
        return arg;
    }

    internal static unsafe Tl.ExpectedValue* AsUnlockValue(Tl.detail.UnlockValueStorage* c)
    {
        return (Tl.ExpectedValue*)c;
    }

    /// <summary>
    /// Views the unlock expected as the error type at offset zero. Which alternative is active is
    /// not checked.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Error* AsUnlockErrorPtr(Tl.UnlockExpected* c)
    {
        return (melranex.locker.bindings.Error*)c;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part11** ForwardUnlockBoxRef(Djinni.detail.DetailSlot24Part11** arg)
    {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkUnlockResult* ForwardShareLinkUnlockResult(melranex.locker.bindings.ShareLinkUnlockResult* value)
    {
        return value;
    }

    internal static unsafe Tl.detail.UnlockStorage* ForwardUnlockStorageRef(Tl.detail.UnlockStorage* arg)
    {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkUnlockResult* AsShareLinkUnlockResult(Tl.UnlockExpected* c)
    {
        return (melranex.locker.bindings.ShareLinkUnlockResult*)c;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkUnlockResult* ForwardShareLinkUnlockResultRef(melranex.locker.bindings.ShareLinkUnlockResult* arg)
    {
        return arg;
    }

    /// <summary>
    /// Swaps the two unlock result pointers through a temporary.
    /// </summary>
    internal static unsafe void SwapUnlockPointers(Djinni.detail.ShareLinkUnlockResultPointer** left, Djinni.detail.ShareLinkUnlockResultPointer** right)
    {
        Djinni.detail.ShareLinkUnlockResultPointer* temp = *left;
        *left = *right;
        *right = temp;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkUnlockResult* AsUnlockShareLinkResult(Tl.detail.UnlockValueStorage* c)
    {
        return (melranex.locker.bindings.ShareLinkUnlockResult*)c;
    }

    internal static unsafe Tl.ExpectedValue* AsUnlockValueStorage(Tl.UnlockExpected* c)
    {
        return (Tl.ExpectedValue*)c;
    }

    internal static unsafe StdLib.UnlockExpectedHolder* ForwardUnlockOptionalRef(StdLib.UnlockExpectedHolder* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.ShareLinkUnlockResultPointer** ForwardUnlockPointerRef(Djinni.detail.ShareLinkUnlockResultPointer** arg)
    {
        return arg;
    }

    internal static unsafe Tl.UnlockExpected* AsUnlockExpected(StdLib.UnlockExpectedHolder* c)
    {
        return (Tl.UnlockExpected*)c;
    }

    internal static unsafe Tl.UnlockExpected* ForwardUnlockExpected(Tl.UnlockExpected* arg)
    {
        return arg;
    }

    /// <summary>
    /// Assigns through aasc without returning anything. EmplaceUnlockExpected calls the same helper
    /// and returns the location.
    /// </summary>
    internal static unsafe void AssignUnlockExpected(Tl.UnlockExpected* target, Tl.UnlockExpected* source)
    {
        aasc((Tl.detail.UnlockStorage*)target, (Tl.detail.UnlockStorage*)source);
    }

    internal static unsafe Tl.UnlockExpected* ForwardUnlockExpectedRef(Tl.UnlockExpected* value)
    {
        return value;
    }

    /// <summary>
    /// Writes source into location through aasc, then returns location so callers get the address
    /// of the placed expected.
    /// </summary>
    internal static unsafe Tl.UnlockExpected* EmplaceUnlockExpected(Tl.UnlockExpected* location, Tl.UnlockExpected* source)
    {
        aasc((Tl.detail.UnlockStorage*)location, (Tl.detail.UnlockStorage*)source);
        return location;
    }
}
