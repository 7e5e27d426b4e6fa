/*
 * Marshals between native slots and managed objects for traced-back marked nodes, traced nodes and
 * unlock results. The slots are handled as one 64-bit word holding either a raw native pointer or
 * a GCHandle to a TaskCompletionSource. A Create method allocates the source and stores its
 * handle, the Get methods turn the word back into the source or its Task, SetNodeTaskResult and
 * SetUnlockTaskResult convert a native expected value and complete the task, and the Free methods
 * release the handle and zero the word. Copying a slot allocates a second handle to the same
 * source, so each copy needs its own release.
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
	/// Points c at the same TracedBackMarkedNode source as ctcs by allocating a new GCHandle
	/// through CopyGCHandle. The word in c is overwritten without being freed first, so callers
	/// release any handle c held before calling this.
	/// </summary>
	internal static unsafe djinni.dxa* CopyNodeTaskHandle(djinni.dxa* c, djinni.dxa* ctcs)
	{
		CopyGCHandle((dxu*)c, (dxu*)ctcs);
		return c;
	}

	/// <summary>
	/// Allocates a new TracedBackMarkedNode source and stores a normal (strong) GCHandle to it in
	/// c, which keeps the source alive until the handle is freed. RunContinuationsAsynchronously
	/// stops code awaiting the task from running inline on whichever thread later completes it.
	/// </summary>
	internal static unsafe djinni.dxa* CreateNodeTaskHandle(djinni.dxa* c)
	{
		var ptr = (nint)GCHandle.Alloc(new TaskCompletionSource<ralveria.Result<ralveria.TracedBackMarkedNode>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)ptr.ToPointer();
		return c;
	}

	/// <summary>
	/// Returns true when the first 8 bytes at c are non-zero; a zeroed word counts as empty. U1
	/// marshals the answer as a single byte.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasValue(std.dwz* c)
	{
		if (*(long*)c != 0L)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reinterprets the 64-bit word at c as a TracedBackMarkedNodeTransaction pointer. Nothing is
	/// checked, so a zero word comes back as a null pointer.
	/// </summary>
	internal static unsafe melranex.locker.bindings.TracedBackMarkedNodeTransaction* GetTransactionPointer(std.bxj* c)
	{
		return (melranex.locker.bindings.TracedBackMarkedNodeTransaction*)(*(long*)c);
	}

	/// <summary>
	/// The dwx, dxg and dxh assignment overloads all view both operands as tl.detail.dxi and
	/// delegate to abky, then return the destination so assignments can be chained.
	/// </summary>
	internal static unsafe tl.dwx* AssignExpectedValue(tl.dwx* c, tl.dwx* rhs)
	{
		abky((tl.detail.dxi*)c, (tl.detail.dxi*)rhs);
		return c;
	}

	internal static unsafe tl.detail.dxg* AssignExpectedStorage(tl.detail.dxg* c, tl.detail.dxg* rhs)
	{
		abky((tl.detail.dxi*)c, (tl.detail.dxi*)rhs);
		return c;
	}

	internal static unsafe tl.detail.dxh* AssignExpectedBase(tl.detail.dxh* c, tl.detail.dxh* rhs)
	{
		abky((tl.detail.dxi*)c, (tl.detail.dxi*)rhs);
		return c;
	}

	/// <summary>
	/// Does not read the argument and does not touch the memory at c; it only hands c back.
	/// </summary>
	internal static unsafe std.dyb* ConstructFromArg(std.dyb* c, std.dyc* _)
	{
		return c;
	}

	/// <summary>
	/// The Forward, Forward2 and Forward3 overloads in this class return the pointer they are
	/// given, with the same type and address.
	/// </summary>
	internal static unsafe a.dwp* Forward(a.dwp* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Writes _Ptr into the word at c and does not release any pointer already stored there;
	/// ReleasePointer is the matching read-and-clear.
	/// </summary>
	internal static unsafe std.StdRecord45* SetPointer(std.StdRecord45* c, djinni.detail.DetailSlot24Part13* _Ptr)
	{
		*(long*)c = (long)(nint)_Ptr;
		return c;
	}

	internal static unsafe std.dyc* Forward(std.dyc* _Arg)
	{
		return (std.dyc*)_Arg;
	}

	/// <summary>
	/// Views both operands as std.dxw, delegates to abkl and returns c.
	/// </summary>
	internal static unsafe std.dxv* AssignOptional(std.dxv* c, std.dxv* _)
	{
		abkl((std.dxw*)c, (std.dxw*)_);
		return (std.dxv*)c;
	}

	internal static unsafe tl.dwx* Forward(tl.dwx* _Arg)
	{
		return _Arg;
	}

	internal static unsafe dxu* Forward(dxu* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same read as the other GetTransactionPointer overloads: the first word at ptr is returned as
	/// a pointer, and zero gives null.
	/// </summary>
	internal static unsafe melranex.locker.bindings.TracedBackMarkedNodeTransaction* GetTransactionPointer(std.CppTracedBackMarkedNodeTransaction* ptr)
	{
		return (melranex.locker.bindings.TracedBackMarkedNodeTransaction*)(*(long*)ptr);
	}

	/// <summary>
	/// Returns the same address typed as its dyc view; no offset is applied.
	/// </summary>
	internal static unsafe std.dyc* CastToBase(std.StdRecord13* c)
	{
		return (std.dyc*)c;
	}

	/// <summary>
	/// Moves the pointer out of the slot: it returns the stored value and zeroes the word. Example:
	/// a slot holding 0x1000 returns 0x1000 and afterwards reads 0, so the slot no longer refers to
	/// that object.
	/// </summary>
	internal static unsafe djinni.detail.DetailSlot24Part13* ReleasePointer(std.StdRecord45* c)
	{
		long result = *(long*)c;
		*(long*)c = 0L;
		return (djinni.detail.DetailSlot24Part13*)result;
	}

	internal static unsafe std.dyb* CastToBase(std.dye* c)
	{
		return (std.dyb*)c;
	}

	/// <summary>
	/// Converts the stored word back to a GCHandle and casts its Target to the TracedBackMarkedNode
	/// source. A zero word makes the GCHandle conversion throw InvalidOperationException, so call
	/// this only while a handle is allocated in the slot.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.TracedBackMarkedNode>> GetNodeTaskSource(dxu* c)
	{
		IntPtr intPtr = (IntPtr)(*(long*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (TaskCompletionSource<ralveria.Result<ralveria.TracedBackMarkedNode>>)gCHandle.Target;
	}

	/// <summary>
	/// Allocates a second, independent GCHandle to the target of the handle in r and writes it to
	/// c. After the call both words hold live handles to one object; freeing one leaves the other
	/// valid, and each has to be freed on its own.
	/// </summary>
	[SpecialName]
	internal static unsafe dxu* CopyGCHandle(dxu* c, dxu* r)
	{
		IntPtr intPtr = (IntPtr)(*(long*)r);
		GCHandle target = (GCHandle)intPtr;
		nint value = (nint)GCHandle.Alloc(target.Target);
		*(long*)c = (long)value.ToPointer();
		return c;
	}

	/// <summary>
	/// Stores a new GCHandle to a source the caller already made; unlike CreateNodeTaskHandle,
	/// nothing new is constructed. Whatever was in c before is overwritten.
	/// </summary>
	internal static unsafe dxu* AllocateGCHandle(dxu* c, TaskCompletionSource<ralveria.Result<ralveria.TracedBackMarkedNode>> t)
	{
		var ptr = (nint)GCHandle.Alloc(t);
		*(long*)c = (long)ptr.ToPointer();
		return c;
	}

	/// <summary>
	/// Reads the word at c as a detail pointer without clearing it, so ownership stays with the
	/// slot.
	/// </summary>
	internal static unsafe djinni.detail.dxo* GetDetailPointer(std.dxf* c)
	{
		return (djinni.detail.dxo*)(*(long*)c);
	}

	/// <summary>
	/// Views both operands as std.dxf and delegates to abmg; unlike the other assignment helpers it
	/// returns nothing.
	/// </summary>
	internal static unsafe void AssignOptionalStorage(std.dwz* c, std.dwz* _Other)
	{
		abmg((std.dxf*)c, (std.dxf*)_Other);
	}

	/// <summary>
	/// Has no body; calling it leaves c untouched.
	/// </summary>
	internal static unsafe void NoOp(djinni.detail.dyf* c)
	{
	}

	/// <summary>
	/// Bit 0 of flags decides whether the 216-byte block is also released after cleanup. When the bit
	/// is clear, only the contents are torn down and the caller still owns the memory. Either way,
	/// the same address is returned.
	/// </summary>
	internal static unsafe void* DeleteExpected(tl.dwx* c, uint flags)
	{
		// abje runs first, so the contents are torn down before the block may be released; in the
		// other order abje would work on freed memory.
		abje((tl.detail.dxr*)c);
		if ((flags & 1) != 0)
		{
			// 216 is the size handed to the sized delete, so it has to equal the size the block
			// was allocated with.
			delete(c, 216uL);
		}
		return c;
	}

	/// <summary>
	/// Copies the pointer stored at _Val into c; _Nz is never read and only selects this overload.
	/// _Val keeps its value, so both locations refer to the object until one of them is cleared.
	/// </summary>
	internal static unsafe std.StdRecord13* ConstructFromPointer(std.StdRecord13* c, std._Zero_then_variadic_args_t _Nz, djinni.detail.DetailSlot24Part13** _Val)
	{
		*(long*)c = *(long*)_Val;
		return c;
	}

	/// <summary>
	/// Writes the value at _New_val into _Val and returns what _Val held. Example: _Val holding
	/// 0x10 and _New_val holding 0x20 leaves _Val at 0x20 and returns 0x10. Plain reads and writes
	/// are used, with no interlocked operation.
	/// </summary>
	internal static unsafe djinni.detail.DetailSlot24Part13* ExchangePointer(djinni.detail.DetailSlot24Part13** _Val, void** _New_val)
	{
		long result = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (djinni.detail.DetailSlot24Part13*)result;
	}

	/// <summary>
	/// Same exchange as the overload above, applied to dyf pointers.
	/// </summary>
	internal static unsafe djinni.detail.dyf* ExchangePointer(djinni.detail.dyf** _Val, djinni.detail.dyf** _New_val)
	{
		long result = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (djinni.detail.dyf*)result;
	}

	internal static unsafe tl.detail.dxi* Forward(tl.detail.dxi* _Arg)
	{
		return _Arg;
	}

	internal static unsafe tl.ExpectedValue* CastToBase(tl.detail.dxk* c)
	{
		return (tl.ExpectedValue*)c;
	}

	/// <summary>
	/// Views c as std.dyg and delegates to abms; the nullopt_t argument is never read and only
	/// picks this overload.
	/// </summary>
	internal static unsafe std.dxv* AssignNullopt(std.dxv* c, std.nullopt_t _)
	{
		abms((std.dyg*)c);
		return c;
	}

	/// <summary>
	/// Returns the same address typed as Error; nothing here checks which alternative the expected
	/// object holds.
	/// </summary>
	internal static unsafe melranex.locker.bindings.Error* CastToError(tl.dwx* c)
	{
		return (melranex.locker.bindings.Error*)c;
	}

	internal static unsafe djinni.detail.DetailSlot24Part13** Forward(djinni.detail.DetailSlot24Part13** _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.TracedBackMarkedNode* Forward(melranex.locker.bindings.TracedBackMarkedNode* _Val)
	{
		return _Val;
	}

	internal static unsafe tl.detail.dxi* Forward2(tl.detail.dxi* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns the same address typed as TracedBackMarkedNode, again without checking which
	/// alternative the expected object holds.
	/// </summary>
	internal static unsafe melranex.locker.bindings.TracedBackMarkedNode* CastToTracedBackMarkedNode(tl.dwx* c)
	{
		return (melranex.locker.bindings.TracedBackMarkedNode*)c;
	}

	internal static unsafe melranex.locker.bindings.TracedBackMarkedNode* Forward2(melranex.locker.bindings.TracedBackMarkedNode* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Swaps the two 64-bit words through a temporary. When both arguments are the same address the
	/// word ends up unchanged.
	/// </summary>
	internal static unsafe void SwapPointers(djinni.detail.dxo** _Left, djinni.detail.dxo** _Right)
	{
		long num = *(long*)_Left;
		*(long*)_Left = *(long*)_Right;
		*(long*)_Right = num;
	}

	internal static unsafe melranex.locker.bindings.TracedBackMarkedNode* CastToTracedBackMarkedNode(tl.detail.dxk* c)
	{
		return (melranex.locker.bindings.TracedBackMarkedNode*)c;
	}

	internal static unsafe tl.ExpectedValue* CastToBase(tl.dwx* c)
	{
		return (tl.ExpectedValue*)c;
	}

	internal static unsafe std.dya* Forward(std.dya* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.detail.dxo** Forward(djinni.detail.dxo** _Arg)
	{
		return _Arg;
	}

	internal static unsafe tl.dwx* CastToExpected(std.dya* c)
	{
		return (tl.dwx*)c;
	}

	internal static unsafe tl.dwx* Forward2(tl.dwx* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same abky delegation as the assignment overloads above, but returns nothing.
	/// </summary>
	internal static unsafe void AssignExpectedInPlace(tl.dwx* _Obj, tl.dwx* _Val)
	{
		abky((tl.detail.dxi*)_Obj, (tl.detail.dxi*)_Val);
	}

	internal static unsafe tl.dwx* Forward3(tl.dwx* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Same abky delegation, returning _Location so the call can be used as an expression.
	/// </summary>
	internal static unsafe tl.dwx* AssignExpectedAndReturn(tl.dwx* _Location, tl.dwx* _Val)
	{
		abky((tl.detail.dxi*)_Location, (tl.detail.dxi*)_Val);
		return _Location;
	}

	/// <summary>
	/// The PlacementNew overloads ignore the size and tag arguments and return _Where, so the
	/// object is built in memory the caller already holds.
	/// </summary>
	internal static unsafe void* PlacementNew(ulong _0, void* _Where, dl.__clr_placement_new_t _2)
	{
		return _Where;
	}

	internal static unsafe melranex.locker.bindings.TraceResolution* Forward(melranex.locker.bindings.TraceResolution* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Converts by a plain enum cast, so the two enums must keep the same numeric values; a value
	/// with no match in the target enum passes through as its number and does not fail.
	/// </summary>
	internal static ralveria.TraceResolution ToCoreTraceResolution(melranex.locker.bindings.TraceResolution v)
	{
		return (ralveria.TraceResolution)v;
	}

	/// <summary>
	/// The reverse cast, with the same rule about matching numeric values.
	/// </summary>
	internal static melranex.locker.bindings.TraceResolution ToBindingsTraceResolution(ralveria.TraceResolution v)
	{
		return (melranex.locker.bindings.TraceResolution)v;
	}

	internal static unsafe void* PlacementNew(ulong _0, void* _Where, bv.__clr_placement_new_t _2)
	{
		return _Where;
	}

	internal static unsafe melranex.locker.bindings.TracedNodeTransaction* GetTransactionPointer(std.CppTracedNodeTransaction* c)
	{
		return (melranex.locker.bindings.TracedNodeTransaction*)(*(long*)c);
	}

	internal static unsafe djinni.dzn* Forward(djinni.dzn* _Arg)
	{
		return (djinni.dzn*)_Arg;
	}

	internal static unsafe std.CppTracedNodeTransaction* Forward(std.CppTracedNodeTransaction* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Delegates to abou to obtain the managed proxy for the native reference.
	/// </summary>
	internal static unsafe ralveria.TracedNodeTransactionCppProxy WrapTracedNodeTransaction(std.CppTracedNodeTransaction* cppRef)
	{
		return abou(cppRef);
	}

	/// <summary>
	/// Passes the raw word at c to abpw and returns its result as a one-byte bool.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasPromiseValue(djinni.Layout66.Slot16Part66* c)
	{
		return abpw(*(long*)c);
	}

	/// <summary>
	/// Gets a handle for __promise_cs from CreateDzuHandle, then copies it into c through
	/// CopyGCHandle, which allocates another GCHandle to the same target.
	/// </summary>
	internal static unsafe djinni.Layout50.Slot8Part50* AssignFromPromise(djinni.Layout50.Slot8Part50* c, djinni.dzu* __promise_cs)
	{
		eao* handle = (eao*)CreateDzuHandle(__promise_cs);
		CopyGCHandle((eao*)c, handle);
		return c;
	}

	/// <summary>
	/// Copies the handle from _Other into c with a fresh GCHandle, so both slots must be released
	/// separately.
	/// </summary>
	internal static unsafe djinni.Layout50.Slot8Part50* AssignFromHandle(djinni.Layout50.Slot8Part50* c, djinni.Layout50.Slot8Part50* _Other)
	{
		CopyGCHandle((eao*)c, (eao*)_Other);
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasValue(std.CppTracedNodeTransaction* c)
	{
		// Any non-zero word counts as a transaction being present.
		if (*(long*)c != 0L)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both ReleaseNodeTaskHandle overloads view the slot as eao and pass it to FreeTaskHandle,
	/// which frees the handle and zeroes the word.
	/// </summary>
	internal static unsafe void ReleaseNodeTaskHandle(djinni.dzu* c)
	{
		FreeTaskHandle((eao*)c);
	}

	/// <summary>
	/// This and the ReleaseExpectedNodeBase overloads all view their argument as tl.detail.eal and
	/// pass it to abpm, the same cleanup that DeleteExpectedNode runs.
	/// </summary>
	internal static unsafe void ReleaseExpectedNode(tl.dzr* c)
	{
		abpm((tl.detail.eal*)c);
	}

	internal static unsafe void ReleaseExpectedNodeBase(tl.detail.eaa* c)
	{
		abpm((tl.detail.eal*)c);
	}

	internal static unsafe void ReleaseExpectedNodeBase(tl.detail.eab* c)
	{
		abpm((tl.detail.eal*)c);
	}

	internal static unsafe void ReleaseExpectedNodeBase(tl.detail.eac* c)
	{
		abpm((tl.detail.eal*)c);
	}

	internal static unsafe void ReleaseExpectedNodeBase(tl.detail.ead* c)
	{
		abpm((tl.detail.eal*)c);
	}

	internal static unsafe void ReleaseExpectedNodeBase(tl.detail.eae* c)
	{
		abpm((tl.detail.eal*)c);
	}

	internal static unsafe void ReleaseNodeTaskHandle(djinni.Layout50.Slot8Part50* c)
	{
		FreeTaskHandle((eao*)c);
	}

	/// <summary>
	/// Cleanup always runs. The 32-byte block is released only when bit 0 of flags is set.
	/// </summary>
	internal static unsafe void* DeleteNodeTaskHandle(djinni.pi.NativeTracedNodeTransaction* c, uint flags)
	{
		// abpy runs before the optional delete, so cleanup never works on memory that has already
		// been released.
		abpy(c);
		if ((flags & 1) != 0)
		{
			// 32 bytes is the size handed to the sized delete for this block.
			delete(c, 32uL);
		}
		return c;
	}

	internal static unsafe std.CppTracedNodeTransaction* Forward2(std.CppTracedNodeTransaction* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.dzu* Forward(djinni.dzu* _Arg)
	{
		return (djinni.dzu*)_Arg;
	}

	internal static unsafe djinni.detail.eai* GetDetailPointer(std.dzt* c)
	{
		return (djinni.detail.eai*)(*(long*)c);
	}

	internal static unsafe djinni.Layout50.Slot8Part50* Forward(djinni.Layout50.Slot8Part50* _Arg)
	{
		return (djinni.Layout50.Slot8Part50*)_Arg;
	}

	internal static unsafe std.dzt* Forward(std.dzt* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.Layout18.Slot16Part18* Forward(djinni.Layout18.Slot16Part18* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.Layout18.Slot16Part18* Forward2(djinni.Layout18.Slot16Part18* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Reads the pointer out of _Right, zeroes _Right, then hands the pointer to abrc for c.
	/// Because _Right is cleared, only c refers to the object after the move.
	/// </summary>
	internal static unsafe std.eaj* MoveAssignPointer(std.eaj* c, std.StdRecord46* _Right)
	{
		djinni.detail.DetailSlot24Part14* ptr = (djinni.detail.DetailSlot24Part14*)(*(long*)_Right);
		*(long*)_Right = 0L;
		abrc(c, (djinni.detail.eaz*)ptr);
		return (std.eaj*)c;
	}

	/// <summary>
	/// Frees the GCHandle and zeroes the word. A second call then reads zero, and converting zero
	/// to a GCHandle throws InvalidOperationException, so a slot is never freed twice.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeTaskHandle(eao* c)
	{
		IntPtr intPtr = (IntPtr)(*(long*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(long*)c = 0L;
	}

	/// <summary>
	/// Returns the Task of the TracedNode source; awaiting it waits until SetNodeTaskResult
	/// completes the source.
	/// </summary>
	internal static unsafe Task<ralveria.Result<ralveria.TracedNode>> GetNodeTask(djinni.dzu* c)
	{
		return GetNodeTaskSource((eao*)c).Task;
	}

	/// <summary>
	/// Converts the native expected value with abrj before completing the source. SetResult throws
	/// InvalidOperationException if the task is already complete, so this may succeed only once per
	/// source; continuations run asynchronously because of the creation option.
	/// </summary>
	internal static unsafe void SetNodeTaskResult(djinni.dzu* c, tl.dzr* cpp)
	{
		TaskCompletionSource<ralveria.Result<ralveria.TracedNode>> tcs = GetNodeTaskSource((eao*)c);
		ralveria.Result<ralveria.TracedNode> result = abrj(cpp);
		tcs.SetResult(result);
	}

	/// <summary>
	/// Copies ctcs into c with a fresh GCHandle; the previous word in c is overwritten without
	/// being freed.
	/// </summary>
	internal static unsafe djinni.dzu* AssignNodeTaskHandle(djinni.dzu* c, djinni.dzu* ctcs)
	{
		CopyGCHandle((eao*)c, (eao*)ctcs);
		return c;
	}

	/// <summary>
	/// TracedNode counterpart of the creator above: a new source with asynchronous continuations,
	/// held by a normal GCHandle written to c.
	/// </summary>
	internal static unsafe djinni.dzu* CreateNodeTaskHandle(djinni.dzu* c)
	{
		var ptr = (nint)GCHandle.Alloc(new TaskCompletionSource<ralveria.Result<ralveria.TracedNode>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)ptr.ToPointer();
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasValue(std.dzt* c)
	{
		if (*(long*)c != 0L)
		{
			return true;
		}
		return false;
	}

	internal static unsafe melranex.locker.bindings.TracedNodeTransaction* GetTransactionPointer(std.bxm* c)
	{
		return (melranex.locker.bindings.TracedNodeTransaction*)(*(long*)c);
	}

	/// <summary>
	/// The dzr, eaa and eab assignment overloads view both operands as tl.detail.eac, delegate to
	/// abre and return the destination.
	/// </summary>
	internal static unsafe tl.dzr* AssignExpectedNode(tl.dzr* c, tl.dzr* rhs)
	{
		abre((tl.detail.eac*)c, (tl.detail.eac*)rhs);
		return c;
	}

	internal static unsafe tl.detail.eaa* AssignExpectedNodeBase(tl.detail.eaa* c, tl.detail.eaa* rhs)
	{
		abre((tl.detail.eac*)c, (tl.detail.eac*)rhs);
		return c;
	}

	internal static unsafe tl.detail.eab* AssignExpectedNodeBase(tl.detail.eab* c, tl.detail.eab* rhs)
	{
		abre((tl.detail.eac*)c, (tl.detail.eac*)rhs);
		return c;
	}

	internal static unsafe std.eav* ConstructFromArg(std.eav* c, std.eaw* _)
	{
		return c;
	}

	/// <summary>
	/// Stores _Ptr without releasing the previous pointer in c; ReleasePointer reads it back and
	/// clears it.
	/// </summary>
	internal static unsafe std.StdRecord46* SetPointer(std.StdRecord46* c, djinni.detail.DetailSlot24Part14* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}

	internal static unsafe std.eaw* Forward(std.eaw* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Views both operands as std.eaq, delegates to abqr and returns c.
	/// </summary>
	internal static unsafe std.eap* AssignOptionalNode(std.eap* c, std.eap* _)
	{
		abqr((std.eaq*)c, (std.eaq*)_);
		return (std.eap*)c;
	}

	internal static unsafe tl.dzr* Forward(tl.dzr* _Arg)
	{
		return _Arg;
	}

	internal static unsafe eao* Forward(eao* _Arg)
	{
		return (eao*)_Arg;
	}

	internal static unsafe melranex.locker.bindings.TracedNodeTransaction* GetTransactionPointer2(std.CppTracedNodeTransaction* ptr)
	{
		return (melranex.locker.bindings.TracedNodeTransaction*)(*(long*)ptr);
	}

	internal static unsafe std.eaw* CastToBase(std.StdRecord14* c)
	{
		return (std.eaw*)c;
	}

	/// <summary>
	/// Returns the stored pointer and zeroes the word, so the slot gives up its reference.
	/// </summary>
	internal static unsafe djinni.detail.DetailSlot24Part14* ReleasePointer(std.StdRecord46* c)
	{
		long result = *(long*)c;
		*(long*)c = 0L;
		return (djinni.detail.DetailSlot24Part14*)result;
	}

	internal static unsafe std.eav* CastToBase(std.eay* c)
	{
		return (std.eav*)c;
	}

	/// <summary>
	/// Converts the word back to a GCHandle and casts its Target to the TracedNode source; a zero
	/// word makes the conversion throw.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.TracedNode>> GetNodeTaskSource(eao* c)
	{
		IntPtr intPtr = (IntPtr)(*(long*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (TaskCompletionSource<ralveria.Result<ralveria.TracedNode>>)gCHandle.Target;
	}

	/// <summary>
	/// Allocates an independent GCHandle to the target of r and writes it to c; each of the two
	/// handles needs its own release.
	/// </summary>
	[SpecialName]
	internal static unsafe eao* CopyGCHandle(eao* c, eao* r)
	{
		IntPtr intPtr = (IntPtr)(*(long*)r);
		GCHandle target = (GCHandle)intPtr;
		nint value = (nint)GCHandle.Alloc(target.Target);
		*(long*)c = (long)value.ToPointer();
		return c;
	}

	/// <summary>
	/// Wraps a caller-supplied TracedNode source in a new GCHandle and stores it in c.
	/// </summary>
	internal static unsafe eao* AllocateGCHandle(eao* c, TaskCompletionSource<ralveria.Result<ralveria.TracedNode>> t)
	{
		nint value = (nint)GCHandle.Alloc(t);
		*(long*)c = (long)value.ToPointer();
		return c;
	}

	internal static unsafe djinni.detail.eai* GetDetailPointer(std.dzz* c)
	{
		return (djinni.detail.eai*)(*(long*)c);
	}

	/// <summary>
	/// Views both operands as std.dzz and delegates to absm.
	/// </summary>
	internal static unsafe void AssignOptionalStorage(std.dzt* c, std.dzt* _Other)
	{
		absm((std.dzz*)c, (std.dzz*)_Other);
	}

	internal static unsafe void NoOp(djinni.detail.eaz* c)
	{
	}

	internal static unsafe void* DeleteExpectedNode(tl.dzr* c, uint flags)
	{
		// abpm tears down the contents first; the 216-byte block is then released only when bit 0
		// of flags is set, and the address is returned in either case.
		abpm((tl.detail.eal*)c);
		if ((flags & 1) != 0)
		{
			delete(c, 216uL);
		}
		return c;
	}

	internal static unsafe std.StdRecord14* ConstructFromPointer(std.StdRecord14* c, std._Zero_then_variadic_args_t _Nz, djinni.detail.DetailSlot24Part14** _Val)
	{
		*(long*)c = *(long*)_Val;
		return c;
	}

	/// <summary>
	/// Writes the new value into _Val and returns the old one, with plain reads and writes.
	/// </summary>
	internal static unsafe djinni.detail.DetailSlot24Part14* ExchangePointer(djinni.detail.DetailSlot24Part14** _Val, void** _New_val)
	{
		long result = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (djinni.detail.DetailSlot24Part14*)result;
	}

	internal static unsafe djinni.detail.eaz* ExchangePointer(djinni.detail.eaz** _Val, djinni.detail.eaz** _New_val)
	{
		long result = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (djinni.detail.eaz*)result;
	}

	internal static unsafe tl.detail.eac* Forward(tl.detail.eac* _Arg)
	{
		return _Arg;
	}

	internal static unsafe tl.ExpectedValue* CastToBase(tl.detail.eae* c)
	{
		return (tl.ExpectedValue*)c;
	}

	/// <summary>
	/// Views c as std.eba and delegates to absy; the nullopt_t argument is not read.
	/// </summary>
	internal static unsafe std.eap* AssignNullopt(std.eap* c, std.nullopt_t _)
	{
		absy((std.eba*)c);
		return c;
	}

	/// <summary>
	/// Same address typed as Error, with no check of the alternative held.
	/// </summary>
	internal static unsafe melranex.locker.bindings.Error* CastToError(tl.dzr* c)
	{
		return (melranex.locker.bindings.Error*)c;
	}

	internal static unsafe djinni.detail.DetailSlot24Part14** Forward(djinni.detail.DetailSlot24Part14** _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.TracedNode* Forward(melranex.locker.bindings.TracedNode* _Val)
	{
		return _Val;
	}

	internal static unsafe tl.detail.eac* Forward2(tl.detail.eac* _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.TracedNode* CastToTracedNode(tl.dzr* c)
	{
		return (melranex.locker.bindings.TracedNode*)c;
	}

	internal static unsafe melranex.locker.bindings.TracedNode* Forward2(melranex.locker.bindings.TracedNode* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Swaps the two words through a temporary; equal addresses leave the word as it was.
	/// </summary>
	internal static unsafe void SwapPointers(djinni.detail.eai** _Left, djinni.detail.eai** _Right)
	{
		long num = *(long*)_Left;
		*(long*)_Left = *(long*)_Right;
		*(long*)_Right = num;
	}

	internal static unsafe melranex.locker.bindings.TracedNode* CastToTracedNode(tl.detail.eae* c)
	{
		return (melranex.locker.bindings.TracedNode*)c;
	}

	internal static unsafe tl.ExpectedValue* CastToBase(tl.dzr* c)
	{
		return (tl.ExpectedValue*)c;
	}

	internal static unsafe std.eau* Forward(std.eau* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.detail.eai** Forward(djinni.detail.eai** _Arg)
	{
		return _Arg;
	}

	internal static unsafe tl.dzr* CastToExpectedNode(std.eau* c)
	{
		return (tl.dzr*)c;
	}

	internal static unsafe tl.dzr* Forward2(tl.dzr* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same abre delegation as the assignment overloads, returning nothing.
	/// </summary>
	internal static unsafe void AssignExpectedNodeInPlace(tl.dzr* _Obj, tl.dzr* _Val)
	{
		abre((tl.detail.eac*)_Obj, (tl.detail.eac*)_Val);
	}

	internal static unsafe tl.dzr* Forward3(tl.dzr* _Val)
	{
		return _Val;
	}

	internal static unsafe tl.dzr* AssignExpectedNodeAndReturn(tl.dzr* _Location, tl.dzr* _Val)
	{
		abre((tl.detail.eac*)_Location, (tl.detail.eac*)_Val);
		return _Location;
	}

	internal static unsafe void* PlacementNew(ulong _0, void* _Where, cm.__clr_placement_new_t _2)
	{
		return _Where;
	}

	/// <summary>
	/// Reads the first word at c as a Transaction pointer; zero gives null.
	/// </summary>
	internal static unsafe melranex.locker.bindings.Transaction* GetTransactionPointer(std.ow* c)
	{
		return (melranex.locker.bindings.Transaction*)(*(long*)c);
	}

	internal static unsafe std.ow* Forward(std.ow* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Delegates to abty to obtain the managed proxy for the native transaction.
	/// </summary>
	internal static unsafe ralveria.TransactionCppProxy WrapTransaction(std.ow* cppRef)
	{
		return abty(cppRef);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasValue(std.ow* c)
	{
		if (*(long*)c != 0L)
		{
			return true;
		}
		return false;
	}

	internal static unsafe void* DeleteTransactionHandle(djinni.pi.NativeTransaction* c, uint flags)
	{
		// abue cleans up first; the 32-byte block is released only when bit 0 of flags is set, and
		// the address is returned either way.
		abue(c);
		if ((flags & 1) != 0)
		{
			delete(c, 32uL);
		}
		return c;
	}

	internal static unsafe std.ow* Forward2(std.ow* _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.Transaction* GetTransactionPointer(std.aau* c)
	{
		return (melranex.locker.bindings.Transaction*)(*(long*)c);
	}

	internal static unsafe a.ebv* Forward(a.ebv* _Arg)
	{
		return (a.ebv*)_Arg;
	}

	internal static unsafe melranex.locker.bindings.Transaction* GetTransactionPointer2(std.ow* ptr)
	{
		return (melranex.locker.bindings.Transaction*)(*(long*)ptr);
	}

	internal static unsafe void* PlacementNew(ulong _0, void* _Where, bw.__clr_placement_new_t _2)
	{
		return _Where;
	}

	internal static unsafe void* PlacementNew(ulong _0, void* _Where, cu.__clr_placement_new_t _2)
	{
		return _Where;
	}

	internal static unsafe void* PlacementNew(ulong _0, void* _Where, q.__clr_placement_new_t _2)
	{
		return _Where;
	}

	/// <summary>
	/// Reads the first word at c as an UnlockTransaction pointer without checking it.
	/// </summary>
	internal static unsafe melranex.locker.bindings.UnlockTransaction* GetUnlockTransactionPointer(std.czq* c)
	{
		return (melranex.locker.bindings.UnlockTransaction*)(*(long*)c);
	}

	internal static unsafe djinni.edo* Forward(djinni.edo* _Arg)
	{
		return (djinni.edo*)_Arg;
	}

	/// <summary>
	/// Delegates to abwa to obtain the managed proxy for the native unlock transaction.
	/// </summary>
	internal static unsafe ralveria.UnlockTransactionCppProxy WrapUnlockTransaction(std.czq* cppRef)
	{
		return abwa(cppRef);
	}

	/// <summary>
	/// Passes the raw word at c to abxb and returns its result as a one-byte bool.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasPromiseValue(djinni.Layout67.Slot16Part67* c)
	{
		return abxb(*(long*)c);
	}

	/// <summary>
	/// Gets a handle for __promise_cs from CreateEdvHandle, then copies it into c through
	/// CopyGCHandle, which allocates another GCHandle to the same target.
	/// </summary>
	internal static unsafe djinni.Layout51.Slot8Part51* AssignFromUnlockPromise(djinni.Layout51.Slot8Part51* c, djinni.edv* __promise_cs)
	{
		een* handle = (een*)CreateEdvHandle(__promise_cs);
		CopyGCHandle((een*)c, handle);
		return c;
	}

	internal static unsafe djinni.Layout51.Slot8Part51* AssignFromUnlockHandle(djinni.Layout51.Slot8Part51* c, djinni.Layout51.Slot8Part51* _Other)
	{
		CopyGCHandle((een*)c, (een*)_Other);
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasValue(std.czq* c)
	{
		if (*(long*)c != 0L)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both ReleaseUnlockTaskHandle overloads view the slot as een and pass it to
	/// FreeUnlockTaskHandle.
	/// </summary>
	internal static unsafe void ReleaseUnlockTaskHandle(djinni.edv* c)
	{
		FreeUnlockTaskHandle((een*)c);
	}

	internal static unsafe void ReleaseUnlockTaskHandle(djinni.Layout51.Slot8Part51* c)
	{
		FreeUnlockTaskHandle((een*)c);
	}

	internal static unsafe void* DeleteUnlockTaskHandle(djinni.pi.NativeUnlockTransaction* c, uint flags)
	{
		// abxd cleans up before the 32-byte block is optionally released when bit 0 of flags is
		// set.
		abxd(c);
		if ((flags & 1) != 0)
		{
			delete(c, 32uL);
		}
		return c;
	}

	internal static unsafe std.czq* Forward(std.czq* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.edv* Forward(djinni.edv* _Arg)
	{
		return (djinni.edv*)_Arg;
	}

	internal static unsafe djinni.detail.eeh* GetDetailPointer(std.edu* c)
	{
		return (djinni.detail.eeh*)(*(long*)c);
	}

	internal static unsafe djinni.Layout51.Slot8Part51* Forward(djinni.Layout51.Slot8Part51* _Arg)
	{
		return (djinni.Layout51.Slot8Part51*)_Arg;
	}

	internal static unsafe std.edu* Forward(std.edu* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.Layout19.Slot16Part19* Forward(djinni.Layout19.Slot16Part19* _Arg)
	{
		return _Arg;
	}

	internal static unsafe djinni.Layout19.Slot16Part19* Forward2(djinni.Layout19.Slot16Part19* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Reads the pointer out of _Right, zeroes _Right, then passes the pointer to abyi for c,
	/// leaving c as the only holder.
	/// </summary>
	internal static unsafe std.eei* MoveAssignPointer(std.eei* c, std.StdRecord47* _Right)
	{
		djinni.detail.DetailSlot24Part15* ptr = (djinni.detail.DetailSlot24Part15*)(*(long*)_Right);
		*(long*)_Right = 0L;
		abyi(c, (djinni.detail.eey*)ptr);
		return (std.eei*)c;
	}

	/// <summary>
	/// Frees the GCHandle and zeroes the word; calling it again reads zero and throws on the
	/// GCHandle conversion instead of freeing twice.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeUnlockTaskHandle(een* c)
	{
		IntPtr intPtr = (IntPtr)(*(long*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(long*)c = 0L;
	}

	/// <summary>
	/// Returns the Task of the UnlockResult source; it completes when SetUnlockTaskResult runs.
	/// </summary>
	internal static unsafe Task<ralveria.Result<ralveria.UnlockResult>> GetUnlockTask(djinni.edv* c)
	{
		return GetUnlockTaskSource((een*)c).Task;
	}

	/// <summary>
	/// Converts the native expected value with abyp and completes the source; a second completion
	/// of the same source throws InvalidOperationException.
	/// </summary>
	internal static unsafe void SetUnlockTaskResult(djinni.edv* c, tl.eds* cpp)
	{
		TaskCompletionSource<ralveria.Result<ralveria.UnlockResult>> tcs = GetUnlockTaskSource((een*)c);
		ralveria.Result<ralveria.UnlockResult> result = abyp(cpp);
		tcs.SetResult(result);
	}

	/// <summary>
	/// Copies ctcs into c with a fresh GCHandle; the earlier word in c is overwritten without being
	/// freed.
	/// </summary>
	internal static unsafe djinni.edv* AssignUnlockTaskHandle(djinni.edv* c, djinni.edv* ctcs)
	{
		CopyGCHandle((een*)c, (een*)ctcs);
		return c;
	}

	/// <summary>
	/// Creates a new UnlockResult source with asynchronous continuations and stores a normal
	/// GCHandle to it in c; FreeUnlockTaskHandle is the matching release.
	/// </summary>
	internal static unsafe djinni.edv* CreateUnlockTaskHandle(djinni.edv* c)
	{
		var ptr = (nint)GCHandle.Alloc(new TaskCompletionSource<ralveria.Result<ralveria.UnlockResult>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)ptr.ToPointer();
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasValue(std.edu* c)
	{
		if (*(long*)c != 0L)
		{
			return true;
		}
		return false;
	}

	internal static unsafe melranex.locker.bindings.UnlockTransaction* GetUnlockTransactionPointer(std.dev* c)
	{
		return (melranex.locker.bindings.UnlockTransaction*)(*(long*)c);
	}

	/// <summary>
	/// The eds, edz and eea assignment overloads view both operands as tl.detail.eeb, delegate to
	/// abyk and return the destination.
	/// </summary>
	internal static unsafe tl.eds* AssignExpectedUnlock(tl.eds* c, tl.eds* rhs)
	{
		abyk((tl.detail.eeb*)c, (tl.detail.eeb*)rhs);
		return c;
	}

	internal static unsafe tl.detail.edz* AssignExpectedUnlockBase(tl.detail.edz* c, tl.detail.edz* rhs)
	{
		abyk((tl.detail.eeb*)c, (tl.detail.eeb*)rhs);
		return c;
	}

	internal static unsafe tl.detail.eea* AssignExpectedUnlockBase(tl.detail.eea* c, tl.detail.eea* rhs)
	{
		abyk((tl.detail.eeb*)c, (tl.detail.eeb*)rhs);
		return c;
	}

	/// <summary>
	/// A_0 is never read; c is returned unchanged.
	/// </summary>
	internal static unsafe std.eeu* ConstructFromArg(std.eeu* c, std.eev* A_0)
	{
		return c;
	}

	internal static unsafe a.ob* Forward(a.ob* _Arg)
	{
		return (a.ob*)_Arg;
	}

	/// <summary>
	/// Stores _Ptr without releasing the previous pointer in c.
	/// </summary>
	internal static unsafe std.StdRecord47* SetPointer(std.StdRecord47* c, djinni.detail.DetailSlot24Part15* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}

	internal static unsafe std.eev* Forward(std.eev* _Arg)
	{
		return (std.eev*)_Arg;
	}

	/// <summary>
	/// Views both operands as std.eep, delegates to abxx and returns c.
	/// </summary>
	internal static unsafe std.eeo* AssignOptionalUnlock(std.eeo* c, std.eeo* _)
	{
		abxx((std.eep*)c, (std.eep*)_);
		return (std.eeo*)c;
	}

	internal static unsafe tl.eds* Forward(tl.eds* _Arg)
	{
		return _Arg;
	}

	internal static unsafe een* Forward(een* _Arg)
	{
		return (een*)_Arg;
	}

	internal static unsafe melranex.locker.bindings.UnlockTransaction* GetUnlockTransactionPointer2(std.czq* ptr)
	{
		return (melranex.locker.bindings.UnlockTransaction*)(*(long*)ptr);
	}

	internal static unsafe std.eev* CastToBase(std.StdRecord15* c)
	{
		return (std.eev*)c;
	}

	/// <summary>
	/// Returns the stored pointer and zeroes the slot, passing ownership to the caller.
	/// </summary>
	internal static unsafe djinni.detail.DetailSlot24Part15* ReleasePointer(std.StdRecord47* c)
	{
		long result = *(long*)c;
		*(long*)c = 0L;
		return (djinni.detail.DetailSlot24Part15*)result;
	}

	internal static unsafe std.eeu* CastToBase(std.eex* c)
	{
		return (std.eeu*)c;
	}

	/// <summary>
	/// Converts the word back to a GCHandle and casts its Target to the UnlockResult source; a zero
	/// word makes the conversion throw.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.UnlockResult>> GetUnlockTaskSource(een* c)
	{
		IntPtr intPtr = (IntPtr)(*(long*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (TaskCompletionSource<ralveria.Result<ralveria.UnlockResult>>)gCHandle.Target;
	}

	/// <summary>
	/// Allocates an independent GCHandle to the target of r and writes it to c, so both slots hold
	/// live handles that are released separately.
	/// </summary>
	[SpecialName]
	internal static unsafe een* CopyGCHandle(een* c, een* r)
	{
		IntPtr intPtr = (IntPtr)(*(long*)r);
		GCHandle target = (GCHandle)intPtr;
		nint value = (nint)GCHandle.Alloc(target.Target);
		*(long*)c = (long)value.ToPointer();
		return c;
	}

	/// <summary>
	/// Wraps a caller-supplied UnlockResult source in a new GCHandle and stores it in c.
	/// </summary>
	internal static unsafe een* AllocateGCHandle(een* c, TaskCompletionSource<ralveria.Result<ralveria.UnlockResult>> t)
	{
		nint value = (nint)GCHandle.Alloc(t);
		*(long*)c = (long)value.ToPointer();
		return c;
	}

	internal static unsafe djinni.detail.eeh* GetDetailPointer(std.edy* c)
	{
		return (djinni.detail.eeh*)(*(long*)c);
	}

	/// <summary>
	/// Views both operands as std.edy and delegates to abzs.
	/// </summary>
	internal static unsafe void AssignOptionalStorage(std.edu* c, std.edu* _Other)
	{
		abzs((std.edy*)c, (std.edy*)_Other);
	}

	/// <summary>
	/// Has no body; calling it leaves c untouched.
	/// </summary>
	internal static unsafe void NoOp(djinni.detail.eey* c)
	{
	}
}
