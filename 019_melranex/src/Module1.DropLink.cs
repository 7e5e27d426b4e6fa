/*
 * Bridges native drop-link transaction objects to managed tasks, in two matching families, one for
 * info requests and one for unlock requests. A native promise slot keeps, in its first 8 bytes,
 * the integer value of a GCHandle to a TaskCompletionSource. Init*Promise creates the source, the
 * Init*Handle overloads copy a slot by allocating a fresh handle to the same source, Get*Task
 * hands out its Task, Set*Result converts a native result and completes it, and Free*Handle
 * releases one slot's handle. Each copy owns its own handle, so a slot is initialised once, then
 * read or completed, then freed once. The rest are destroy-then-maybe-free helpers keyed on flag
 * bit 0, pointer moves that read a field and zero it, swaps and exchanges, and casts or identity
 * helpers that read one address under another type.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;

internal partial class Module1
{
	/// <summary>
	/// Implemented in native code. The Delete* methods below pass the block size as the second
	/// argument: 32, 64 or 80 bytes. SuppressUnmanagedCodeSecurity skips the per-call security
	/// demand.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static unsafe void delete(void* p1, ulong p2);

	/// <summary>
	/// Native entry that turns a baz promise pointer into another pointer. CopyInfoSlot reads the
	/// result as a handle slot and duplicates the handle it holds.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static unsafe djinni.baz* CreateBazHandle(djinni.baz* p1);

	/// <summary>
	/// Native counterpart for bex promises, used the same way by CopyUnlockSlot.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static unsafe djinni.bex* CreateBexHandle(djinni.bex* p1);

	/// <summary>
	/// Returns its argument unchanged. The other *Pointer, *Address and *Value helpers here work
	/// the same way and add no work.
	/// </summary>
	internal static unsafe tl.detail.ayi* AyiPointer(tl.detail.ayi* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Reinterprets the same address as an ExpectedValue. No bytes are copied or converted, so the
	/// result only makes sense when both types start with the same layout. The other *As* casts
	/// below follow this rule.
	/// </summary>
	internal static unsafe tl.ExpectedValue* AykAsExpected(tl.detail.ayk* c)
	{
		return (tl.ExpectedValue*)c;
	}

	/// <summary>
	/// Clears the value by passing it to ugl read as an azg. The nullopt argument only selects this
	/// overload and is never read. Returning c lets the caller chain calls.
	/// </summary>
	internal static unsafe std.ayv* ResetAyv(std.ayv* c, std.nullopt_t A_0)
	{
		ugl((std.azg*)c);
		return c;
	}

	internal static unsafe melranex.locker.bindings.Error* AxzAsError(tl.axz* c)
	{
		return (melranex.locker.bindings.Error*)c;
	}

	internal static unsafe djinni.detail.DetailSlot24Part03** DetailSlotPointer(djinni.detail.DetailSlot24Part03** _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.DropLinkCreationResult* CreationResultPointer(melranex.locker.bindings.DropLinkCreationResult* _Val)
	{
		return _Val;
	}

	internal static unsafe tl.detail.ayi* AyiAddress(tl.detail.ayi* _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.DropLinkCreationResult* AxzAsCreationResult(tl.axz* c)
	{
		return (melranex.locker.bindings.DropLinkCreationResult*)c;
	}

	internal static unsafe melranex.locker.bindings.DropLinkCreationResult* CreationResultAddress(melranex.locker.bindings.DropLinkCreationResult* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Exchanges the two pointer slots through a temporary. Only the pointers move and the objects
	/// they address are untouched. SwapBbm and SwapBfk do the same for their slot types.
	/// </summary>
	internal static unsafe void SwapAyo(djinni.detail.ayo** _Left, djinni.detail.ayo** _Right)
	{
		djinni.detail.ayo* ayo;
		ayo = *_Left;
		*_Left = *_Right;
		*_Right = ayo;
	}

	internal static unsafe melranex.locker.bindings.DropLinkCreationResult* AykAsCreationResult(tl.detail.ayk* c)
	{
		return (melranex.locker.bindings.DropLinkCreationResult*)c;
	}

	internal static unsafe tl.ExpectedValue* AxzAsExpected(tl.axz* c)
	{
		return (tl.ExpectedValue*)c;
	}

	internal static unsafe std.aza* AzaPointer(std.aza* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.detail.ayo** AyoSlotPointer(djinni.detail.ayo** _Arg)
	{
		return _Arg;
	}

	internal static unsafe tl.axz* AzaAsAxz(std.aza* c)
	{
		return (tl.axz*)c;
	}

	internal static unsafe tl.axz* AxzPointer(tl.axz* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Builds the value at _Obj from c by calling uer, with both read as ayi. ConstructAxzAt makes
	/// the same call and also returns the location.
	/// </summary>
	internal static unsafe void ConstructAxz(tl.axz* _Obj, tl.axz* c)
	{
		uer((tl.detail.ayi*)_Obj, (tl.detail.ayi*)c);
	}

	internal static unsafe tl.axz* AxzValue(tl.axz* _Val)
	{
		return _Val;
	}

	internal static unsafe tl.axz* ConstructAxzAt(tl.axz* _Location, tl.axz* c)
	{
		uer((tl.detail.ayi*)_Location, (tl.detail.ayi*)c);
		return _Location;
	}

	/// <summary>
	/// Allocates nothing and returns _Where as given. The size argument is ignored, so the caller
	/// must supply storage large enough for the object it then constructs there. The last parameter
	/// only picks the overload, and every PlacementNew overload below behaves alike.
	/// </summary>
	internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, dc.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Assigns by passing both sides to ugz read as OpaqueBlock32_124, then returns the target so
	/// assignments can chain.
	/// </summary>
	internal static unsafe std.avv* AssignAvv(std.avv* c, std.avv* A_0)
	{
		ugz((std.OpaqueBlock32_124*)c, (std.OpaqueBlock32_124*)A_0);
		return c;
	}

	internal static unsafe std.avv* AvvPointer(std.avv* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.WeBuffer* AwaAsBuffer(std.awa* c)
	{
		return (std.WeBuffer*)c;
	}

	internal static unsafe std.awa* AwaPointer(std.awa* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.WeBuffer* BufferPointer(std.WeBuffer* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.WeBuffer* AwaToBuffer(std.awa* c)
	{
		return (std.WeBuffer*)c;
	}

	/// <summary>
	/// Constructs through sxd. ConstructBufferAt makes the same call but returns what sxd returns
	/// instead of nothing.
	/// </summary>
	internal static unsafe void ConstructBuffer(std.WeBuffer* _Obj, std.WeBuffer* c)
	{
		sxd(_Obj, c);
	}

	internal static unsafe std.WeBuffer* BufferValue(std.WeBuffer* _Val)
	{
		return _Val;
	}

	internal static unsafe std.WeBuffer* ConstructBufferAt(std.WeBuffer* _Location, std.WeBuffer* c)
	{
		return sxd(_Location, c);
	}

	internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, w.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Reads the first 8 bytes of the avn as a transaction pointer, giving null when that field is
	/// zero, which is the case HasInfoTransaction reports as false. ReadInfoTransaction and
	/// GetInfoTransactionFromAwj perform the same read.
	/// </summary>
	internal static unsafe melranex.locker.bindings.DropLinkInfoTransaction* GetInfoTransaction(std.avn* c)
	{
		return *(melranex.locker.bindings.DropLinkInfoTransaction**)c;
	}

	internal static unsafe djinni.bas* BasPointer(djinni.bas* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.avn* InfoTransactionRefPointer(std.avn* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Delegates to ujm with the reference passed through as it is.
	/// </summary>
	internal static unsafe ralveria.DropLinkInfoTransactionCppProxy InfoTransactionFromCpp(std.avn* cppRef)
	{
		return ujm(cppRef);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool InfoPromiseIsSet(djinni.Layout56.Slot16Part56* c)
	{
		// Passes the slot's first 8 bytes to uko as a raw 64-bit value and returns its answer. The
		// U1 attribute marshals the bool as a single byte.
		return uko(*(long*)c);
	}

	/// <summary>
	/// Gets a handle slot from the native CreateBazHandle, then allocates a new GCHandle in c to
	/// the same TaskCompletionSource. c then owns a handle of its own and must be freed with
	/// FreeInfoPromise; the source slot is left as it was.
	/// </summary>
	internal static unsafe djinni.Layout38.Slot8Part38* CopyInfoSlot(djinni.Layout38.Slot8Part38* c, djinni.baz* __promise_cs)
	{
		bbs* source = (bbs*)CreateBazHandle(__promise_cs);
		InitInfoHandle((bbs*)c, source);
		return c;
	}

	/// <summary>
	/// Slot-to-slot copy. c gets a second handle to A_0's target, not A_0's raw value, so each slot
	/// is freed separately.
	/// </summary>
	internal static unsafe djinni.Layout38.Slot8Part38* CopyInfoSlot(djinni.Layout38.Slot8Part38* c, djinni.Layout38.Slot8Part38* A_0)
	{
		InitInfoHandle((bbs*)c, (bbs*)A_0);
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasInfoTransaction(std.avn* c)
	{
		// True for any non-zero first field and false for 0. Only the value is tested; nothing
		// checks what it points to.
		return *(long*)c != 0L;
	}

	internal static unsafe void FreeInfoPromise(djinni.baz* c)
	{
		FreeInfoHandle((bbs*)c);
	}

	/// <summary>
	/// All six DestroyInfoStorage overloads cast to bbp and call uke, so they share one destruction
	/// path. DeleteInfoOptional uses that same path.
	/// </summary>
	internal static unsafe void DestroyInfoStorage(tl.baw* c)
	{
		uke((tl.detail.bbp*)c);
	}

	internal static unsafe void DestroyInfoStorage(tl.detail.bbe* c)
	{
		uke((tl.detail.bbp*)c);
	}

	internal static unsafe void DestroyInfoStorage(tl.detail.bbf* c)
	{
		uke((tl.detail.bbp*)c);
	}

	internal static unsafe void DestroyInfoStorage(tl.detail.bbg* c)
	{
		uke((tl.detail.bbp*)c);
	}

	internal static unsafe void DestroyInfoStorage(tl.detail.bbh* c)
	{
		uke((tl.detail.bbp*)c);
	}

	internal static unsafe void DestroyInfoStorage(tl.detail.bbi* c)
	{
		uke((tl.detail.bbp*)c);
	}

	internal static unsafe void FreeInfoPromise(djinni.Layout38.Slot8Part38* c)
	{
		FreeInfoHandle((bbs*)c);
	}

	/// <summary>
	/// Runs the destructor first. Bit 0 of flags asks for the memory to be freed as well, here a
	/// 32-byte block; with the bit clear, only the object is destroyed, as for in-place or array
	/// storage.
	/// </summary>
	internal static unsafe void* DeleteBam(djinni.pi.bam* c, uint flags)
	{
		ukq(c);
		// Only bit 0 is tested. For example, flags 1 or 3 free the block and flags 0 or 2 leave it
		// allocated.
		if ((flags & 1U) != 0U)
		{
			delete(c, 32UL);
		}
		// The address is returned even when the block has just been freed, and then it must not be
		// dereferenced.
		return c;
	}

	internal static unsafe std.avn* InfoTransactionRefAddress(std.avn* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.baz* InfoPromiseAddress(djinni.baz* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Reads the first 8 bytes as a bbm pointer. GetBbmFromBbd does the same from a bbd.
	/// </summary>
	internal static unsafe djinni.detail.bbm* GetBbm(std.bay* c)
	{
		return *(djinni.detail.bbm**)c;
	}

	internal static unsafe djinni.Layout38.Slot8Part38* InfoSlotAddress(djinni.Layout38.Slot8Part38* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.bay* BayPointer(std.bay* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.Layout06.Slot16Part06* Slot16Part06Pointer(djinni.Layout06.Slot16Part06* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.Layout06.Slot16Part06* Slot16Part06Address(djinni.Layout06.Slot16Part06* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Takes the pointer out of _Right and zeroes _Right before ulw receives it. The pointer is
	/// therefore held in one place only when ulw takes it, and _Right is left empty rather than
	/// still referring to the object.
	/// </summary>
	internal static unsafe std.bbn* MoveAssignBbo(std.bbn* c, std.StdRecord36* _Right)
	{
		djinni.detail.DetailSlot24Part04* _Right2;
		_Right2 = *(djinni.detail.DetailSlot24Part04**)_Right;
		*(long*)_Right = 0L;
		ulw(c, (djinni.detail.bcd*)_Right2);
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeInfoHandle(bbs* c)
	{
		// Rebuilds the GCHandle from the slot's 64-bit value. If the slot is already zero, this
		// conversion throws InvalidOperationException, so each handle can be freed only once.
		var intPtr = new IntPtr(*(long*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		// Freeing lets the collector reclaim the TaskCompletionSource once nothing else refers to
		// it. The slot is zeroed next, so a later HasInfoTransaction-style test on it reads 0.
		gCHandle.Free();
		*(long*)c = 0L;
	}

	internal static unsafe Task<ralveria.Result<ralveria.DropLinkInfo>> GetInfoTask(djinni.baz* c)
	{
		// Callers await this Task. It completes only when SetInfoResult runs on the same slot or
		// on a copy whose handle targets the same source.
		return GetInfoSource((bbs*)c).Task;
	}

	internal static unsafe void SetInfoResult(djinni.baz* c, tl.baw* cpp)
	{
		// Resolves the source through the slot's handle, converts the native result with umd, then
		// completes the task.
		var t = GetInfoSource((bbs*)c);
		ralveria.Result<ralveria.DropLinkInfo> result = umd(cpp);
		// SetResult throws InvalidOperationException if the task has already completed, so each
		// promise can be completed once only. Because the source was created with
		// RunContinuationsAsynchronously, awaiting code does not run inline on the calling thread.
		t.SetResult(result);
	}

	internal static unsafe djinni.baz* InitInfoPromise(djinni.baz* c, djinni.baz* ctcs)
	{
		// Copy constructor form: c receives a new handle to the object ctcs's handle targets.
		InitInfoHandle((bbs*)c, (bbs*)ctcs);
		return c;
	}

	internal static unsafe djinni.baz* InitInfoPromise(djinni.baz* c)
	{
		// Allocates a normal GCHandle, which keeps the new TaskCompletionSource alive while only
		// native memory refers to it. The handle's integer value is stored in the slot's first 8
		// bytes and stays there until FreeInfoHandle.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(new TaskCompletionSource<ralveria.Result<ralveria.DropLinkInfo>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)intPtr;
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasBay(std.bay* c)
	{
		// Same non-zero test on the first 8 bytes as HasInfoTransaction.
		return *(long*)c != 0L;
	}

	internal static unsafe melranex.locker.bindings.DropLinkInfoTransaction* GetInfoTransactionFromAwj(std.awj* c)
	{
		return *(melranex.locker.bindings.DropLinkInfoTransaction**)c;
	}

	internal static unsafe void* DeleteDropLinkInfo(melranex.locker.bindings.DropLinkInfo* c, uint flags)
	{
		// Runs uhb on the object, then frees its 64-byte block only when bit 0 of flags is set.
		// With flags 0 the storage stays allocated for its owner.
		uhb(c);
		if ((flags & 1U) != 0U)
		{
			delete(c, 64UL);
		}
		return c;
	}

	internal static unsafe tl.baw* AssignInfoStorage(tl.baw* c, tl.baw* rhs)
	{
		// All three AssignInfoStorage overloads assign through uly with both sides read as bbg.
		// ConstructInfoOptional and ConstructInfoOptionalAt use the same call to construct.
		uly((tl.detail.bbg*)c, (tl.detail.bbg*)rhs);
		return c;
	}

	internal static unsafe tl.detail.bbe* AssignInfoStorage(tl.detail.bbe* c, tl.detail.bbe* rhs)
	{
		uly((tl.detail.bbg*)c, (tl.detail.bbg*)rhs);
		return c;
	}

	internal static unsafe tl.detail.bbf* AssignInfoStorage(tl.detail.bbf* c, tl.detail.bbf* rhs)
	{
		uly((tl.detail.bbg*)c, (tl.detail.bbg*)rhs);
		return c;
	}

	internal static unsafe std.bbz* ReturnBbz(std.bbz* c, std.bca* A_0)
	{
		// Returns c untouched; A_0 is not read.
		return c;
	}

	internal static unsafe a.bao* BaoPointer(a.bao* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.StdRecord36* SetBboPointer(std.StdRecord36* c, djinni.detail.DetailSlot24Part04* _Ptr)
	{
		*(djinni.detail.DetailSlot24Part04**)c = _Ptr;
		return c;
	}

	internal static unsafe std.bca* BcaPointer(std.bca* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.bbt* AssignBbt(std.bbt* c, std.bbt* A_0)
	{
		// Assigns by passing both sides to ull read as OpaqueBlock88_132.
		ull((std.OpaqueBlock88_132*)c, (std.OpaqueBlock88_132*)A_0);
		return c;
	}

	internal static unsafe tl.baw* InfoOptionalPointer(tl.baw* _Arg)
	{
		return _Arg;
	}

	internal static unsafe bbs* InfoHandlePointer(bbs* _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.DropLinkInfoTransaction* ReadInfoTransaction(std.avn* ptr)
	{
		return *(melranex.locker.bindings.DropLinkInfoTransaction**)ptr;
	}

	internal static unsafe std.bca* StdRecord04AsBca(std.StdRecord04* _Arg)
	{
		return (std.bca*)_Arg;
	}

	/// <summary>
	/// Hands the held pointer to the caller and zeroes the field, so ownership moves out of c. A
	/// field that is already zero yields null.
	/// </summary>
	internal static unsafe djinni.detail.DetailSlot24Part04* ReleaseBbo(std.StdRecord36* c)
	{
		djinni.detail.DetailSlot24Part04* ptr;
		ptr = *(djinni.detail.DetailSlot24Part04**)c;
		*(long*)c = 0L;
		return ptr;
	}

	internal static unsafe std.bbz* BccAsBbz(std.bcc* c)
	{
		return (std.bbz*)c;
	}

	[SecuritySafeCritical]
	internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.DropLinkInfo>> GetInfoSource(bbs* c)
	{
		// Rebuilds the GCHandle from the slot and casts its Target. The slot must hold a live
		// handle from InitInfoPromise or InitInfoHandle, because a zero value makes the conversion
		// throw.
		var intPtr = new IntPtr(*(long*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (TaskCompletionSource<ralveria.Result<ralveria.DropLinkInfo>>)gCHandle.Target;
	}

	[SpecialName]
	internal static unsafe bbs* InitInfoHandle(bbs* c, bbs* r)
	{
		// Allocates a second GCHandle to the object r's handle targets, rather than copying r's
		// raw value. For example, if r holds handle H1, c gets a new H2 to the same source, and
		// FreeInfoHandle on r frees H1 only while c stays usable.
		var intPtr = new IntPtr(*(long*)r);
		var intPtr2 = (IntPtr)GCHandle.Alloc(((GCHandle)intPtr).Target);
		*(long*)c = (long)intPtr2;
		return c;
	}

	internal static unsafe bbs* InitInfoHandle(bbs* c, TaskCompletionSource<ralveria.Result<ralveria.DropLinkInfo>> t)
	{
		// Wraps a given source in a new handle. The caller keeps its own reference, and the slot
		// needs FreeInfoHandle later.
		var intPtr = (IntPtr)GCHandle.Alloc(t);
		*(long*)c = (long)intPtr;
		return c;
	}

	internal static unsafe djinni.detail.bbm* GetBbmFromBbd(std.bbd* c)
	{
		return *(djinni.detail.bbm**)c;
	}

	internal static unsafe void AssignBay(std.bay* c, std.bay* _Other)
	{
		// Assigns by passing both sides to ung read as bbd.
		ung((std.bbd*)c, (std.bbd*)_Other);
	}

	internal static unsafe void CheckBcd(djinni.detail.bcd* c)
	{
	}

	internal static unsafe void* DeleteInfoOptional(tl.baw* c, uint flags)
	{
		// Destroys through uke, the DestroyInfoStorage path, then frees 80 bytes when bit 0 of
		// flags is set.
		uke((tl.detail.bbp*)c);
		if ((flags & 1U) != 0U)
		{
			delete(c, 80UL);
		}
		return c;
	}

	internal static unsafe std.StdRecord04* InitStdRecord04(std.StdRecord04* c, std._Zero_then_variadic_args_t __unnamed000, djinni.detail.DetailSlot24Part04** e)
	{
		*(long*)c = *(long*)e;
		return c;
	}

	internal static unsafe djinni.detail.DetailSlot24Part04* ExchangeBbo(djinni.detail.DetailSlot24Part04** _Val, void** _New_val)
	{
		// Returns the old pointer and writes the new one as a raw 8-byte copy. Nothing is freed,
		// so the caller owns the returned pointer. ExchangeBcd works the same way.
		var result = *_Val;
		*(long*)_Val = *(long*)_New_val;
		return result;
	}

	internal static unsafe djinni.detail.bcd* ExchangeBcd(djinni.detail.bcd** _Val, djinni.detail.bcd** _New_val)
	{
		var result = *_Val;
		*(long*)_Val = *(long*)_New_val;
		return result;
	}

	internal static unsafe tl.detail.bbg* BbgPointer(tl.detail.bbg* _Arg)
	{
		return _Arg;
	}

	internal static unsafe tl.ExpectedValue* BbiAsExpected(tl.detail.bbi* c)
	{
		return (tl.ExpectedValue*)c;
	}

	internal static unsafe std.bbt* ResetBbt(std.bbt* c, std.nullopt_t A_0)
	{
		// Clears through uns read as bce. The nullopt argument is never read.
		uns((std.bce*)c);
		return c;
	}

	internal static unsafe melranex.locker.bindings.Error* InfoOptionalAsError(tl.baw* c)
	{
		return (melranex.locker.bindings.Error*)c;
	}

	internal static unsafe djinni.detail.DetailSlot24Part04** BboSlotPointer(djinni.detail.DetailSlot24Part04** _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.DropLinkInfo* DropLinkInfoPointer(melranex.locker.bindings.DropLinkInfo* _Val)
	{
		return _Val;
	}

	internal static unsafe tl.detail.bbg* BbgAddress(tl.detail.bbg* _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.DropLinkInfo* InfoOptionalAsDropLinkInfo(tl.baw* c)
	{
		return (melranex.locker.bindings.DropLinkInfo*)c;
	}

	internal static unsafe melranex.locker.bindings.DropLinkInfo* DropLinkInfoAddress(melranex.locker.bindings.DropLinkInfo* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void SwapBbm(djinni.detail.bbm** _Left, djinni.detail.bbm** _Right)
	{
		djinni.detail.bbm* bbm;
		bbm = *_Left;
		*_Left = *_Right;
		*_Right = bbm;
	}

	internal static unsafe melranex.locker.bindings.DropLinkInfo* BbiAsDropLinkInfo(tl.detail.bbi* c)
	{
		return (melranex.locker.bindings.DropLinkInfo*)c;
	}

	internal static unsafe tl.ExpectedValue* InfoOptionalAsExpected(tl.baw* c)
	{
		return (tl.ExpectedValue*)c;
	}

	internal static unsafe std.bby* BbyPointer(std.bby* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.detail.bbm** BbmSlotPointer(djinni.detail.bbm** _Arg)
	{
		return _Arg;
	}

	internal static unsafe tl.baw* BbyAsInfoOptional(std.bby* c)
	{
		return (tl.baw*)c;
	}

	internal static unsafe tl.baw* InfoOptionalAddress(tl.baw* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void ConstructInfoOptional(tl.baw* _Obj, tl.baw* c)
	{
		// Constructs the optional at _Obj from c by copying through uly, the same call the
		// assignment overloads use.
		uly((tl.detail.bbg*)_Obj, (tl.detail.bbg*)c);
	}

	internal static unsafe tl.baw* InfoOptionalValue(tl.baw* _Val)
	{
		return _Val;
	}

	internal static unsafe tl.baw* ConstructInfoOptionalAt(tl.baw* _Location, tl.baw* c)
	{
		uly((tl.detail.bbg*)_Location, (tl.detail.bbg*)c);
		return _Location;
	}

	internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, ag.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, ao.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe melranex.locker.bindings.Environment* EnvironmentPointer(melranex.locker.bindings.Environment* _Arg)
	{
		return _Arg;
	}

	internal static ralveria.Environment ToEnvironment(melranex.locker.bindings.Environment e)
	{
		// Converts by an explicit cast of the value, with no lookup or mapping table here.
		return (ralveria.Environment)e;
	}

	internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, cx.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, u.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, ax.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe melranex.locker.bindings.DropLinkUnlockTransaction* GetUnlockTransaction(std.CppDropLinkUnlockTransaction* c)
	{
		// The unlock-side counterparts of the info helpers start here. They use bfq handle slots,
		// TaskCompletionSource of DropLinkUnlockResult, and uqs and usn where the info side uses
		// uke and uly.
		return *(melranex.locker.bindings.DropLinkUnlockTransaction**)c;
	}

	internal static unsafe djinni.beq* BeqPointer(djinni.beq* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.CppDropLinkUnlockTransaction* UnlockTransactionRefPointer(std.CppDropLinkUnlockTransaction* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ralveria.DropLinkUnlockTransactionCppProxy UnlockTransactionFromCpp(std.CppDropLinkUnlockTransaction* cppRef)
	{
		return uqa(cppRef);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool UnlockPromiseIsSet(djinni.Layout57.Slot16Part57* c)
	{
		// Passes the slot's first 8 bytes to urc as a raw value and returns its answer as a
		// one-byte bool.
		return urc(*(long*)c);
	}

	internal static unsafe djinni.Layout39.Slot8Part39* CopyUnlockSlot(djinni.Layout39.Slot8Part39* c, djinni.bex* __promise_cs)
	{
		// Gets a handle slot from the native CreateBexHandle and gives c its own new handle to the
		// same source. c must later be freed with FreeUnlockPromise.
		bfq* source = (bfq*)CreateBexHandle(__promise_cs);
		InitUnlockHandle((bfq*)c, source);
		return c;
	}

	internal static unsafe djinni.Layout39.Slot8Part39* CopyUnlockSlot(djinni.Layout39.Slot8Part39* c, djinni.Layout39.Slot8Part39* A_0)
	{
		InitUnlockHandle((bfq*)c, (bfq*)A_0);
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasUnlockTransaction(std.CppDropLinkUnlockTransaction* c)
	{
		// True for any non-zero first field and false for 0.
		return *(long*)c != 0L;
	}

	internal static unsafe void FreeUnlockPromise(djinni.bex* c)
	{
		FreeUnlockHandle((bfq*)c);
	}

	internal static unsafe void DestroyUnlockStorage(tl.beu* c)
	{
		// All six DestroyUnlockStorage overloads cast to bfn and call uqs. DeleteUnlockOptional
		// shares this path.
		uqs((tl.detail.bfn*)c);
	}

	internal static unsafe void DestroyUnlockStorage(tl.detail.bfb* c)
	{
		uqs((tl.detail.bfn*)c);
	}

	internal static unsafe void DestroyUnlockStorage(tl.detail.bfc* c)
	{
		uqs((tl.detail.bfn*)c);
	}

	internal static unsafe void DestroyUnlockStorage(tl.detail.bfd* c)
	{
		uqs((tl.detail.bfn*)c);
	}

	internal static unsafe void DestroyUnlockStorage(tl.detail.bfe* c)
	{
		uqs((tl.detail.bfn*)c);
	}

	internal static unsafe void DestroyUnlockStorage(tl.detail.bff* c)
	{
		uqs((tl.detail.bfn*)c);
	}

	internal static unsafe void FreeUnlockPromise(djinni.Layout39.Slot8Part39* c)
	{
		FreeUnlockHandle((bfq*)c);
	}

	/// <summary>
	/// Destroys the object, then frees its 32-byte block only when bit 0 of flags is set.
	/// </summary>
	internal static unsafe void* DeleteNativeObject(djinni.pi.NativeObject* c, uint flags)
	{
		urf(c);
		if ((flags & 1U) != 0U)
		{
			delete(c, 32UL);
		}
		return c;
	}

	internal static unsafe std.CppDropLinkUnlockTransaction* UnlockTransactionRefAddress(std.CppDropLinkUnlockTransaction* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.bex* UnlockPromiseAddress(djinni.bex* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.detail.bfk* GetBfk(std.bew* c)
	{
		return *(djinni.detail.bfk**)c;
	}

	internal static unsafe djinni.Layout39.Slot8Part39* UnlockSlotAddress(djinni.Layout39.Slot8Part39* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.bew* BewPointer(std.bew* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.Layout07.Slot16Part07* Slot16Part07Pointer(djinni.Layout07.Slot16Part07* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.Layout07.Slot16Part07* Slot16Part07Address(djinni.Layout07.Slot16Part07* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.bfl* MoveAssignBfm(std.bfl* c, std.StdRecord37* _Right)
	{
		// Moves the pointer out of _Right, zeroing _Right before usl receives it. The order
		// matches MoveAssignBbo.
		djinni.detail.DetailSlot24Part05* ptr;
		ptr = *(djinni.detail.DetailSlot24Part05**)_Right;
		*(long*)_Right = 0L;
		usl(c, (djinni.detail.bgb*)ptr);
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeUnlockHandle(bfq* c)
	{
		// A slot that is already zero makes this conversion throw InvalidOperationException, so
		// each unlock handle is freed once.
		var intPtr = new IntPtr(*(long*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(long*)c = 0L;
	}

	internal static unsafe Task<ralveria.Result<ralveria.DropLinkUnlockResult>> GetUnlockTask(djinni.bex* c)
	{
		return GetUnlockSource((bfq*)c).Task;
	}

	internal static unsafe void SetUnlockResult(djinni.bex* c, tl.beu* cpp)
	{
		// Resolves the source, converts the native result with uss and completes the task. A
		// second completion of the same source throws from SetResult.
		var t = GetUnlockSource((bfq*)c);
		ralveria.Result<ralveria.DropLinkUnlockResult> result = uss(cpp);
		t.SetResult(result);
	}

	internal static unsafe djinni.bex* InitUnlockPromise(djinni.bex* c, djinni.bex* ctcs)
	{
		InitUnlockHandle((bfq*)c, (bfq*)ctcs);
		return c;
	}

	internal static unsafe djinni.bex* InitUnlockPromise(djinni.bex* c)
	{
		// Creates the unlock TaskCompletionSource with asynchronous continuations and stores its
		// GCHandle value in the slot's first 8 bytes.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(new TaskCompletionSource<ralveria.Result<ralveria.DropLinkUnlockResult>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)intPtr;
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasBew(std.bew* c)
	{
		return *(long*)c != 0L;
	}

	internal static unsafe melranex.locker.bindings.DropLinkUnlockTransaction* GetUnlockTransactionFromBfg(std.bfg* ptr)
	{
		return *(melranex.locker.bindings.DropLinkUnlockTransaction**)ptr;
	}

	internal static unsafe tl.beu* AssignUnlockStorage(tl.beu* c, tl.beu* rhs)
	{
		// All three AssignUnlockStorage overloads assign through usn with both sides read as bfd.
		usn((tl.detail.bfd*)c, (tl.detail.bfd*)rhs);
		return c;
	}

	internal static unsafe tl.detail.bfb* AssignUnlockStorage(tl.detail.bfb* c, tl.detail.bfb* rhs)
	{
		usn((tl.detail.bfd*)c, (tl.detail.bfd*)rhs);
		return c;
	}

	internal static unsafe tl.detail.bfc* AssignUnlockStorage(tl.detail.bfc* c, tl.detail.bfc* rhs)
	{
		usn((tl.detail.bfd*)c, (tl.detail.bfd*)rhs);
		return c;
	}

	internal static unsafe std.bfx* ReturnBfx(std.bfx* c, std.bfy* A_0)
	{
		return c;
	}

	internal static unsafe a.bem* BemPointer(a.bem* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.StdRecord37* SetBfmPointer(std.StdRecord37* c, djinni.detail.DetailSlot24Part05* _Ptr)
	{
		*(djinni.detail.DetailSlot24Part05**)c = _Ptr;
		return c;
	}

	internal static unsafe std.bfy* BfyPointer(std.bfy* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.bfr* AssignBfr(std.bfr* c, std.bfr* A_0)
	{
		// Assigns by passing both sides to usa read as OpaqueBlock72_133.
		usa((std.OpaqueBlock72_133*)c, (std.OpaqueBlock72_133*)A_0);
		return c;
	}

	internal static unsafe tl.beu* UnlockOptionalPointer(tl.beu* _Arg)
	{
		return _Arg;
	}

	internal static unsafe bfq* UnlockHandlePointer(bfq* _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.DropLinkUnlockTransaction* ReadUnlockTransaction(std.CppDropLinkUnlockTransaction* ptr)
	{
		return *(melranex.locker.bindings.DropLinkUnlockTransaction**)ptr;
	}

	internal static unsafe std.bfy* StdRecord05AsBfy(std.StdRecord05* _Arg)
	{
		return (std.bfy*)_Arg;
	}

	/// <summary>
	/// Returns the held pointer and zeroes the field, passing ownership to the caller.
	/// </summary>
	internal static unsafe djinni.detail.DetailSlot24Part05* ReleaseBfm(std.StdRecord37* c)
	{
		djinni.detail.DetailSlot24Part05* ptr;
		ptr = *(djinni.detail.DetailSlot24Part05**)c;
		*(long*)c = 0L;
		return ptr;
	}

	internal static unsafe std.bfx* BgaAsBfx(std.bga* c)
	{
		return (std.bfx*)c;
	}

	[SecuritySafeCritical]
	internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.DropLinkUnlockResult>> GetUnlockSource(bfq* c)
	{
		// Needs a live handle in the slot; a zero value makes the conversion throw.
		var intPtr = new IntPtr(*(long*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (TaskCompletionSource<ralveria.Result<ralveria.DropLinkUnlockResult>>)gCHandle.Target;
	}

	[SpecialName]
	internal static unsafe bfq* InitUnlockHandle(bfq* c, bfq* r)
	{
		// Allocates a fresh handle to the same target, so the source slot and c are freed
		// separately.
		var intPtr = new IntPtr(*(long*)r);
		var intPtr2 = (IntPtr)GCHandle.Alloc(((GCHandle)intPtr).Target);
		*(long*)c = (long)intPtr2;
		return c;
	}

	internal static unsafe bfq* InitUnlockHandle(bfq* c, TaskCompletionSource<ralveria.Result<ralveria.DropLinkUnlockResult>> t)
	{
		var intPtr = (IntPtr)GCHandle.Alloc(t);
		*(long*)c = (long)intPtr;
		return c;
	}

	internal static unsafe djinni.detail.bfk* GetBfkFromBfa(std.bfa* c)
	{
		return *(djinni.detail.bfk**)c;
	}

	internal static unsafe void AssignBew(std.bew* c, std.bew* _Other)
	{
		// Assigns by passing both sides to utw read as bfa.
		utw((std.bfa*)c, (std.bfa*)_Other);
	}

	internal static unsafe void CheckBgb(djinni.detail.bgb* c)
	{
	}

	internal static unsafe void* DeleteUnlockOptional(tl.beu* c, uint flags)
	{
		// Destroys through uqs, then frees a 64-byte block only when bit 0 of flags is set.
		uqs((tl.detail.bfn*)c);
		if ((flags & 1U) != 0U)
		{
			delete(c, 64UL);
		}
		return c;
	}

	internal static unsafe std.StdRecord05* InitStdRecord05(std.StdRecord05* c, std._Zero_then_variadic_args_t __unnamed000, djinni.detail.DetailSlot24Part05** e)
	{
		*(long*)c = *(long*)e;
		return c;
	}

	internal static unsafe djinni.detail.DetailSlot24Part05* ExchangeBfm(djinni.detail.DetailSlot24Part05** _Val, void** _New_val)
	{
		// Swaps in the new raw value and returns the old one without freeing it. ExchangeBgb
		// behaves the same way.
		var result = *_Val;
		*(long*)_Val = *(long*)_New_val;
		return result;
	}

	internal static unsafe djinni.detail.bgb* ExchangeBgb(djinni.detail.bgb** _Val, djinni.detail.bgb** _New_val)
	{
		var result = *_Val;
		*(long*)_Val = *(long*)_New_val;
		return result;
	}

	internal static unsafe tl.detail.bfd* BfdPointer(tl.detail.bfd* _Arg)
	{
		return _Arg;
	}

	internal static unsafe tl.ExpectedValue* BffAsExpected(tl.detail.bff* c)
	{
		return (tl.ExpectedValue*)c;
	}

	internal static unsafe std.bfr* ResetBfr(std.bfr* c, std.nullopt_t A_0)
	{
		// Clears through uui. The nullopt argument only selects this overload.
		uui((std.bgc*)c);
		return c;
	}

	internal static unsafe melranex.locker.bindings.Error* UnlockOptionalAsError(tl.beu* c)
	{
		return (melranex.locker.bindings.Error*)c;
	}

	internal static unsafe djinni.detail.DetailSlot24Part05** BfmSlotPointer(djinni.detail.DetailSlot24Part05** _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.DropLinkUnlockResult* UnlockResultPointer(melranex.locker.bindings.DropLinkUnlockResult* _Val)
	{
		return _Val;
	}

	internal static unsafe tl.detail.bfd* BfdAddress(tl.detail.bfd* _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.DropLinkUnlockResult* UnlockOptionalAsResult(tl.beu* c)
	{
		return (melranex.locker.bindings.DropLinkUnlockResult*)c;
	}

	internal static unsafe melranex.locker.bindings.DropLinkUnlockResult* UnlockResultAddress(melranex.locker.bindings.DropLinkUnlockResult* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void SwapBfk(djinni.detail.bfk** _Left, djinni.detail.bfk** _Right)
	{
		djinni.detail.bfk* bfk;
		bfk = *_Left;
		*_Left = *_Right;
		*_Right = bfk;
	}

	internal static unsafe melranex.locker.bindings.DropLinkUnlockResult* BffAsUnlockResult(tl.detail.bff* c)
	{
		return (melranex.locker.bindings.DropLinkUnlockResult*)c;
	}

	internal static unsafe tl.ExpectedValue* UnlockOptionalAsExpected(tl.beu* c)
	{
		return (tl.ExpectedValue*)c;
	}

	internal static unsafe std.bfw* BfwPointer(std.bfw* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.detail.bfk** BfkSlotPointer(djinni.detail.bfk** _Arg)
	{
		return _Arg;
	}

	internal static unsafe tl.beu* BfwAsUnlockOptional(std.bfw* c)
	{
		return (tl.beu*)c;
	}

	internal static unsafe tl.beu* UnlockOptionalAddress(tl.beu* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void ConstructUnlockOptional(tl.beu* _Obj, tl.beu* c)
	{
		// Constructs the unlock optional at _Obj by copying through usn. ConstructUnlockOptionalAt
		// makes the same call and returns the location.
		usn((tl.detail.bfd*)_Obj, (tl.detail.bfd*)c);
	}

	internal static unsafe tl.beu* UnlockOptionalValue(tl.beu* _Val)
	{
		return _Val;
	}

	internal static unsafe tl.beu* ConstructUnlockOptionalAt(tl.beu* _Location, tl.beu* c)
	{
		usn((tl.detail.bfd*)_Location, (tl.detail.bfd*)c);
		return _Location;
	}

	internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, h.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, dg.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, am.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, ap.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void delete(void* p1, void* p2, ap.__clr_placement_new_t p3)
	{
	}

	internal static unsafe void DisposeTa(djinni.detail.ta* c)
	{
	}
}
