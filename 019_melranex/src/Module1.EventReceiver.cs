/*
 * Connects native event-receiver, task, optional and vector structures to managed objects by
 * reading and writing the first 64-bit word of each native cell, which holds either a raw pointer
 * or an IntPtr made by GCHandle.ToIntPtr. Create and Store helpers allocate a GCHandle to a
 * TaskCompletionSource or receiver and write it into a cell. Get helpers turn that word back into
 * a handle and cast its Target. Copy helpers allocate a second handle to the same target, and Free
 * helpers release the handle and zero the word. The remaining methods do construct, move, release,
 * swap and destroy steps on pointer-sized cells. A move reads the source word and zeroes it, so
 * only one cell keeps the pointer, and each handle written into a cell needs its own Free.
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
    /// Allocates a normal GCHandle to a new TaskCompletionSource&lt;object&gt;, writes its IntPtr
    /// into the first word of c and returns c. RunContinuationsAsynchronously stops code awaiting
    /// the task from running inline on the thread that later calls SetResult through CompleteTask.
    /// The handle keeps the source reachable until FreeTask or FreeTaskSource releases it.
    /// </summary>
    unsafe internal static global::Djinni.TaskHandle2* CreateTask(global::Djinni.TaskHandle2* c)
    {
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc((object)new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously)));
        *(long*)c = (long)handle;
        return c;
    }

    /// <summary>
    /// Finishes the task with a null result. Every copied handle points at the same
    /// TaskCompletionSource, so a second SetResult through any copy throws
    /// InvalidOperationException: completion can happen only once per source.
    /// </summary>
    unsafe internal static void CompleteTask(global::Djinni.TaskHandle2* c)
    {
        GetTaskSource((global::GcHandleCopy*)c).SetResult(null);
    }

    /// <summary>
    /// Reads the source behind the handle and returns its Task. Calls through c or through any copy
    /// made by CopyTask or CopyTaskHandle return the same Task instance.
    /// </summary>
    unsafe internal static Task GetTask(global::Djinni.TaskHandle2* c)
    {
        return GetTaskSource((global::GcHandleCopy*)c).Task;
    }

    /// <summary>
    /// Passes the raw first word of the slot to IsHandleValid. The U1 attribute marshals the answer
    /// as a single byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool HasTaskSlotValue(global::Djinni.Layout84.Slot16Part84* c)
    {
        return IsHandleValid(*(long*)c);
    }

    /// <summary>
    /// Fills slot c with a new GCHandle to the same TaskCompletionSource that the cell returned by
    /// addb(__promise_cs) refers to. The source keeps its own handle, so c and the source each need
    /// a separate FreeTaskSlot or FreeTask later.
    /// </summary>
    unsafe internal static global::Djinni.Layout22.Slot8Part22* CopyTaskHandle(global::Djinni.Layout22.Slot8Part22* c, global::Djinni.TaskHandle2* __promise_cs)
    {
        global::Djinni.TaskHandle2* csProxyObj = addb(__promise_cs);
        CopyGcHandle((global::GcHandleCopy*)c, (global::GcHandleCopy*)csProxyObj);
        return c;
    }

    /// <summary>
    /// Copy-constructs one task handle from another through CopyGcHandle. Afterwards c and A_0 each
    /// own a handle to one shared source.
    /// </summary>
    unsafe internal static global::Djinni.TaskHandle2* CopyTask(global::Djinni.TaskHandle2* c, global::Djinni.TaskHandle2* A_0)
    {
        CopyGcHandle((global::GcHandleCopy*)c, (global::GcHandleCopy*)A_0);
        return c;
    }

    /// <summary>
    /// Same copy as CopyTask, applied to the slot layout rather than the handle layout.
    /// </summary>
    unsafe internal static global::Djinni.Layout22.Slot8Part22* CopyTaskSlot(global::Djinni.Layout22.Slot8Part22* c, global::Djinni.Layout22.Slot8Part22* A_0)
    {
        CopyGcHandle((global::GcHandleCopy*)c, (global::GcHandleCopy*)A_0);
        return c;
    }

    /// <summary>
    /// Frees only the handle stored in c and zeroes it. A TaskCompletionSource still referenced by
    /// another copied handle stays reachable.
    /// </summary>
    unsafe internal static void FreeTask(global::Djinni.TaskHandle2* c)
    {
        FreeTaskSource((global::GcHandleCopy*)c);
    }

    unsafe internal static void FreeTaskSlot(global::Djinni.Layout22.Slot8Part22* c)
    {
        FreeTaskSource((global::GcHandleCopy*)c);
    }

    /// <summary>
    /// Releases the receiver's GCHandle and zeroes the cell through FreeHandle.
    /// </summary>
    unsafe internal static void FreeReceiverHandle(global::Djinni.NativeHandleStruct* c)
    {
        FreeHandle((global::NativeHandleBase*)c);
    }

    /// <summary>
    /// Performs no cleanup. Any GCHandle tied to a receiver has to be released through
    /// FreeReceiverHandle or FreeHandle.
    /// </summary>
    unsafe internal static void DestroyNativeReceiver(global::melranex.locker.bindings.EventReceiver* c)
    {
    }

    /// <summary>
    /// Gives c its own handle to the receiver held by A_0. Both cells must be freed separately.
    /// </summary>
    unsafe internal static global::Djinni.NativeHandleStruct* CopyReceiverHandle(global::Djinni.NativeHandleStruct* c, global::Djinni.NativeHandleStruct* A_0)
    {
        CopyHandle((global::NativeHandleBase*)c, (global::NativeHandleBase*)A_0);
        return c;
    }

    /// <summary>
    /// Forward helpers such as this one return their argument pointer unchanged, so calling them
    /// neither copies data nor changes which cell owns a handle.
    /// </summary>
    unsafe internal static global::Djinni.TaskHandle2* ForwardTaskHandle(global::Djinni.TaskHandle2* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::Djinni.Layout22.Slot8Part22* ForwardTaskSlot(global::Djinni.Layout22.Slot8Part22* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::Djinni.TaskLayout.TaskTiSlot* ForwardTaskTiSlot(global::Djinni.TaskLayout.TaskTiSlot* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// The Move variants also return the pointer unchanged. Ownership actually passes in the
    /// MoveConstruct, MoveOptional and Release helpers, which zero the source word.
    /// </summary>
    unsafe internal static global::Djinni.TaskLayout.TaskTiSlot* MoveTaskTiSlot(global::Djinni.TaskLayout.TaskTiSlot* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Moves the pointer held by _Right into c. It reads the pointer, zeroes _Right so that cell no
    /// longer refers to it, then hands it to ResetDetailPtr for c. Example: _Right holds P before
    /// the call; afterwards c has received P and _Right holds 0.
    /// </summary>
    unsafe internal static global::StdLib.UniqueDetailPtr* MoveConstructDetailPtr(global::StdLib.UniqueDetailPtr* c, global::StdLib.StdRecord64* _Right)
    {
        global::Djinni.detail.DetailSlot24Part32* _Ptr = *(global::Djinni.detail.DetailSlot24Part32**)_Right;
        *(long*)_Right = 0;
        ResetDetailPtr(c, (global::Djinni.detail.DetailBase*)_Ptr);
        return c;
    }

    unsafe internal static global::Djinni.NativeHandleStruct* ForwardReceiverHandle(global::Djinni.NativeHandleStruct* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::Djinni.TaskEntry* ForwardTaskEntry(global::Djinni.TaskEntry* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::StdLib.OptionalHandle* ForwardOptionalHandle(global::StdLib.OptionalHandle* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// A non-zero first word means the optional holds a handle, and zero means empty.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool HasOptionalHandle(global::StdLib.OptionalHandle* c)
    {
        return *(long*)c != 0;
    }

    /// <summary>
    /// Returns the raw receiver pointer stored in the cell. This value is a plain pointer, not a
    /// GCHandle.
    /// </summary>
    unsafe internal static global::melranex.locker.bindings.EventReceiver* GetReceiverPointer(global::StdLib.ReceiverPointerCell* c)
    {
        return *(global::melranex.locker.bindings.EventReceiver**)c;
    }

    /// <summary>
    /// Turns the stored word back into a GCHandle, frees it and zeroes the word so the cell reads
    /// as empty afterwards. GCHandle.FromIntPtr throws InvalidOperationException on a zero word, so
    /// the cell must hold an allocated handle when this is called.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    unsafe internal static void FreeHandle(global::NativeHandleBase* c)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)c));
        handle.Free();
        *(long*)c = 0;
    }

    /// <summary>
    /// Allocates a new GCHandle to r's target instead of copying the integer. Copying the integer
    /// would make c and r share one handle, and freeing either cell would then break the other.
    /// After the call each cell owns its own handle and needs its own FreeHandle.
    /// </summary>
    [SpecialName]
    unsafe internal static global::NativeHandleBase* CopyHandle(global::NativeHandleBase* c, global::NativeHandleBase* r)
    {
        GCHandle source = GCHandle.FromIntPtr(new IntPtr(*(long*)r));
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target));
        *(long*)c = (long)handle;
        return c;
    }

    /// <summary>
    /// Resolves the handle to its managed receiver through GetReceiverTarget. The cast throws
    /// InvalidCastException if the target has another type.
    /// </summary>
    unsafe internal static global::ralveria.EventReceiver GetReceiver(global::Djinni.NativeHandleStruct* c)
    {
        return GetReceiverTarget((global::NativeHandleBase*)c);
    }

    unsafe internal static global::Djinni.NativeHandleStruct* CreateReceiverHandle(global::Djinni.NativeHandleStruct* c, global::ralveria.EventReceiver @ref)
    {
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc((object)@ref));
        *(long*)c = (long)handle;
        return c;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool HasCppEventReceiver(global::StdLib.CppEventReceiver* c)
    {
        return *(long*)c != 0;
    }

    /// <summary>
    /// Reverses StoreTaskSource and CreateTask. It reads the word as a handle and casts its Target
    /// back to TaskCompletionSource&lt;object&gt;.
    /// </summary>
    [SecuritySafeCritical]
    unsafe internal static TaskCompletionSource<object> GetTaskSource(global::GcHandleCopy* c)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)c));
        return (TaskCompletionSource<object>)handle.Target;
    }

    /// <summary>
    /// Shared by FreeTask and FreeTaskSlot. It frees the handle, then zeroes the word so the cell
    /// reads as empty.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    unsafe internal static void FreeTaskSource(global::GcHandleCopy* c)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)c));
        handle.Free();
        *(long*)c = 0;
    }

    /// <summary>
    /// Works like CreateTask but wraps a TaskCompletionSource supplied by the caller. The caller's
    /// reference and the new handle point at the same object.
    /// </summary>
    unsafe internal static global::GcHandleCopy* StoreTaskSource(global::GcHandleCopy* c, TaskCompletionSource<object> t)
    {
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc((object)t));
        *(long*)c = (long)handle;
        return c;
    }

    /// <summary>
    /// Zero in the first word means the cell is empty, and any other value means it holds
    /// something.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool HasThCell(global::StdLib.OptionalThCell* c)
    {
        return *(long*)c != 0;
    }

    /// <summary>
    /// The allocator carries no state, so nothing is copied from A_0 and c is returned as given.
    /// </summary>
    unsafe internal static global::StdLib.DetailAllocator* ConstructDetailAllocator(global::StdLib.DetailAllocator* c, global::StdLib.DetailAllocatorSource* A_0)
    {
        return c;
    }

    /// <summary>
    /// Stores _Ptr as the record's pointer. ReleaseDetailRecord reads that pointer back and zeroes
    /// it, and MoveConstructDetailPtr moves it out.
    /// </summary>
    unsafe internal static global::StdLib.StdRecord64* ConstructDetailRecord(global::StdLib.StdRecord64* c, global::Djinni.detail.DetailSlot24Part32* _Ptr)
    {
        *(global::Djinni.detail.DetailSlot24Part32**)c = _Ptr;
        return c;
    }

    unsafe internal static global::StdLib.DetailAllocatorSource* ForwardDetailAllocatorSource(global::StdLib.DetailAllocatorSource* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::Djinni.NativeHandleStruct* MoveReceiverHandle(global::Djinni.NativeHandleStruct* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same lookup as GetReceiver, through GetReceiverTarget.
    /// </summary>
    unsafe internal static global::ralveria.EventReceiver ReceiverFromHandle(global::Djinni.NativeHandleStruct* ptr)
    {
        return GetReceiverTarget((global::NativeHandleBase*)ptr);
    }

    unsafe internal static global::ralveria.EventReceiverCsProxy* GetProxyPointer(global::StdLib.ProxyPointerCell* c)
    {
        return *(global::ralveria.EventReceiverCsProxy**)c;
    }

    /// <summary>
    /// Shared by GetReceiver, ReceiverFromHandle and HasReceiver. The first word must hold an
    /// allocated handle, or FromIntPtr throws.
    /// </summary>
    [SecuritySafeCritical]
    unsafe internal static global::ralveria.EventReceiver GetReceiverTarget(global::NativeHandleBase* c)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)c));
        return (global::ralveria.EventReceiver)handle.Target;
    }

    unsafe internal static global::NativeHandleBase* StoreReceiver(global::NativeHandleBase* c, global::ralveria.EventReceiver t)
    {
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc((object)t));
        *(long*)c = (long)handle;
        return c;
    }

    /// <summary>
    /// Returns true only when the handle's target is not null. A handle made from a null receiver
    /// gives false, but a zeroed cell makes FromIntPtr throw instead.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool HasReceiver(global::Djinni.NativeHandleStruct* c)
    {
        return GetReceiverTarget((global::NativeHandleBase*)c) != null;
    }

    /// <summary>
    /// Reinterprets the record's own address as the allocator, so the allocator is taken to sit at
    /// offset zero.
    /// </summary>
    unsafe internal static global::StdLib.DetailAllocatorSource* GetDetailAllocator(global::StdLib.StdRecord32* c)
    {
        return (global::StdLib.DetailAllocatorSource*)c;
    }

    /// <summary>
    /// Returns the stored pointer and zeroes the record, so the caller takes the pointer over.
    /// Example: the record holds P, the call returns P, and the record then holds 0.
    /// </summary>
    unsafe internal static global::Djinni.detail.DetailSlot24Part32* ReleaseDetailRecord(global::StdLib.StdRecord64* c)
    {
        global::Djinni.detail.DetailSlot24Part32* _Ptr = *(global::Djinni.detail.DetailSlot24Part32**)c;
        *(long*)c = 0;
        return _Ptr;
    }

    /// <summary>
    /// Performs no cleanup for this type.
    /// </summary>
    unsafe internal static void DestroyDetailBase(global::Djinni.detail.DetailBase* c)
    {
    }

    unsafe internal static global::Native.TextCell* ForwardTextCell(global::Native.TextCell* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies the 64-bit pointer from *e into c. It does not clear *e, so this is a copy, not a
    /// move.
    /// </summary>
    unsafe internal static global::StdLib.StdRecord32* ConstructStdRecord32(global::StdLib.StdRecord32* c, global::StdLib._Zero_then_variadic_args_t __unnamed000, global::Djinni.detail.DetailSlot24Part32** e)
    {
        *(long*)c = *(long*)e;
        return c;
    }

    unsafe internal static global::ralveria.EventReceiverCsProxy* ForwardProxy(global::ralveria.EventReceiverCsProxy* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Writes the new pointer value and returns the old one. Example: *_Val is A and *_New_val is
    /// B; afterwards *_Val is B and the call returns A.
    /// </summary>
    unsafe internal static global::Djinni.detail.DetailSlot24Part32* ExchangeDetailPointer(global::Djinni.detail.DetailSlot24Part32** _Val, void** _New_val)
    {
        global::Djinni.detail.DetailSlot24Part32* old = *_Val;
        *(long*)_Val = *(long*)_New_val;
        return old;
    }

    unsafe internal static global::Djinni.detail.DetailSlot24Part32** ForwardDetailPointer(global::Djinni.detail.DetailSlot24Part32** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Initializes the proxy at _Obj from handle c through InitProxy and discards the returned
    /// pointer.
    /// </summary>
    unsafe internal static void ConstructProxy(global::ralveria.EventReceiverCsProxy* _Obj, global::Djinni.DjinniHandle* c)
    {
        InitProxy(_Obj, c);
    }

    /// <summary>
    /// Does the same work as ConstructProxy but returns the constructed location.
    /// </summary>
    unsafe internal static global::ralveria.EventReceiverCsProxy* ConstructProxyAt(global::ralveria.EventReceiverCsProxy* _Location, global::Djinni.DjinniHandle* c)
    {
        return InitProxy(_Location, c);
    }

    /// <summary>
    /// Returns _Where unchanged. The object is built into memory the caller already holds, so
    /// nothing is allocated and the size argument is ignored.
    /// </summary>
    unsafe internal static void* PlacementNew(ulong __unnamed000, void* _Where, global::PlacementScope1.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Each DestroyBlock24 variant in this group views its cell as the same OptionalBlockStorage
    /// and resets it through ResetOptionalBlock.
    /// </summary>
    unsafe internal static void DestroyOptionalBlock24(global::StdLib.OptionalBlock24* c)
    {
        ResetOptionalBlock((global::StdLib.OptionalBlockStorage*)c);
    }

    unsafe internal static void DestroyBlock24_123(global::StdLib.OpaqueBlock24_123* c)
    {
        ResetOptionalBlock((global::StdLib.OptionalBlockStorage*)c);
    }

    unsafe internal static void DestroyBlock24_41(global::StdLib.OpaqueBlock24_41* c)
    {
        ResetOptionalBlock((global::StdLib.OptionalBlockStorage*)c);
    }

    unsafe internal static void DestroyBlock24_82(global::StdLib.OpaqueBlock24_82* c)
    {
        ResetOptionalBlock((global::StdLib.OptionalBlockStorage*)c);
    }

    unsafe internal static void DestroyBlock24_1(global::StdLib.OpaqueBlock24_1* c)
    {
        ResetOptionalBlock((global::StdLib.OptionalBlockStorage*)c);
    }

    unsafe internal static void DestroyBlock24Tail(global::StdLib.OpaqueBlock24Tail* c)
    {
        ResetOptionalBlock((global::StdLib.OptionalBlockStorage*)c);
    }

    /// <summary>
    /// Compares an optional with an empty value by checking only whether its first word is zero.
    /// The second argument is never read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool IsNullOpt(global::StdLib.OptionalValue* _Left, void* __unnamed001)
    {
        return *(long*)_Left == 0;
    }

    /// <summary>
    /// Copies the InPlace tag into a local and builds the block from _Right through
    /// ConstructOptionalBlockInPlace. The ConstructBlock24 overloads below do the same with a tag
    /// supplied by the caller.
    /// </summary>
    unsafe internal static global::StdLib.OptionalBlock24* ConstructOptionalBlock24(global::StdLib.OptionalBlock24* c, global::StdLib.OptionalValue* _Right)
    {
        global::StdLib.in_place_t inPlace = InPlace;
        ConstructOptionalBlockInPlace((global::StdLib.OptionalBlockStorage*)c, inPlace, _Right);
        return c;
    }

    /// <summary>
    /// Converts the native optional into a managed DataReader through DataReader.FromCppOpt.
    /// </summary>
    unsafe internal static global::ralveria.DataReader ToDataReader(global::StdLib.OptionalValue* cppOpt)
    {
        return global::ralveria.DataReader.FromCppOpt(cppOpt);
    }

    unsafe internal static global::Djinni.SharedFutureRef* ForwardSharedFutureRef(global::Djinni.SharedFutureRef* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Byte-task version of HasTaskSlotValue. It passes the raw first word to IsByteHandleValid.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool HasByteHandleValue(global::Djinni.Layout83.Slot16Part83* c)
    {
        return IsByteHandleValid(*(long*)c);
    }

    /// <summary>
    /// Byte-array version of CopyTaskHandle. Slot c gets its own handle to the
    /// TaskCompletionSource&lt;byte[]&gt; behind the cell returned by addd(__promise_cs).
    /// </summary>
    unsafe internal static global::Djinni.Layout21.Slot8Part21* CopyByteSlotFromHandle(global::Djinni.Layout21.Slot8Part21* c, global::Djinni.ByteTaskHandle* __promise_cs)
    {
        global::ByteTaskSlot* csProxyObj = (global::ByteTaskSlot*)addd(__promise_cs);
        CopyByteTaskSource((global::ByteTaskSlot*)c, csProxyObj);
        return c;
    }

    /// <summary>
    /// Copies one byte-task slot into another through CopyByteTaskSource. Afterwards both slots own
    /// separate handles to the same source.
    /// </summary>
    unsafe internal static global::Djinni.Layout21.Slot8Part21* CopyByteSlot(global::Djinni.Layout21.Slot8Part21* c, global::Djinni.Layout21.Slot8Part21* A_0)
    {
        CopyByteTaskSource((global::ByteTaskSlot*)c, (global::ByteTaskSlot*)A_0);
        return c;
    }

    /// <summary>
    /// Prepares the holder's 32-byte detail slot. DestroyPromiseHolder or DeletePromiseHolder
    /// undoes this later.
    /// </summary>
    unsafe internal static global::Djinni.PromiseHolder* ConstructPromiseHolder(global::Djinni.PromiseHolder* c)
    {
        InitDetailSlot32((global::Djinni.detail.DetailSlot32Part33*)c);
        return c;
    }

    /// <summary>
    /// Frees the byte-task handle and zeroes it, the same way FreeTask does for object tasks.
    /// </summary>
    unsafe internal static void FreeByteTaskHandle(global::Djinni.ByteTaskHandle* c)
    {
        FreeByteTaskSource((global::ByteTaskSlot*)c);
    }

    /// <summary>
    /// Each cell in this group of Destroy methods is viewed as OptionalDataStorage and cleared
    /// through ResetOptionalData.
    /// </summary>
    unsafe internal static void DestroyBizCell(global::StdLib.BizCell* c)
    {
        ResetOptionalData((global::StdLib.OptionalDataStorage*)c);
    }

    unsafe internal static void DestroyBlock24_115(global::StdLib.OpaqueBlock24_115* c)
    {
        ResetOptionalData((global::StdLib.OptionalDataStorage*)c);
    }

    unsafe internal static void DestroyBlock24_34(global::StdLib.OpaqueBlock24_34* c)
    {
        ResetOptionalData((global::StdLib.OptionalDataStorage*)c);
    }

    unsafe internal static void DestroyBlock24_74(global::StdLib.OpaqueBlock24_74* c)
    {
        ResetOptionalData((global::StdLib.OptionalDataStorage*)c);
    }

    unsafe internal static void DestroyBlock24Data(global::StdLib.OpaqueBlock24Data* c)
    {
        ResetOptionalData((global::StdLib.OptionalDataStorage*)c);
    }

    unsafe internal static void DestroyBjoCell(global::StdLib.BjoCell* c)
    {
        ResetOptionalData((global::StdLib.OptionalDataStorage*)c);
    }

    unsafe internal static void FreeByteSlot(global::Djinni.Layout21.Slot8Part21* c)
    {
        FreeByteTaskSource((global::ByteTaskSlot*)c);
    }

    unsafe internal static global::StdLib.OptionalValue* ForwardOptionalValue(global::StdLib.OptionalValue* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Builds the block in place from __param1 through the shared ConstructOptionalBlockInPlace,
    /// using the caller's tag.
    /// </summary>
    unsafe internal static global::StdLib.OpaqueBlock24_123* ConstructBlock24_123(global::StdLib.OpaqueBlock24_123* c, global::StdLib.in_place_t __param0, global::StdLib.OptionalValue* __param1)
    {
        global::StdLib.in_place_t __param00 = __param0;
        ConstructOptionalBlockInPlace((global::StdLib.OptionalBlockStorage*)c, __param00, __param1);
        return c;
    }

    unsafe internal static void** ForwardVoidPointer(void** _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::Djinni.ByteTaskHandle* ForwardByteTaskHandle(global::Djinni.ByteTaskHandle* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Returns the shared-state pointer held in the cell's first word. HasSharedState tells whether
    /// that word is non-zero.
    /// </summary>
    unsafe internal static global::Djinni.detail.SharedState* GetSharedState(global::StdLib.BjcCell* c)
    {
        return *(global::Djinni.detail.SharedState**)c;
    }

    unsafe internal static global::Djinni.Layout21.Slot8Part21* ForwardByteSlot(global::Djinni.Layout21.Slot8Part21* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::StdLib.BjcCell* ForwardBjcCell(global::StdLib.BjcCell* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::Djinni.FutureLayout.FutureSlot* ForwardFutureSlot(global::Djinni.FutureLayout.FutureSlot* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::Djinni.FutureLayout.FutureSlot* MoveFutureSlot(global::Djinni.FutureLayout.FutureSlot* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same move pattern as MoveConstructDetailPtr. It takes the pointer from _Right, zeroes
    /// _Right, and passes the pointer to ResetValueHolder for c.
    /// </summary>
    unsafe internal static global::StdLib.OptionalBjtCell* MoveConstructOptionalBjt(global::StdLib.OptionalBjtCell* c, global::StdLib.StdRecord63* _Right)
    {
        global::Djinni.detail.DetailSlot24Part31* _Ptr = *(global::Djinni.detail.DetailSlot24Part31**)_Right;
        *(long*)_Right = 0;
        ResetValueHolder(c, (global::Djinni.detail.ValueHolder*)_Ptr);
        return c;
    }

    unsafe internal static global::StdLib.OptionalValue* MoveOptionalValue(global::StdLib.OptionalValue* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Frees the TaskCompletionSource&lt;byte[]&gt; handle and zeroes the word. The word must hold
    /// an allocated handle, or FromIntPtr throws.
    /// </summary>
    [SecurityCritical, DebuggerStepThrough]
    unsafe internal static void FreeByteTaskSource(global::ByteTaskSlot* c)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)c));
        handle.Free();
        *(long*)c = 0;
    }

    /// <summary>
    /// Returns the byte-array Task. It finishes only when some holder of the source sets its
    /// result.
    /// </summary>
    unsafe internal static Task<byte[]> GetByteTask(global::Djinni.ByteTaskHandle* c)
    {
        return GetByteTaskSource((global::ByteTaskSlot*)c).Task;
    }

    unsafe internal static global::Djinni.ByteTaskHandle* CopyByteTaskHandle(global::Djinni.ByteTaskHandle* c, global::Djinni.ByteTaskHandle* ctcs)
    {
        CopyByteTaskSource((global::ByteTaskSlot*)c, (global::ByteTaskSlot*)ctcs);
        return c;
    }

    /// <summary>
    /// Byte-array version of CreateTask. It uses the same RunContinuationsAsynchronously option so
    /// that completing the source does not run awaiting code inline.
    /// </summary>
    unsafe internal static global::Djinni.ByteTaskHandle* CreateByteTask(global::Djinni.ByteTaskHandle* c)
    {
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc((object)new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously)));
        *(long*)c = (long)handle;
        return c;
    }

    /// <summary>
    /// Reinterprets the storage address as a Uuid pointer. No bytes are copied.
    /// </summary>
    unsafe internal static global::melranex.locker.bindings.Uuid* GetUuid(global::StdLib.UuidStorage* c)
    {
        return (global::melranex.locker.bindings.Uuid*)c;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool HasSharedState(global::StdLib.BjcCell* c)
    {
        return *(long*)c != 0;
    }

    /// <summary>
    /// Always destroys the holder's contents first. Only when bit 0 of flags is set does it also
    /// return the 32-byte block through delete. Example: flags 1 destroys and frees, while flags 0
    /// only destroys. It returns c in both cases, and after freeing, c must not be dereferenced.
    /// </summary>
    unsafe internal static void* DeletePromiseHolder(global::Djinni.PromiseHolder* c, uint flags)
    {
        DestroyDetailSlot32((global::Djinni.detail.DetailSlot32Part33*)c);
        if ((flags & 1u) != 0u)
        {
            delete((void*)c, 32ul);
        }
        return (void*)c;
    }

    /// <summary>
    /// Copy-constructs the optional data of A_0 into c through CopyOptionalBlock.
    /// </summary>
    unsafe internal static global::StdLib.BizCell* CopyBizCell(global::StdLib.BizCell* c, global::StdLib.BizCell* A_0)
    {
        CopyOptionalBlock((global::StdLib.OpaqueBlock24_115*)c, (global::StdLib.OpaqueBlock24_115*)A_0);
        return c;
    }

    unsafe internal static void DestroyPromiseHolder(global::Djinni.PromiseHolder* c)
    {
        DestroyDetailSlot32((global::Djinni.detail.DetailSlot32Part33*)c);
    }

    unsafe internal static global::StdLib.OpaqueBlock24_41* ConstructBlock24_41(global::StdLib.OpaqueBlock24_41* c, global::StdLib.in_place_t __param0, global::StdLib.OptionalValue* __param1)
    {
        global::StdLib.in_place_t __param00 = __param0;
        ConstructOptionalBlockInPlace((global::StdLib.OptionalBlockStorage*)c, __param00, __param1);
        return c;
    }

    /// <summary>
    /// The deleter pair has no state, so A_0 is ignored and c is returned unchanged.
    /// </summary>
    unsafe internal static global::StdLib.DeleterPair* ConstructDeleterPair(global::StdLib.DeleterPair* c, global::StdLib.Deleter* A_0)
    {
        return c;
    }

    unsafe internal static global::melranex.locker.bindings.Uuid* ForwardUuid(global::melranex.locker.bindings.Uuid* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Stores _Ptr as the record's pointer. ReleaseStdRecord63 later reads it back and zeroes it.
    /// </summary>
    unsafe internal static global::StdLib.StdRecord63* ConstructStdRecord63(global::StdLib.StdRecord63* c, global::Djinni.detail.DetailSlot24Part31* _Ptr)
    {
        *(global::Djinni.detail.DetailSlot24Part31**)c = _Ptr;
        return c;
    }

    unsafe internal static global::StdLib.Deleter* ForwardDeleter(global::StdLib.Deleter* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::Djinni.detail.SharedState* ForwardSharedState(global::Djinni.detail.SharedState* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Copies the 32-byte opaque block of A_0 into c through CopyOpaqueBlock32.
    /// </summary>
    unsafe internal static global::StdLib.BkaCell* CopyBkaCell(global::StdLib.BkaCell* c, global::StdLib.BkaCell* A_0)
    {
        CopyOpaqueBlock32((global::StdLib.OpaqueBlock32_122*)c, (global::StdLib.OpaqueBlock32_122*)A_0);
        return c;
    }

    unsafe internal static global::StdLib.BizCell* ForwardBizCell(global::StdLib.BizCell* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::ByteTaskSlot* ForwardByteTaskSlot(global::ByteTaskSlot* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reinterprets the record's address as its deleter, placing the deleter at offset zero.
    /// </summary>
    unsafe internal static global::StdLib.Deleter* GetDeleter(global::StdLib.StdRecord31* c)
    {
        return (global::StdLib.Deleter*)c;
    }

    /// <summary>
    /// Returns the stored pointer and zeroes the record, so the caller takes the pointer over.
    /// </summary>
    unsafe internal static global::Djinni.detail.DetailSlot24Part31* ReleaseStdRecord63(global::StdLib.StdRecord63* c)
    {
        global::Djinni.detail.DetailSlot24Part31* value = *(global::Djinni.detail.DetailSlot24Part31**)c;
        *(long*)c = 0;
        return value;
    }

    unsafe internal static global::StdLib.DeleterPair* GetDeleterPair(global::StdLib.DeleterPairStorage* c)
    {
        return (global::StdLib.DeleterPair*)c;
    }

    /// <summary>
    /// Casts the handle target back to TaskCompletionSource&lt;byte[]&gt;. A handle to a different
    /// type throws InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    unsafe internal static TaskCompletionSource<byte[]> GetByteTaskSource(global::ByteTaskSlot* c)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)c));
        return (TaskCompletionSource<byte[]>)handle.Target;
    }

    /// <summary>
    /// Gives c a new handle to r's target instead of sharing r's integer, so either slot can be
    /// freed without breaking the other.
    /// </summary>
    [SpecialName]
    unsafe internal static global::ByteTaskSlot* CopyByteTaskSource(global::ByteTaskSlot* c, global::ByteTaskSlot* r)
    {
        GCHandle source = GCHandle.FromIntPtr(new IntPtr(*(long*)r));
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target));
        *(long*)c = (long)handle;
        return c;
    }

    /// <summary>
    /// Wraps a TaskCompletionSource&lt;byte[]&gt; supplied by the caller in a new handle written to
    /// c.
    /// </summary>
    unsafe internal static global::ByteTaskSlot* StoreByteTaskSource(global::ByteTaskSlot* c, TaskCompletionSource<byte[]> t)
    {
        IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc((object)t));
        *(long*)c = (long)handle;
        return c;
    }

    unsafe internal static global::Djinni.detail.SharedState* GetSharedStatePointer(global::StdLib.SharedStatePtrBase* c)
    {
        return *(global::Djinni.detail.SharedState**)c;
    }

    /// <summary>
    /// Exchanges the shared-state pointers of the two cells through SwapSharedStatePtr.
    /// </summary>
    unsafe internal static void SwapBjcCell(global::StdLib.BjcCell* c, global::StdLib.BjcCell* _Other)
    {
        SwapSharedStatePtr((global::StdLib.SharedStatePtrBase*)c, (global::StdLib.SharedStatePtrBase*)_Other);
    }

    /// <summary>
    /// Performs no cleanup for this type.
    /// </summary>
    unsafe internal static void DestroyValueHolder(global::Djinni.detail.ValueHolder* c)
    {
    }

    /// <summary>
    /// Clears the cell's optional data, then frees the 24-byte block only when bit 0 of flags is
    /// set. The pattern matches DeletePromiseHolder.
    /// </summary>
    unsafe internal static void* DeleteBizCell(global::StdLib.BizCell* c, uint flags)
    {
        ResetOptionalData((global::StdLib.OptionalDataStorage*)c);
        if ((flags & 1u) != 0u)
        {
            delete((void*)c, 24ul);
        }
        return (void*)c;
    }

    unsafe internal static global::StdLib.OpaqueBlock24_82* ConstructBlock24_82(global::StdLib.OpaqueBlock24_82* c, global::StdLib.in_place_t __param0, global::StdLib.OptionalValue* __param1)
    {
        global::StdLib.in_place_t __param00 = __param0;
        ConstructOptionalBlockInPlace((global::StdLib.OptionalBlockStorage*)c, __param00, __param1);
        return c;
    }

    /// <summary>
    /// Copies the pointer value from *e into c without clearing *e.
    /// </summary>
    unsafe internal static global::StdLib.StdRecord31* ConstructStdRecord31(global::StdLib.StdRecord31* c, global::StdLib._Zero_then_variadic_args_t __unnamed000, global::Djinni.detail.DetailSlot24Part31** e)
    {
        *(long*)c = *(long*)e;
        return c;
    }

    /// <summary>
    /// Hands the object to DisposeSharedState. Nothing is freed here.
    /// </summary>
    unsafe internal static void DestroySharedStateObject(global::Djinni.detail.SharedState* _Obj)
    {
        DisposeSharedState(_Obj);
    }

    unsafe internal static global::Djinni.detail.DetailSlot24Part31* ExchangeDetailSlot24(global::Djinni.detail.DetailSlot24Part31** _Val, void** _New_val)
    {
        global::Djinni.detail.DetailSlot24Part31* old = *_Val;
        *(long*)_Val = *(long*)_New_val;
        return old;
    }

    /// <summary>
    /// Unlike the other exchange helpers, this one copies a typed pointer instead of a 64-bit
    /// integer, but the result is the same: it stores the new value and returns the old one.
    /// </summary>
    unsafe internal static global::Djinni.detail.ValueHolder* ExchangeValueHolder(global::Djinni.detail.ValueHolder** _Val, global::Djinni.detail.ValueHolder** _New_val)
    {
        global::Djinni.detail.ValueHolder* old = *_Val;
        *_Val = *_New_val;
        return old;
    }

    unsafe internal static global::Djinni.DataRef* GetDataRef(global::StdLib.BjoCell* c)
    {
        return (global::Djinni.DataRef*)c;
    }

    /// <summary>
    /// Marks the cell empty through ResetOptionalBka rather than writing zero directly. The nullopt
    /// tag is not read.
    /// </summary>
    unsafe internal static global::StdLib.BkaCell* ConstructEmptyBkaCell(global::StdLib.BkaCell* c, global::StdLib.nullopt_t A_0)
    {
        ResetOptionalBka((global::StdLib.OptionalBkaStorage*)c);
        return c;
    }

    /// <summary>
    /// The result object begins with its optional value cell, which InitBkaCell sets up at offset
    /// zero.
    /// </summary>
    unsafe internal static global::Djinni.detail.ValueResult* ConstructValueResult(global::Djinni.detail.ValueResult* c)
    {
        InitBkaCell((global::StdLib.BkaCell*)c);
        return c;
    }

    /// <summary>
    /// Disposes the shared state. When bit 0 of flags is set, it also frees the 208-byte block.
    /// </summary>
    unsafe internal static void* DeleteSharedState(global::Djinni.detail.SharedState* c, uint flags)
    {
        DisposeSharedState(c);
        if ((flags & 1u) != 0u)
        {
            delete((void*)c, 208ul);
        }
        return (void*)c;
    }

    unsafe internal static global::StdLib.OpaqueBlock24_1* ConstructBlock24_1(global::StdLib.OpaqueBlock24_1* c, global::StdLib.in_place_t __param0, global::StdLib.OptionalValue* __param1)
    {
        global::StdLib.in_place_t __param00 = __param0;
        ConstructOptionalBlockInPlace((global::StdLib.OptionalBlockStorage*)c, __param00, __param1);
        return c;
    }

    /// <summary>
    /// A zero word means empty. HasValueHolder reports false until a value holder is moved in.
    /// </summary>
    unsafe internal static global::StdLib.OptionalBjtCell* ConstructEmptyOptionalBjt(global::StdLib.OptionalBjtCell* c)
    {
        *(long*)c = 0;
        return c;
    }

    unsafe internal static global::StdLib.BjoCell* ForwardBjoCell(global::StdLib.BjoCell* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::Djinni.detail.DetailSlot24Part31** ForwardDetailSlot24Pointer(global::Djinni.detail.DetailSlot24Part31** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Swaps the two pointers through a temporary. Both arguments may point to the same cell, and
    /// the value is then left unchanged.
    /// </summary>
    unsafe internal static void SwapSharedStatePointers(global::Djinni.detail.SharedState** _Left, global::Djinni.detail.SharedState** _Right)
    {
        global::Djinni.detail.SharedState* tmp = *_Left;
        *_Left = *_Right;
        *_Right = tmp;
    }

    /// <summary>
    /// Reads the shared-state pointer out of the cell and the BizCell pointer that
    /// ConstructValueSetter saved, then assigns that value into the state's storage through
    /// AssignOptionalBiz. The setter only keeps the pointer, so the BizCell must still exist when
    /// this runs.
    /// </summary>
    unsafe internal static void SetSharedStateValue(global::Djinni.detail.ValueLayout.ValueSetter* c, global::StdLib.BjcCell* sharedState)
    {
        AssignOptionalBiz(*(global::StdLib.OptionalBizStorage**)sharedState, *(global::StdLib.BizCell**)c);
    }

    /// <summary>
    /// Stores only the address of __val. No data is copied until SetSharedStateValue runs.
    /// </summary>
    unsafe internal static global::Djinni.detail.ValueLayout.ValueSetter* ConstructValueSetter(global::Djinni.detail.ValueLayout.ValueSetter* c, global::StdLib.BizCell* __val)
    {
        *(global::StdLib.BizCell**)c = __val;
        return c;
    }

    unsafe internal static global::Djinni.DataRef* GetBjoData(global::StdLib.BjoCell* c)
    {
        return (global::Djinni.DataRef*)c;
    }

    unsafe internal static global::StdLib.OpaqueBlock24Tail* ConstructBlock24Tail(global::StdLib.OpaqueBlock24Tail* c, global::StdLib.in_place_t __param0, global::StdLib.OptionalValue* __param1)
    {
        ConstructOptionalBlockInPlace((global::StdLib.OptionalBlockStorage*)c, __param0, __param1);
        return c;
    }

    unsafe internal static global::StdLib.OptionalBizStorage* ForwardOptionalBizStorage(global::StdLib.OptionalBizStorage* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::StdLib.DeleterPairStorage* ConstructDeleterPairStorage(global::StdLib.DeleterPairStorage* c, global::StdLib._Zero_then_variadic_args_t A_0)
    {
        *(long*)c = 0;
        return c;
    }

    unsafe internal static global::StdLib.BizCell* ConstructBizCell(global::StdLib.BizCell* c, global::Djinni.DataRef* _Right)
    {
        global::StdLib.in_place_t inPlace = InPlace;
        ConstructOptionalDataInPlace((global::StdLib.OptionalDataStorage*)c, inPlace, _Right);
        return c;
    }

    unsafe internal static global::Djinni.detail.SharedState** ForwardSharedStatePointer(global::Djinni.detail.SharedState** _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::StdLib.BkaCell* ConstructBkaCellFromBiz(global::StdLib.BkaCell* c, global::StdLib.BizCell* _Right)
    {
        AssignOptionalBiz((global::StdLib.OptionalBizStorage*)c, _Right);
        return c;
    }

    /// <summary>
    /// Dereferences the cell to get the shared-state address, adds a fixed 184-byte offset, and
    /// passes that location with the pointer stored by ConstructErrorSetter to
    /// __ExceptionPtrAssign. The offset follows the native state layout, so a layout change needs
    /// this constant changed as well.
    /// </summary>
    unsafe internal static void SetSharedStateError(global::Djinni.detail.ErrorLayout.ErrorSetter* c, global::StdLib.BjcCell* sharedState)
    {
        __ExceptionPtrAssign((void*)(*(long*)sharedState + 184L), *(void**)c);
    }

    /// <summary>
    /// Stores the address of __ex for SetSharedStateError to use later. The exception pointer must
    /// still exist when that runs.
    /// </summary>
    unsafe internal static global::Djinni.detail.ErrorLayout.ErrorSetter* ConstructErrorSetter(global::Djinni.detail.ErrorLayout.ErrorSetter* c, global::StdLib.exception_ptr* __ex)
    {
        *(global::StdLib.exception_ptr**)c = __ex;
        return c;
    }

    unsafe internal static global::StdLib.BizCell* GetBizCell(global::StdLib.OptionalBizStorage* c)
    {
        return (global::StdLib.BizCell*)c;
    }

    /// <summary>
    /// Moves a value holder between optionals. It takes the pointer from _Right, zeroes _Right, and
    /// passes the pointer to ResetValueHolder for c.
    /// </summary>
    unsafe internal static global::StdLib.OptionalBjtCell* MoveOptionalBjt(global::StdLib.OptionalBjtCell* c, global::StdLib.OptionalBjtCell* _Right)
    {
        global::Djinni.detail.ValueHolder* _Ptr = *(global::Djinni.detail.ValueHolder**)_Right;
        *(long*)_Right = 0;
        ResetValueHolder(c, _Ptr);
        return c;
    }

    unsafe internal static global::StdLib.BizCell* MoveBizCell(global::StdLib.BizCell* _Arg)
    {
        return _Arg;
    }

    unsafe internal static void ConstructBizCellCopy(global::StdLib.BizCell* _Obj, global::StdLib.BizCell* c)
    {
        CopyOptionalBlock((global::StdLib.OpaqueBlock24_115*)_Obj, (global::StdLib.OpaqueBlock24_115*)c);
    }

    unsafe internal static global::StdLib.OpaqueBlock24_115* ConstructBlock24_115(global::StdLib.OpaqueBlock24_115* c, global::StdLib.in_place_t __param0, global::Djinni.DataRef* __param1)
    {
        global::StdLib.in_place_t __param00 = __param0;
        ConstructOptionalDataInPlace((global::StdLib.OptionalDataStorage*)c, __param00, __param1);
        return c;
    }

    /// <summary>
    /// Moves the optional data out of A_0 into c through MoveOptionalData.
    /// </summary>
    unsafe internal static global::StdLib.BizCell* MoveBizCellFrom(global::StdLib.BizCell* c, global::StdLib.BizCell* A_0)
    {
        MoveOptionalData((global::StdLib.BjoCell*)c, (global::StdLib.BjoCell*)A_0);
        return c;
    }

    unsafe internal static global::StdLib.OptionalBjtCell* ForwardOptionalBjt(global::StdLib.OptionalBjtCell* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reports whether a value holder is present; a zero word means it is not.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe internal static bool HasValueHolder(global::StdLib.OptionalBjtCell* c)
    {
        return *(long*)c != 0;
    }

    /// <summary>
    /// Returns the holder pointer without taking it over. Use ReleaseValueHolder to take the
    /// pointer and empty the cell.
    /// </summary>
    unsafe internal static global::Djinni.detail.ValueHolder* GetValueHolder(global::StdLib.OptionalBjtCell* c)
    {
        return *(global::Djinni.detail.ValueHolder**)c;
    }

    unsafe internal static global::StdLib.OpaqueBlock24_34* ConstructBlock24_34(global::StdLib.OpaqueBlock24_34* c, global::StdLib.in_place_t __param0, global::Djinni.DataRef* __param1)
    {
        global::StdLib.in_place_t __param00 = __param0;
        ConstructOptionalDataInPlace((global::StdLib.OptionalDataStorage*)c, __param00, __param1);
        return c;
    }

    unsafe internal static global::StdLib.DeleterPair* ForwardDeleterPair(global::StdLib.DeleterPair* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::StdLib.BizCell* AddressOfBizCell(global::StdLib.BizCell* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Copy-constructs the cell at _Location from c and returns _Location, matching
    /// ConstructBizCellCopy, which discards the result.
    /// </summary>
    unsafe internal static global::StdLib.BizCell* ConstructBizCellAt(global::StdLib.BizCell* _Location, global::StdLib.BizCell* c)
    {
        CopyOptionalBlock((global::StdLib.OpaqueBlock24_115*)_Location, (global::StdLib.OpaqueBlock24_115*)c);
        return _Location;
    }

    /// <summary>
    /// Returns the holder pointer and zeroes the cell, so HasValueHolder reports false afterwards.
    /// </summary>
    unsafe internal static global::Djinni.detail.ValueHolder* ReleaseValueHolder(global::StdLib.OptionalBjtCell* c)
    {
        global::Djinni.detail.ValueHolder* value = *(global::Djinni.detail.ValueHolder**)c;
        *(long*)c = 0;
        return value;
    }

    unsafe internal static global::StdLib.OpaqueBlock24_115* MoveBlock24_115(global::StdLib.OpaqueBlock24_115* c, global::StdLib.OpaqueBlock24_115* _That)
    {
        MoveOptionalData((global::StdLib.BjoCell*)c, (global::StdLib.BjoCell*)_That);
        return c;
    }

    unsafe internal static global::StdLib.OpaqueBlock24_74* ConstructBlock24_74(global::StdLib.OpaqueBlock24_74* c, global::StdLib.in_place_t __param0, global::Djinni.DataRef* __param1)
    {
        global::StdLib.in_place_t __param00 = __param0;
        ConstructOptionalDataInPlace((global::StdLib.OptionalDataStorage*)c, __param00, __param1);
        return c;
    }

    /// <summary>
    /// Writes the new pointer as a 64-bit value and returns the previous one.
    /// </summary>
    unsafe internal static global::Djinni.detail.ValueHolder* ExchangeValueHolderPointer(global::Djinni.detail.ValueHolder** _Val, void** _New_val)
    {
        global::Djinni.detail.ValueHolder* old = *_Val;
        *(long*)_Val = *(long*)_New_val;
        return old;
    }

    unsafe internal static global::StdLib.OpaqueBlock24Data* ConstructBlock24Data(global::StdLib.OpaqueBlock24Data* c, global::StdLib.in_place_t __param0, global::Djinni.DataRef* __param1)
    {
        global::StdLib.in_place_t __param00 = __param0;
        ConstructOptionalDataInPlace((global::StdLib.OptionalDataStorage*)c, __param00, __param1);
        return c;
    }

    /// <summary>
    /// Builds the cell in place from __param1 through ConstructOptionalDataInPlace, passing the
    /// caller's tag straight through.
    /// </summary>
    unsafe internal static global::StdLib.BjoCell* ConstructBjoCell(global::StdLib.BjoCell* c, global::StdLib.in_place_t __param0, global::Djinni.DataRef* __param1)
    {
        ConstructOptionalDataInPlace((global::StdLib.OptionalDataStorage*)c, __param0, __param1);
        return c;
    }

    unsafe internal static void* PlacementNew(ulong __unnamed000, void* _Where, global::PlacementScope2.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    unsafe internal static global::melranex.locker.bindings.FirstSessionActivityType* ForwardFirstSessionActivityType(global::melranex.locker.bindings.FirstSessionActivityType* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// These enum converters are plain numeric casts with no range check. A native value with no
    /// matching managed member passes through as an undefined enum value instead of failing.
    /// </summary>
    internal static global::ralveria.FirstSessionActivityType ToManagedActivityType(global::melranex.locker.bindings.FirstSessionActivityType e)
    {
        return (global::ralveria.FirstSessionActivityType)e;
    }

    internal static global::melranex.locker.bindings.FirstSessionActivityType ToNativeActivityType(global::ralveria.FirstSessionActivityType e)
    {
        return (global::melranex.locker.bindings.FirstSessionActivityType)e;
    }

    unsafe internal static void* PlacementNew(ulong __unnamed000, void* _Where, global::PlacementScope3.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    unsafe internal static void* PlacementNew(ulong __unnamed000, void* _Where, global::PlacementScope4.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    unsafe internal static void* PlacementNew(ulong __unnamed000, void* _Where, global::PlacementScope5.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    unsafe internal static void* PlacementNew(ulong __unnamed000, void* _Where, global::PlacementScope6.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    unsafe internal static global::StdLib.NativeString* ForwardNativeString(global::StdLib.NativeString* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::melranex.locker.bindings.NodeType* ForwardNodeType(global::melranex.locker.bindings.NodeType* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::melranex.locker.bindings.NodeReference* ForwardNodeReference(global::melranex.locker.bindings.NodeReference* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::StdLib.VectorStorage* ForwardVectorStorage(global::StdLib.VectorStorage* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::melranex.locker.bindings.Permissions* ForwardPermissions(global::melranex.locker.bindings.Permissions* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Casts the native permission value to the managed enum without checking it.
    /// </summary>
    internal static global::ralveria.Permissions ToManagedPermissions(global::melranex.locker.bindings.Permissions e)
    {
        return (global::ralveria.Permissions)e;
    }

    internal static global::melranex.locker.bindings.Permissions ToNativePermissions(global::ralveria.Permissions e)
    {
        return (global::melranex.locker.bindings.Permissions)e;
    }

    internal static global::ralveria.NodeType ToManagedNodeType(global::melranex.locker.bindings.NodeType e)
    {
        return (global::ralveria.NodeType)e;
    }

    internal static global::melranex.locker.bindings.NodeType ToNativeNodeType(global::ralveria.NodeType e)
    {
        return (global::melranex.locker.bindings.NodeType)e;
    }

    /// <summary>
    /// The two bool converters return their input unchanged. The U1 attributes marshal each bool as
    /// one byte in both directions.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ToManagedBool([MarshalAs(UnmanagedType.U1)] bool x)
    {
        return x;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ToNativeBool([MarshalAs(UnmanagedType.U1)] bool x)
    {
        return x;
    }

    /// <summary>
    /// Releases the vector's elements and buffer through TidyVectorStorage.
    /// </summary>
    unsafe internal static void DestroyVectorStorage(global::StdLib.VectorStorage* c)
    {
        TidyVectorStorage(c);
    }

    /// <summary>
    /// Returns the character data pointer of the string's storage. The string still owns that data.
    /// </summary>
    unsafe internal static sbyte* GetNativeStringData(global::StdLib.NativeString* c)
    {
        return GetStringStorageData((global::StdLib.StringStorage*)c);
    }

    /// <summary>
    /// Constructs a copy of *e at the end of the vector through EmplaceUuid and returns a pointer
    /// to the new element.
    /// </summary>
    unsafe internal static global::melranex.locker.bindings.Uuid* AppendUuid(global::StdLib.VectorStorage* c, global::melranex.locker.bindings.Uuid* e)
    {
        return EmplaceUuid(c, e);
    }

    unsafe internal static global::StdLib.UuidAllocator* ForwardUuidAllocator(global::StdLib.UuidAllocator* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Writes the new element pointer and returns the previous one.
    /// </summary>
    unsafe internal static global::melranex.locker.bindings.Uuid* ExchangeUuidPointer(global::melranex.locker.bindings.Uuid** _Val, void** _New_val)
    {
        global::melranex.locker.bindings.Uuid* old = *_Val;
        *(long*)_Val = *(long*)_New_val;
        return old;
    }

    unsafe internal static global::StdLib.UuidAllocator* GetUuidAllocator(global::StdLib.VectorStorage* c)
    {
        return (global::StdLib.UuidAllocator*)c;
    }

    /// <summary>
    /// The vector's first word holds the pointer to its first element, which is returned without a
    /// copy.
    /// </summary>
    unsafe internal static global::melranex.locker.bindings.Uuid* GetFirstUuid(global::StdLib.VectorStorage* c)
    {
        return *(global::melranex.locker.bindings.Uuid**)c;
    }

    /// <summary>
    /// The allocator has no state, so copying does nothing and c is returned unchanged.
    /// </summary>
    [SpecialName]
    unsafe internal static global::StdLib.UuidAllocator* CopyUuidAllocator(global::StdLib.UuidAllocator* c, global::StdLib.UuidAllocator* A_0)
    {
        return c;
    }

    unsafe internal static global::StdLib.UuidAllocator* MoveUuidAllocator(global::StdLib.UuidAllocator* _Arg)
    {
        return _Arg;
    }

    unsafe internal static global::melranex.locker.bindings.Uuid** ForwardUuidPointer(global::melranex.locker.bindings.Uuid** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Performs no per-element cleanup for [_First, _Last). Destroying a range therefore does no
    /// work beyond what DeallocateUuids releases.
    /// </summary>
    unsafe internal static void DestroyUuidRange(global::melranex.locker.bindings.Uuid* _First, global::melranex.locker.bindings.Uuid* _Last, global::StdLib.UuidAllocator* _Al)
    {
    }

    unsafe internal static global::melranex.locker.bindings.Uuid* UnfancyUuidPointer(global::melranex.locker.bindings.Uuid* _Ptr)
    {
        return _Ptr;
    }

    unsafe internal static global::StdLib.UuidAllocator* GetUuidAllocatorFromPair(global::StdLib.UuidAllocatorPair* c)
    {
        return (global::StdLib.UuidAllocator*)c;
    }

    /// <summary>
    /// Returns 2^60 − 1. Multiplying it by the 16 bytes per element that DeallocateUuids uses gives
    /// a product just below 2^64, so byte sizes for counts up to this limit fit in a ulong.
    /// </summary>
    unsafe internal static ulong GetMaxUuidCount(global::StdLib.VectorStorage* c)
    {
        return 1152921504606846975ul;
    }

    /// <summary>
    /// Frees _Count elements of 16 bytes each. Example: 4 elements pass 64 bytes to
    /// DeallocateBytes. The unchecked multiply wraps instead of throwing, and counts no larger than
    /// GetMaxUuidCount keep the product in range.
    /// </summary>
    unsafe internal static void DeallocateUuids(global::StdLib.UuidAllocator* c, global::melranex.locker.bindings.Uuid* _Ptr, ulong _Count)
    {
        DeallocateBytes((void*)_Ptr, unchecked(_Count * 16ul));
    }
}
