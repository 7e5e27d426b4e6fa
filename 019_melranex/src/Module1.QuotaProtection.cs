/*
 * Bridges native-side records and managed objects by storing GCHandle values as raw 64-bit
 * integers in native memory slots. Progress listeners and TaskCompletionSource objects for
 * Protection and Quota results are each pinned behind a handle: Init methods allocate one, Get
 * methods read the slot back into the object, and Free methods release it and zero the slot.
 * Completion works as a sequence: create a task source in a slot, hand out its Task, then convert
 * a native result and call SetResult once. The remaining helpers exchange, swap, move or release
 * raw pointers, test a slot for zero, reinterpret one pointer type as another, or forward
 * assignment to helpers declared elsewhere.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

internal partial class Module1 {
    /// <summary>
    /// Declared extern with no managed body, so its implementation lives outside this class. The
    /// two destroy helpers below call it with the object address and a size of 32 after running
    /// their destructor step.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, UInt64 p1);
    /// <summary>
    /// Exchange: saves the current pointer, overwrites it with the new one, and returns the saved
    /// value. The new value is read through a void pointer and cast, so any pointer type can be
    /// passed. For example, if *_Val is A and *_New_val is B, *_Val becomes B and A is returned.
    /// </summary>
    internal static unsafe Djinni.detail.DetailSlot24Part06* ExchangeCoaPointer(Djinni.detail.DetailSlot24Part06** _Val, void** _New_val) {
        Djinni.detail.DetailSlot24Part06* c = *_Val;
        *_Val = (Djinni.detail.DetailSlot24Part06*)*_New_val;
        return c;
    }
    /// <summary>
    /// Same exchange as above, but both sides are already typed, so no cast is needed; *_New_val
    /// itself is left unchanged.
    /// </summary>
    internal static unsafe Djinni.detail.coo* ExchangeCooPointer(Djinni.detail.coo** _Val, Djinni.detail.coo** _New_val) {
        Djinni.detail.coo* c = *_Val;
        *_Val = *_New_val;
        return c;
    }
    /// <summary>
    /// Returns its argument unchanged; no memory is read or written.
    /// </summary>
    internal static unsafe Tl.detail.cns* PassThroughCns(Tl.detail.cns* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Reinterprets the pointer without converting any data, so the result addresses the same bytes
    /// as c.
    /// </summary>
    internal static unsafe Tl.ExpectedValue* CastToZi(Tl.detail.cnu* c) {
        return (Tl.ExpectedValue*)c;
    }
    /// <summary>
    /// Calls yks on the same memory viewed as a cop and returns the original pointer; the nullopt_t
    /// argument is never read.
    /// </summary>
    internal static unsafe StdLib.coe* ResetOptionalToNullopt(StdLib.coe* c, StdLib.nullopt_t A_0) {
        yks((StdLib.cop*)c);
        return c;
    }
    /// <summary>
    /// Reinterpret cast only; the caller must already know the storage holds an Error.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Error* CastToBindingsError(Tl.cni* c) {
        return (melranex.locker.bindings.Error*)c;
    }
    internal static unsafe Djinni.detail.DetailSlot24Part06** PassThroughCoaPointer(Djinni.detail.DetailSlot24Part06** _Arg) {
        return _Arg;
    }
    internal static unsafe Tl.detail.cns* PassThroughCnsPointer(Tl.detail.cns* _Arg) {
        return _Arg;
    }
    internal static unsafe melranex.locker.bindings.Node* CastToBindingsNode(Tl.cni* c) {
        return (melranex.locker.bindings.Node*)c;
    }
    /// <summary>
    /// Classic three-step swap through a temporary; after the call each location holds the other's
    /// former pointer.
    /// </summary>
    internal static unsafe void SwapCnyPointers(Djinni.detail.cny** _Left, Djinni.detail.cny** _Right) {
        Djinni.detail.cny* c = *_Left;
        *_Left = *_Right;
        *_Right = c;
    }
    internal static unsafe melranex.locker.bindings.Node* CastCnuToBindingsNode(Tl.detail.cnu* c) {
        return (melranex.locker.bindings.Node*)c;
    }
    internal static unsafe Tl.ExpectedValue* CastCniToZi(Tl.cni* c) {
        return (Tl.ExpectedValue*)c;
    }
    internal static unsafe StdLib.coj* PassThroughCoj(StdLib.coj* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.detail.cny** PassThroughCnyPointer(Djinni.detail.cny** _Arg) {
        return _Arg;
    }
    internal static unsafe Tl.cni* CastCojToCni(StdLib.coj* c) {
        return (Tl.cni*)c;
    }
    internal static unsafe Tl.cni* PassThroughCni(Tl.cni* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Forwards to yjc with both operands reinterpreted as cns; the destination comes first and
    /// nothing is returned.
    /// </summary>
    internal static unsafe void AssignCni2(Tl.cni* _Obj, Tl.cni* c) {
        yjc((Tl.detail.cns*)_Obj, (Tl.detail.cns*)c);
    }
    internal static unsafe Tl.cni* PassThroughCniValue(Tl.cni* _Val) {
        return _Val;
    }
    /// <summary>
    /// Same forwarding as AssignCni2, but returns the destination so the call can be chained.
    /// </summary>
    internal static unsafe Tl.cni* AssignCniAndReturn(Tl.cni* _Location, Tl.cni* c) {
        yjc((Tl.detail.cns*)_Location, (Tl.detail.cns*)c);
        return _Location;
    }
    /// <summary>
    /// Placement-new form: no memory is allocated and the size is ignored; the caller's address is
    /// returned as is. The overloads differ only in the tag type used to select them.
    /// </summary>
    internal static unsafe void* PlacementNew(UInt64 __unnamed000, void* _Where, cj.__clr_placement_new_t __unnamed002) {
        return _Where;
    }
    internal static unsafe void* PlacementNew(UInt64 __unnamed000, void* _Where, cf.__clr_placement_new_t __unnamed002) {
        return _Where;
    }
    internal static unsafe void* PlacementNew(UInt64 __unnamed000, void* _Where, ci.__clr_placement_new_t __unnamed002) {
        return _Where;
    }
    /// <summary>
    /// Matching placement delete with an empty body, so memory passed here is never released.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1, ci.__clr_placement_new_t A_2) {
    }
    /// <summary>
    /// The listener slot has the same layout as a cpr slot, so freeing it goes through
    /// FreeGcHandle, which also zeroes it.
    /// </summary>
    internal static unsafe void FreeProgressListenerHandle(Djinni.cpl* c) {
        FreeGcHandle((cpr*)c);
    }
    /// <summary>
    /// Empty body: releasing this pointer through this method has no effect.
    /// </summary>
    internal static unsafe void NoOpProgressListenerRelease(melranex.locker.bindings.ProgressListener* c) {
    }
    /// <summary>
    /// Copy-initialises the slot c from A_0. It allocates a second, independent handle to the same
    /// listener, so each slot must be freed on its own.
    /// </summary>
    internal static unsafe Djinni.cpl* InitProgressListenerHandle(Djinni.cpl* c, Djinni.cpl* A_0) {
        InitGcHandle((cpr*)c, (cpr*)A_0);
        return c;
    }
    internal static unsafe Djinni.cpl* PassThroughCpl(Djinni.cpl* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.cpn* PassThroughCpn(StdLib.cpn* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Nonzero first 8 bytes means a value is present; a zeroed slot gives false, any other bit
    /// pattern gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasCpnValue(StdLib.cpn* c) {
        int e;
        if (*(long*)c == 0L) {
            e = 0;
        } else {
            e = 1;
        }
        return ((byte)(e)) != 0;
    }
    /// <summary>
    /// Returns the first pointer-sized field of the record as the listener pointer.
    /// </summary>
    internal static unsafe melranex.locker.bindings.ProgressListener* GetAtvHandle(StdLib.atv* c) {
        return *(melranex.locker.bindings.ProgressListener**)c;
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeGcHandle(cpr* c) {
        var e = new IntPtr(*(long*)c);
        GCHandle f = ((GCHandle)(e));
        f.Free();
        *(long*)c = 0L;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe cpr* InitGcHandle(cpr* c, cpr* r) {
        var e = new IntPtr(*(long*)r);
        IntPtr f;
        GCHandle k = ((GCHandle)(e));
        // GCHandle.Alloc with no type argument creates a Normal handle, which keeps the target
        // reachable until Free is called.
        f = ((IntPtr)(GCHandle.Alloc(k.Target)));
        *(long*)c = f.ToInt64();
        return c;
    }
    /// <summary>
    /// Looks the listener up by treating its slot as a generic handle slot.
    /// </summary>
    internal static unsafe ralveria.ProgressListener GetProgressListenerFromCpl(Djinni.cpl* c) {
        return GetProgressListenerFromHandle((cpr*)c);
    }
    /// <summary>
    /// Wraps a managed listener in a new Normal handle and writes the handle's integer value into
    /// the slot. A null listener is accepted; the handle then has a null Target.
    /// </summary>
    internal static unsafe Djinni.cpl* InitProgressListenerHandle(Djinni.cpl* c, ralveria.ProgressListener @ref) {
        var e = ((IntPtr)(GCHandle.Alloc(@ref)));
        *(long*)c = e.ToInt64();
        return c;
    }
    internal static double PassThroughDouble(double x) {
        return x;
    }
    /// <summary>
    /// Same zero test as HasCpnValue, applied to an ov record.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasOvValue(StdLib.ov* c) {
        int e;
        if (*(long*)c == 0L) {
            e = 0;
        } else {
            e = 1;
        }
        return ((byte)(e)) != 0;
    }
    internal static unsafe Djinni.cpl* PassThroughCplPointer(Djinni.cpl* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Same lookup as GetProgressListenerFromCpl, reached through a differently named parameter.
    /// </summary>
    internal static unsafe ralveria.ProgressListener GetProgressListenerFromPtr(Djinni.cpl* ptr) {
        return GetProgressListenerFromHandle((cpr*)ptr);
    }
    /// <summary>
    /// Reads the first pointer-sized field of the record as the proxy pointer.
    /// </summary>
    internal static unsafe ralveria.ProgressListenerCsProxy* GetProgressListenerProxyPointer(StdLib.cpt* c) {
        return *(ralveria.ProgressListenerCsProxy**)c;
    }
    [System.Security.SecuritySafeCritical]
    internal static unsafe ralveria.ProgressListener GetProgressListenerFromHandle(cpr* c) {
        var e = new IntPtr(*(long*)c);
        GCHandle f = ((GCHandle)(e));
        return (ralveria.ProgressListener)f.Target;
    }
    internal static unsafe cpr* InitGcHandle(cpr* c, ralveria.ProgressListener t) {
        var e = ((IntPtr)(GCHandle.Alloc(t)));
        *(long*)c = e.ToInt64();
        return c;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasProgressListenerHandle(Djinni.cpl* c) {
        int e;
        if (GetProgressListenerFromHandle((cpr*)c) == null) {
            e = 0;
        } else {
            e = 1;
        }
        return ((byte)(e)) != 0;
    }
    internal static unsafe a.pb* PassThroughPb(a.pb* _Arg) {
        return _Arg;
    }
    internal static unsafe ralveria.ProgressListenerCsProxy* PassThroughProgressListenerProxy(ralveria.ProgressListenerCsProxy* _Val) {
        return _Val;
    }
    /// <summary>
    /// Forwards to yle and discards its result; AssignProgressListenerProxyAndReturn returns it
    /// instead.
    /// </summary>
    internal static unsafe void AssignProgressListenerProxy(ralveria.ProgressListenerCsProxy* _Obj, Djinni.DjinniHandle* c) {
        yle(_Obj, c);
    }
    internal static unsafe ralveria.ProgressListenerCsProxy* AssignProgressListenerProxyAndReturn(ralveria.ProgressListenerCsProxy* _Location, Djinni.DjinniHandle* c) {
        return yle(_Location, c);
    }
    internal static unsafe void* PlacementNew(UInt64 __unnamed000, void* _Where, ca.__clr_placement_new_t __unnamed002) {
        return _Where;
    }
    internal static unsafe void* PlacementNew(UInt64 __unnamed000, void* _Where, cn.__clr_placement_new_t __unnamed002) {
        return _Where;
    }
    /// <summary>
    /// Reads the first pointer-sized field of the record as the transaction pointer.
    /// </summary>
    internal static unsafe melranex.locker.bindings.ProtectionTransaction* GetProtectionTransactionHandle(StdLib.avo* c) {
        return *(melranex.locker.bindings.ProtectionTransaction**)c;
    }
    internal static unsafe Djinni.cqq* PassThroughCqq(Djinni.cqq* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.avo* PassThroughAvo(StdLib.avo* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Builds the managed proxy by delegating to yoy with the native reference.
    /// </summary>
    internal static unsafe ralveria.ProtectionTransactionCppProxy WrapProtectionTransaction(StdLib.avo* cppRef) {
        return yoy(cppRef);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasCqvValue(Djinni.Layout80.Slot16Part80* c) {
        return yqa(*(long*)c);
    }
    /// <summary>
    /// Creates a handle from the promise with CreateCqxHandle, then copies it into c with
    /// InitCrpHandle. That copy allocates a separate handle to the same task source, so c owns its
    /// own handle.
    /// </summary>
    internal static unsafe Djinni.Layout24.Slot8Part24* InitProtectionPromiseHandle(Djinni.Layout24.Slot8Part24* c, Djinni.cqx* __promise_cs) {
        crp* e = (crp*)CreateCqxHandle(__promise_cs);
        InitCrpHandle((crp*)c, e);
        return c;
    }
    /// <summary>
    /// Copy form: c receives a fresh handle to the same Target as A_0.
    /// </summary>
    internal static unsafe Djinni.Layout24.Slot8Part24* InitProtectionPromiseHandle(Djinni.Layout24.Slot8Part24* c, Djinni.Layout24.Slot8Part24* A_0) {
        InitCrpHandle((crp*)c, (crp*)A_0);
        return c;
    }
    /// <summary>
    /// Zero test on the first 8 bytes of the transaction reference.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasAvoValue(StdLib.avo* c) {
        int e;
        if (*(long*)c == 0L) {
            e = 0;
        } else {
            e = 1;
        }
        return ((byte)(e)) != 0;
    }
    /// <summary>
    /// Both free helpers reinterpret their slot as crp and release it through FreeCrpHandle, which
    /// also zeroes the slot.
    /// </summary>
    internal static unsafe void FreeCrpFromCqx(Djinni.cqx* c) {
        FreeCrpHandle((crp*)c);
    }
    internal static unsafe void FreeCrpFromCqt(Djinni.Layout24.Slot8Part24* c) {
        FreeCrpHandle((crp*)c);
    }
    /// <summary>
    /// Runs yqc first, then calls delete with size 32 only if bit 0 of flags is set. For example,
    /// flags 1 destroys and frees, flags 0 only destroys, and flags 2 also only destroys, since no
    /// other bit is tested. The returned address may already be freed and must not be used to read
    /// the object.
    /// </summary>
    internal static unsafe void* DestroyCqkWithOptionalFree(Djinni.pi.cqk* c, UInt32 flags) {
        yqc(c);
        if (((flags & 1) != 0)) {
            delete((void*)c, 32);
        }
        return (void*)c;
    }
    internal static unsafe StdLib.avo* PassThroughAvoPointer(StdLib.avo* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.cqx* PassThroughCqx(Djinni.cqx* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Reads the first pointer-sized field of the record as a crj pointer.
    /// </summary>
    internal static unsafe Djinni.detail.crj* GetCrjFromCqw(StdLib.cqw* c) {
        return *(Djinni.detail.crj**)c;
    }
    internal static unsafe Djinni.Layout24.Slot8Part24* PassThroughCqt(Djinni.Layout24.Slot8Part24* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.cqw* PassThroughCqwPointer(StdLib.cqw* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fe.__l2.cqy* PassThroughCqy(Djinni.fe.__l2.cqy* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.fe.__l2.cqy* PassThroughCqyAlt(Djinni.fe.__l2.cqy* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Move assignment: takes the pointer out of _Right and zeroes _Right before handing the
    /// pointer to yrh, so the source no longer refers to it. For example, if _Right holds P, then
    /// afterwards _Right holds 0 and c has received P.
    /// </summary>
    internal static unsafe StdLib.crk* MoveAssignCrk(StdLib.crk* c, StdLib.StdRecord60* _Right) {
        Djinni.detail.DetailSlot24Part28* e = *(Djinni.detail.DetailSlot24Part28**)_Right;
        *(long*)_Right = 0L;
        yrh(c, (Djinni.detail.csa*)e);
        return c;
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeCrpHandle(crp* c) {
        var e = new IntPtr(*(long*)c);
        GCHandle f = ((GCHandle)(e));
        f.Free();
        *(long*)c = 0L;
    }
    /// <summary>
    /// Returns the Task of the task source held in the slot; awaiting it waits for
    /// SetResultOnTaskSource.
    /// </summary>
    internal static unsafe Task<ralveria.Result<ralveria.Protection>> GetResultTaskFromCqx(Djinni.cqx* c) {
        return GetTaskSourceFromCrp((crp*)c).Task;
    }
    /// <summary>
    /// Converts the native result with yro and completes the task source.
    /// TaskCompletionSource.SetResult throws InvalidOperationException if the task has already
    /// completed, so this must run at most once per source.
    /// </summary>
    internal static unsafe void SetResultOnTaskSource(Djinni.cqx* c, Tl.cqu* cpp) {
        TaskCompletionSource<ralveria.Result<ralveria.Protection>> f = GetTaskSourceFromCrp((crp*)c);
        ralveria.Result<ralveria.Protection> e = yro(cpp);
        f.SetResult(e);
    }
    /// <summary>
    /// Copy form: the new slot holds its own handle to the same task source.
    /// </summary>
    internal static unsafe Djinni.cqx* InitProtectionTaskSource(Djinni.cqx* c, Djinni.cqx* ctcs) {
        InitCrpHandle((crp*)c, (crp*)ctcs);
        return c;
    }
    /// <summary>
    /// Allocates a new task source behind a Normal handle. RunContinuationsAsynchronously makes
    /// SetResult schedule awaiting code rather than running it inline on the completing thread.
    /// </summary>
    internal static unsafe Djinni.cqx* InitProtectionTaskSource(Djinni.cqx* c) {
        var e = ((IntPtr)(GCHandle.Alloc(new TaskCompletionSource<ralveria.Result<ralveria.Protection>>(TaskCreationOptions.RunContinuationsAsynchronously))));
        *(long*)c = e.ToInt64();
        return c;
    }
    /// <summary>
    /// Zero test on the first 8 bytes of the cqw record.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasCqwValue(StdLib.cqw* c) {
        int e;
        if (*(long*)c == 0L) {
            e = 0;
        } else {
            e = 1;
        }
        return ((byte)(e)) != 0;
    }
    /// <summary>
    /// Reads the first pointer-sized field of the record as the transaction pointer.
    /// </summary>
    internal static unsafe melranex.locker.bindings.ProtectionTransaction* GetProtectionTransactionFromAwi(StdLib.awi* c) {
        return *(melranex.locker.bindings.ProtectionTransaction**)c;
    }
    /// <summary>
    /// AssignCqu, AssignCrb and AssignCrc all forward to yrj with both operands reinterpreted as
    /// crd, then return the destination.
    /// </summary>
    internal static unsafe Tl.cqu* AssignCqu(Tl.cqu* c, Tl.cqu* rhs) {
        yrj((Tl.detail.crd*)c, (Tl.detail.crd*)rhs);
        return c;
    }
    internal static unsafe Tl.detail.crb* AssignCrb(Tl.detail.crb* c, Tl.detail.crb* rhs) {
        yrj((Tl.detail.crd*)c, (Tl.detail.crd*)rhs);
        return c;
    }
    internal static unsafe Tl.detail.crc* AssignCrc(Tl.detail.crc* c, Tl.detail.crc* rhs) {
        yrj((Tl.detail.crd*)c, (Tl.detail.crd*)rhs);
        return c;
    }
    /// <summary>
    /// Returns c unchanged; A_0 is not read.
    /// </summary>
    internal static unsafe StdLib.crw* ReturnStdCrw(StdLib.crw* c, StdLib.crx* A_0) {
        return c;
    }
    internal static unsafe a.cqm* PassThroughCqm(a.cqm* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Overwrites the first field with _Ptr without reading or releasing the pointer that was there
    /// before.
    /// </summary>
    internal static unsafe StdLib.StdRecord60* AssignCqzFromPtr(StdLib.StdRecord60* c, Djinni.detail.DetailSlot24Part28* _Ptr) {
        *(Djinni.detail.DetailSlot24Part28**)c = _Ptr;
        return c;
    }
    internal static unsafe StdLib.crx* PassThroughCrx(StdLib.crx* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Forwards to yqw with both records viewed as OpaqueBlock64_128 and returns the destination.
    /// </summary>
    internal static unsafe StdLib.crq* AssignCrq(StdLib.crq* c, StdLib.crq* A_0) {
        yqw((StdLib.OpaqueBlock64_128*)c, (StdLib.OpaqueBlock64_128*)A_0);
        return c;
    }
    internal static unsafe Tl.cqu* PassThroughCquValue(Tl.cqu* _Arg) {
        return _Arg;
    }
    internal static unsafe crp* PassThroughCrp(crp* _Arg) {
        return _Arg;
    }
    internal static unsafe melranex.locker.bindings.ProtectionTransaction* GetProtectionTransactionFromPtr(StdLib.avo* ptr) {
        return *(melranex.locker.bindings.ProtectionTransaction**)ptr;
    }
    internal static unsafe StdLib.crx* CastCryToCrx(StdLib.StdRecord28* c) {
        return (StdLib.crx*)c;
    }
    /// <summary>
    /// Release: returns the stored pointer and zeroes the slot, so the caller now holds the only
    /// reference. For example, a slot holding P returns P and afterwards reads 0.
    /// </summary>
    internal static unsafe Djinni.detail.DetailSlot24Part28* ReleaseCqzValue(StdLib.StdRecord60* c) {
        Djinni.detail.DetailSlot24Part28* e = *(Djinni.detail.DetailSlot24Part28**)c;
        *(long*)c = 0L;
        return e;
    }
    internal static unsafe StdLib.crw* CastCrzToCrw(StdLib.crz* c) {
        return (StdLib.crw*)c;
    }
    [System.Security.SecuritySafeCritical]
    internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.Protection>> GetTaskSourceFromCrp(crp* c) {
        var e = new IntPtr(*(long*)c);
        GCHandle f = ((GCHandle)(e));
        return (TaskCompletionSource<ralveria.Result<ralveria.Protection>>)f.Target;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe crp* InitCrpHandle(crp* c, crp* r) {
        var e = new IntPtr(*(long*)r);
        IntPtr f;
        GCHandle k = ((GCHandle)(e));
        f = ((IntPtr)(GCHandle.Alloc(k.Target)));
        *(long*)c = f.ToInt64();
        return c;
    }
    /// <summary>
    /// Allocates a Normal handle to the given task source and stores its integer value in c.
    /// </summary>
    internal static unsafe crp* InitCrpHandle(crp* c, TaskCompletionSource<ralveria.Result<ralveria.Protection>> t) {
        var e = ((IntPtr)(GCHandle.Alloc(t)));
        *(long*)c = e.ToInt64();
        return c;
    }
    /// <summary>
    /// Reads the first pointer-sized field of the record as a crj pointer.
    /// </summary>
    internal static unsafe Djinni.detail.crj* GetCrjFromCra(StdLib.cra* c) {
        return *(Djinni.detail.crj**)c;
    }
    /// <summary>
    /// Forwards to yss with both records reinterpreted as cra; nothing is returned.
    /// </summary>
    internal static unsafe void AssignCqwFromOther(StdLib.cqw* c, StdLib.cqw* _Other) {
        yss((StdLib.cra*)c, (StdLib.cra*)_Other);
    }
    /// <summary>
    /// Empty body: releasing a csa pointer here has no effect.
    /// </summary>
    internal static unsafe void NoOpCsaRelease(Djinni.detail.csa* c) {
    }
    /// <summary>
    /// The tag argument only selects this overload; the 8 bytes at e are copied into the first
    /// field of c.
    /// </summary>
    internal static unsafe StdLib.StdRecord28* ZeroThenInitCry(StdLib.StdRecord28* c, StdLib._Zero_then_variadic_args_t __unnamed000, Djinni.detail.DetailSlot24Part28** e) {
        *(long*)c = *(long*)e;
        return c;
    }
    /// <summary>
    /// Exchange for this pointer type: returns the old value after storing the new one, read
    /// through void**.
    /// </summary>
    internal static unsafe Djinni.detail.DetailSlot24Part28* ExchangeCrlPointer(Djinni.detail.DetailSlot24Part28** _Val, void** _New_val) {
        Djinni.detail.DetailSlot24Part28* c = *_Val;
        *_Val = (Djinni.detail.DetailSlot24Part28*)*_New_val;
        return c;
    }
    /// <summary>
    /// Typed exchange: returns the old pointer and leaves *_New_val as it was.
    /// </summary>
    internal static unsafe Djinni.detail.csa* ExchangeCsaPointer(Djinni.detail.csa** _Val, Djinni.detail.csa** _New_val) {
        Djinni.detail.csa* c = *_Val;
        *_Val = *_New_val;
        return c;
    }
    internal static unsafe Tl.detail.crd* PassThroughCrd(Tl.detail.crd* _Arg) {
        return _Arg;
    }
    internal static unsafe Tl.ExpectedValue* CastCrfToZi(Tl.detail.crf* c) {
        return (Tl.ExpectedValue*)c;
    }
    /// <summary>
    /// Explicit cast from the binding Protection to ralveria.Protection.
    /// </summary>
    internal static ralveria.Protection ConvertToProtection(melranex.locker.bindings.Protection e) {
        return (ralveria.Protection)e;
    }
    /// <summary>
    /// Reinterpret cast; the caller must already know the storage holds an Error.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Error* CastCquToBindingsError(Tl.cqu* c) {
        return (melranex.locker.bindings.Error*)c;
    }
    internal static unsafe Djinni.detail.DetailSlot24Part28** PassThroughCrlPointer(Djinni.detail.DetailSlot24Part28** _Arg) {
        return _Arg;
    }
    internal static unsafe melranex.locker.bindings.Protection* PassThroughProtectionPointer(melranex.locker.bindings.Protection* _Val) {
        return _Val;
    }
    internal static unsafe Tl.detail.crd* PassThroughCrdValue(Tl.detail.crd* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// The same cqu storage can be viewed as Protection or as Error; nothing here checks which one
    /// it holds.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Protection* CastCquToProtection(Tl.cqu* c) {
        return (melranex.locker.bindings.Protection*)c;
    }
    internal static unsafe melranex.locker.bindings.Protection* PassThroughProtectionValue(melranex.locker.bindings.Protection* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Swaps two crj pointers through a temporary.
    /// </summary>
    internal static unsafe void SwapCrjPointers(Djinni.detail.crj** _Left, Djinni.detail.crj** _Right) {
        Djinni.detail.crj* c = *_Left;
        *_Left = *_Right;
        *_Right = c;
    }
    internal static unsafe melranex.locker.bindings.Protection* CastCrfToProtection(Tl.detail.crf* c) {
        return (melranex.locker.bindings.Protection*)c;
    }
    internal static unsafe Tl.ExpectedValue* CastCquToZi(Tl.cqu* c) {
        return (Tl.ExpectedValue*)c;
    }
    internal static unsafe StdLib.crv* PassThroughCrv(StdLib.crv* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.detail.crj** PassThroughCrjPointer(Djinni.detail.crj** _Arg) {
        return _Arg;
    }
    internal static unsafe Tl.cqu* CastCrvToCqu(StdLib.crv* c) {
        return (Tl.cqu*)c;
    }
    internal static unsafe Tl.cqu* PassThroughCquPointer(Tl.cqu* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Forwards to yrj like AssignCquAndReturn, but does not return the destination.
    /// </summary>
    internal static unsafe void AssignCquFromCrd(Tl.cqu* _Obj, Tl.cqu* c) {
        yrj((Tl.detail.crd*)_Obj, (Tl.detail.crd*)c);
    }
    internal static unsafe Tl.cqu* PassThroughCquValueAlt(Tl.cqu* _Val) {
        return _Val;
    }
    internal static unsafe Tl.cqu* AssignCquAndReturn(Tl.cqu* _Location, Tl.cqu* c) {
        yrj((Tl.detail.crd*)_Location, (Tl.detail.crd*)c);
        return _Location;
    }
    /// <summary>
    /// Placement form: returns _Where and allocates nothing.
    /// </summary>
    internal static unsafe void* PlacementNew(UInt64 __unnamed000, void* _Where, du.__clr_placement_new_t __unnamed002) {
        return _Where;
    }
    internal static unsafe void* PlacementNew(UInt64 __unnamed000, void* _Where, dj.__clr_placement_new_t __unnamed002) {
        return _Where;
    }
    /// <summary>
    /// Reads the first pointer-sized field of the record as the quota transaction pointer.
    /// </summary>
    internal static unsafe melranex.locker.bindings.QuotaTransaction* GetQuotaTransactionHandle(StdLib.ctf* c) {
        return *(melranex.locker.bindings.QuotaTransaction**)c;
    }
    internal static unsafe Djinni.ctl* PassThroughCtl(Djinni.ctl* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.ctf* PassThroughCtf(StdLib.ctf* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Builds the managed quota proxy by delegating to yvf.
    /// </summary>
    internal static unsafe ralveria.QuotaTransactionCppProxy WrapQuotaTransaction(StdLib.ctf* cppRef) {
        return yvf(cppRef);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasHsValue(Djinni.Layout59.Slot16Part59* c) {
        return ywh(*(long*)c);
    }
    /// <summary>
    /// Quota counterpart of InitProtectionPromiseHandle: it creates a handle with CreateCtsHandle,
    /// then copies it into c as a separate handle to the same Target.
    /// </summary>
    internal static unsafe Djinni.Layout42.Slot8Part42* InitQuotaPromiseHandle(Djinni.Layout42.Slot8Part42* c, Djinni.cts* __promise_cs) {
        cul* e = (cul*)CreateCtsHandle(__promise_cs);
        InitCulHandle((cul*)c, e);
        return c;
    }
    internal static unsafe Djinni.Layout42.Slot8Part42* InitQuotaPromiseHandle(Djinni.Layout42.Slot8Part42* c, Djinni.Layout42.Slot8Part42* A_0) {
        InitCulHandle((cul*)c, (cul*)A_0);
        return c;
    }
    /// <summary>
    /// Zero test on the first 8 bytes of the quota transaction reference.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasCtfValue(StdLib.ctf* c) {
        int e;
        if (*(long*)c == 0L) {
            e = 0;
        } else {
            e = 1;
        }
        return ((byte)(e)) != 0;
    }
    /// <summary>
    /// Both quota free helpers reinterpret their slot as cul and release it through FreeCulHandle.
    /// </summary>
    internal static unsafe void FreeCulFromCts(Djinni.cts* c) {
        FreeCulHandle((cul*)c);
    }
    internal static unsafe void FreeCulFromCto(Djinni.Layout42.Slot8Part42* c) {
        FreeCulHandle((cul*)c);
    }
    /// <summary>
    /// Runs ywk, then frees 32 bytes only when bit 0 of flags is set; flags 3 frees, flags 2 does
    /// not.
    /// </summary>
    internal static unsafe void* DestroyCtgWithOptionalFree(Djinni.pi.ctg* c, UInt32 flags) {
        ywk(c);
        if (((flags & 1) != 0)) {
            delete((void*)c, 32);
        }
        return (void*)c;
    }
    internal static unsafe StdLib.ctf* PassThroughCtf2(StdLib.ctf* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.cts* PassThroughCts(Djinni.cts* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Reads the first pointer-sized field of the record as a cuf pointer.
    /// </summary>
    internal static unsafe Djinni.detail.cuf* GetCufFromCtr(StdLib.ctr* c) {
        return *(Djinni.detail.cuf**)c;
    }
    internal static unsafe Djinni.Layout42.Slot8Part42* PassThroughCto(Djinni.Layout42.Slot8Part42* _Arg) {
        return _Arg;
    }
    internal static unsafe StdLib.ctr* PassThroughCtr(StdLib.ctr* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.Layout10.Slot16Part10* PassThroughCttFirst(Djinni.Layout10.Slot16Part10* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.Layout10.Slot16Part10* PassThroughCttSecond(Djinni.Layout10.Slot16Part10* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Quota move assignment: reads the pointer, zeroes _Right, then passes the pointer to yxp, in
    /// that order.
    /// </summary>
    internal static unsafe StdLib.cug* MoveAssignCug(StdLib.cug* c, StdLib.StdRecord39* _Right) {
        Djinni.detail.DetailSlot24Part07* e = *(Djinni.detail.DetailSlot24Part07**)_Right;
        *(long*)_Right = 0L;
        yxp(c, (Djinni.detail.cuw*)e);
        return c;
    }
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeCulHandle(cul* c) {
        var e = new IntPtr(*(long*)c);
        GCHandle f = ((GCHandle)(e));
        f.Free();
        *(long*)c = 0L;
    }
    /// <summary>
    /// The Task completes when SetQuotaResultOnTaskSource runs for the same slot.
    /// </summary>
    internal static unsafe Task<ralveria.Result<ralveria.Quota>> GetQuotaResultTask(Djinni.cts* c) {
        return GetQuotaTaskSource((cul*)c).Task;
    }
    /// <summary>
    /// Converts the native result with yxw before completing; a second completion of the same
    /// source throws InvalidOperationException.
    /// </summary>
    internal static unsafe void SetQuotaResultOnTaskSource(Djinni.cts* c, Tl.ctp* cpp) {
        TaskCompletionSource<ralveria.Result<ralveria.Quota>> f = GetQuotaTaskSource((cul*)c);
        ralveria.Result<ralveria.Quota> e = yxw(cpp);
        f.SetResult(e);
    }
    /// <summary>
    /// Copy form: a new handle is allocated to the same task source.
    /// </summary>
    internal static unsafe Djinni.cts* InitQuotaTaskSource(Djinni.cts* c, Djinni.cts* ctcs) {
        InitCulHandle((cul*)c, (cul*)ctcs);
        return c;
    }
    /// <summary>
    /// Creates the quota task source with asynchronous continuations and stores its handle's
    /// integer value in c.
    /// </summary>
    internal static unsafe Djinni.cts* InitQuotaTaskSource(Djinni.cts* c) {
        var e = ((IntPtr)(GCHandle.Alloc(new TaskCompletionSource<ralveria.Result<ralveria.Quota>>(TaskCreationOptions.RunContinuationsAsynchronously))));
        *(long*)c = e.ToInt64();
        return c;
    }
    /// <summary>
    /// Zero test on the first 8 bytes of the ctr record.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasCtrValue(StdLib.ctr* c) {
        int e;
        if (*(long*)c == 0L) {
            e = 0;
        } else {
            e = 1;
        }
        return ((byte)(e)) != 0;
    }
    /// <summary>
    /// Reads the first pointer-sized field of the record as the quota transaction pointer.
    /// </summary>
    internal static unsafe melranex.locker.bindings.QuotaTransaction* GetQuotaTransactionFromCub(StdLib.cub* c) {
        return *(melranex.locker.bindings.QuotaTransaction**)c;
    }
    /// <summary>
    /// AssignCtp, AssignCtw and AssignCtx all forward to yxr through the cty view and return the
    /// destination.
    /// </summary>
    internal static unsafe Tl.ctp* AssignCtp(Tl.ctp* c, Tl.ctp* rhs) {
        yxr((Tl.detail.cty*)c, (Tl.detail.cty*)rhs);
        return c;
    }
    internal static unsafe Tl.detail.ctw* AssignCtw(Tl.detail.ctw* c, Tl.detail.ctw* rhs) {
        yxr((Tl.detail.cty*)c, (Tl.detail.cty*)rhs);
        return c;
    }
    internal static unsafe Tl.detail.ctx* AssignCtx(Tl.detail.ctx* c, Tl.detail.ctx* rhs) {
        yxr((Tl.detail.cty*)c, (Tl.detail.cty*)rhs);
        return c;
    }
    /// <summary>
    /// Returns c unchanged; A_0 is not read.
    /// </summary>
    internal static unsafe StdLib.cus* ReturnStdCus(StdLib.cus* c, StdLib.cut* A_0) {
        return c;
    }
    internal static unsafe a.cth* PassThroughCth(a.cth* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Stores _Ptr into the first field; any previous pointer is overwritten without being
    /// released.
    /// </summary>
    internal static unsafe StdLib.StdRecord39* AssignCtuFromPtr(StdLib.StdRecord39* c, Djinni.detail.DetailSlot24Part07* _Ptr) {
        *(Djinni.detail.DetailSlot24Part07**)c = _Ptr;
        return c;
    }
    internal static unsafe StdLib.cut* PassThroughCut(StdLib.cut* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Forwards to yxe with both records reinterpreted as cun and returns the destination.
    /// </summary>
    internal static unsafe StdLib.cum* AssignCum(StdLib.cum* c, StdLib.cum* A_0) {
        yxe((StdLib.cun*)c, (StdLib.cun*)A_0);
        return c;
    }
    internal static unsafe Tl.ctp* PassThroughCtpValue(Tl.ctp* _Arg) {
        return _Arg;
    }
    internal static unsafe cul* PassThroughCul(cul* _Arg) {
        return _Arg;
    }
    internal static unsafe melranex.locker.bindings.QuotaTransaction* GetQuotaTransactionFromPtr(StdLib.ctf* ptr) {
        return *(melranex.locker.bindings.QuotaTransaction**)ptr;
    }
    internal static unsafe StdLib.cut* CastCuuToCut(StdLib.StdRecord07* c) {
        return (StdLib.cut*)c;
    }
    /// <summary>
    /// Quota release: returns the stored pointer and writes 0 into the slot.
    /// </summary>
    internal static unsafe Djinni.detail.DetailSlot24Part07* ReleaseCtuValue(StdLib.StdRecord39* c) {
        Djinni.detail.DetailSlot24Part07* e = *(Djinni.detail.DetailSlot24Part07**)c;
        *(long*)c = 0L;
        return e;
    }
    internal static unsafe StdLib.cus* CastCuvToCus(StdLib.cuv* c) {
        return (StdLib.cus*)c;
    }
    [System.Security.SecuritySafeCritical]
    internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.Quota>> GetQuotaTaskSource(cul* c) {
        var e = new IntPtr(*(long*)c);
        GCHandle f = ((GCHandle)(e));
        return (TaskCompletionSource<ralveria.Result<ralveria.Quota>>)f.Target;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe cul* InitCulHandle(cul* c, cul* r) {
        var e = new IntPtr(*(long*)r);
        IntPtr f;
        GCHandle k = ((GCHandle)(e));
        f = ((IntPtr)(GCHandle.Alloc(k.Target)));
        *(long*)c = f.ToInt64();
        return c;
    }
    /// <summary>
    /// Allocates a Normal handle to the given quota task source and stores its integer value.
    /// </summary>
    internal static unsafe cul* InitCulHandle(cul* c, TaskCompletionSource<ralveria.Result<ralveria.Quota>> t) {
        var e = ((IntPtr)(GCHandle.Alloc(t)));
        *(long*)c = e.ToInt64();
        return c;
    }
    /// <summary>
    /// Reads the first pointer-sized field of the record as a cuf pointer.
    /// </summary>
    internal static unsafe Djinni.detail.cuf* GetCufFromCtv(StdLib.ctv* c) {
        return *(Djinni.detail.cuf**)c;
    }
    /// <summary>
    /// Forwards to yyz with both records viewed as ctv.
    /// </summary>
    internal static unsafe void AssignCtrFromOther(StdLib.ctr* c, StdLib.ctr* _Other) {
        yyz((StdLib.ctv*)c, (StdLib.ctv*)_Other);
    }
    /// <summary>
    /// Empty body: releasing a cuw pointer here has no effect.
    /// </summary>
    internal static unsafe void NoOpCuwRelease(Djinni.detail.cuw* c) {
    }
    /// <summary>
    /// Copies 8 bytes from e into the first field of c; the tag is not read.
    /// </summary>
    internal static unsafe StdLib.StdRecord07* ZeroThenInitCuu(StdLib.StdRecord07* c, StdLib._Zero_then_variadic_args_t __unnamed000, Djinni.detail.DetailSlot24Part07** e) {
        *(long*)c = *(long*)e;
        return c;
    }
    /// <summary>
    /// Exchange through void**: returns the previous pointer after storing the new one.
    /// </summary>
    internal static unsafe Djinni.detail.DetailSlot24Part07* ExchangeCuhPointer(Djinni.detail.DetailSlot24Part07** _Val, void** _New_val) {
        Djinni.detail.DetailSlot24Part07* c = *_Val;
        *_Val = (Djinni.detail.DetailSlot24Part07*)*_New_val;
        return c;
    }
    /// <summary>
    /// Typed exchange: the old cuw pointer is returned and the source is left unchanged.
    /// </summary>
    internal static unsafe Djinni.detail.cuw* ExchangeCuwPointer(Djinni.detail.cuw** _Val, Djinni.detail.cuw** _New_val) {
        Djinni.detail.cuw* c = *_Val;
        *_Val = *_New_val;
        return c;
    }
    internal static unsafe Tl.detail.cty* PassThroughCtyValue(Tl.detail.cty* _Arg) {
        return _Arg;
    }
    internal static unsafe Tl.ExpectedValue* CastCuaToZi(Tl.detail.cua* c) {
        return (Tl.ExpectedValue*)c;
    }
    internal static unsafe melranex.locker.bindings.Error* CastCtpToBindingsError(Tl.ctp* c) {
        return (melranex.locker.bindings.Error*)c;
    }
    internal static unsafe Djinni.detail.DetailSlot24Part07** PassThroughCuhPointer(Djinni.detail.DetailSlot24Part07** _Arg) {
        return _Arg;
    }
    internal static unsafe melranex.locker.bindings.Quota* PassThroughQuotaPointer(melranex.locker.bindings.Quota* _Val) {
        return _Val;
    }
    internal static unsafe Tl.detail.cty* PassThroughCtyAlt(Tl.detail.cty* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// The same ctp storage can be viewed as Quota or as Error; nothing here checks which one it
    /// holds.
    /// </summary>
    internal static unsafe melranex.locker.bindings.Quota* CastCtpToQuota(Tl.ctp* c) {
        return (melranex.locker.bindings.Quota*)c;
    }
    internal static unsafe melranex.locker.bindings.Quota* PassThroughQuotaValue(melranex.locker.bindings.Quota* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Swaps two cuf pointers through a temporary.
    /// </summary>
    internal static unsafe void SwapCufPointers(Djinni.detail.cuf** _Left, Djinni.detail.cuf** _Right) {
        Djinni.detail.cuf* c = *_Left;
        *_Left = *_Right;
        *_Right = c;
    }
    internal static unsafe melranex.locker.bindings.Quota* CastCuaToQuota(Tl.detail.cua* c) {
        return (melranex.locker.bindings.Quota*)c;
    }
    internal static unsafe Tl.ExpectedValue* CastCtpToZi(Tl.ctp* c) {
        return (Tl.ExpectedValue*)c;
    }
    internal static unsafe StdLib.cur* PassThroughCur(StdLib.cur* _Arg) {
        return _Arg;
    }
    internal static unsafe Djinni.detail.cuf** PassThroughCufPointer(Djinni.detail.cuf** _Arg) {
        return _Arg;
    }
    internal static unsafe Tl.ctp* CastCurToCtp(StdLib.cur* c) {
        return (Tl.ctp*)c;
    }
    internal static unsafe Tl.ctp* PassThroughCtpValueAlt(Tl.ctp* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Forwards to yxr like AssignCtpAndReturn, but does not return the destination.
    /// </summary>
    internal static unsafe void AssignCtpFromCty(Tl.ctp* _Obj, Tl.ctp* c) {
        yxr((Tl.detail.cty*)_Obj, (Tl.detail.cty*)c);
    }
    internal static unsafe Tl.ctp* PassThroughCtpPointer(Tl.ctp* _Val) {
        return _Val;
    }
    internal static unsafe Tl.ctp* AssignCtpAndReturn(Tl.ctp* _Location, Tl.ctp* c) {
        yxr((Tl.detail.cty*)_Location, (Tl.detail.cty*)c);
        return _Location;
    }
    /// <summary>
    /// Placement form for the cy tag: returns _Where and allocates nothing.
    /// </summary>
    internal static unsafe void* PlacementNew(UInt64 __unnamed000, void* _Where, cy.__clr_placement_new_t __unnamed002) {
        return _Where;
    }
    /// <summary>
    /// Passes the match to vkx reinterpreted as a Node pointer, so the SearchMatch is treated as
    /// having Node's layout.
    /// </summary>
    internal static unsafe void FreeSearchMatchNode(melranex.locker.bindings.SearchMatch* c) {
        vkx((melranex.locker.bindings.Node*)c);
    }
}
