/*
 * Connects managed code to native objects through raw pointers. Most helpers either reinterpret an
 * address as another type or read the first pointer-sized word of a native holder. Load* helpers
 * return that stored pointer, Is*Set helpers test it for null, and Identity helpers return their
 * argument unchanged. Logger sinks and the task completion sources for migration and node results
 * sit in slots that hold a GCHandle IntPtr. Each slot owns its own handle: copying allocates a new
 * handle to the same target, and the Free helpers release it. Native results come in through
 * SetTaskResult and SetNodeTaskResult, which complete the Task that GetTask and GetNodeTask
 * return.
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
	/// Declared extern with no managed body, so its implementation is bound outside this class. The
	/// flag-taking Dispose helpers pass it the block size: 32 bytes for a proxy entry and 200 for a
	/// node result. SuppressUnmanagedCodeSecurity skips the code-access security stack walk on each
	/// call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(void* pointer, ulong size);

	/// <summary>
	/// Identity helpers such as this return their argument unchanged and check nothing, so calling
	/// one is the same as using the pointer directly.
	/// </summary>
	internal static unsafe melranex.locker.bindings.ContentHash* IdentityContentHash(melranex.locker.bindings.ContentHash* _Arg)
	{
		return _Arg;
	}

	internal static unsafe Tl.BrvWrapper* IdentityBrv(Tl.BrvWrapper* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Reinterprets both wrappers as their storage type and lets AssignBrvStorage do the copy. It
	/// returns the destination so calls chain like an assignment operator. The casts only hold if
	/// the storage begins at the wrapper's own address. The Brn, Brf, Bqx, Bqo, Bqg, Bpy, Bpq and
	/// Bpi assignments below follow the same pattern.
	/// </summary>
	internal static unsafe Tl.BrvWrapper* AssignBrv(Tl.BrvWrapper* _Location, Tl.BrvWrapper* source)
	{
		AssignBrvStorage((Tl.detail.BrvStorage*)_Location, (Tl.detail.BrvStorage*)source);
		return _Location;
	}

	internal static unsafe Tl.BrnWrapper* IdentityBrn(Tl.BrnWrapper* _Val)
	{
		return _Val;
	}

	internal static unsafe Tl.BrnWrapper* AssignBrn(Tl.BrnWrapper* _Location, Tl.BrnWrapper* source)
	{
		AssignBrnStorage((Tl.detail.BrnStorage*)_Location, (Tl.detail.BrnStorage*)source);
		return _Location;
	}

	internal static unsafe Tl.BrfWrapper* IdentityBrf(Tl.BrfWrapper* _Val)
	{
		return _Val;
	}

	internal static unsafe Tl.BrfWrapper* AssignBrf(Tl.BrfWrapper* _Location, Tl.BrfWrapper* source)
	{
		AssignBrfStorage((Tl.detail.BrfStorage*)_Location, (Tl.detail.BrfStorage*)source);
		return _Location;
	}

	internal static unsafe Tl.BqxWrapper* IdentityBqx(Tl.BqxWrapper* _Val)
	{
		return _Val;
	}

	internal static unsafe Tl.BqxWrapper* AssignBqx(Tl.BqxWrapper* _Location, Tl.BqxWrapper* source)
	{
		AssignBqxStorage((Tl.detail.BqxStorage*)_Location, (Tl.detail.BqxStorage*)source);
		return _Location;
	}

	internal static unsafe Tl.BqoWrapper* IdentityBqo(Tl.BqoWrapper* _Val)
	{
		return _Val;
	}

	internal static unsafe Tl.BqoWrapper* AssignBqo(Tl.BqoWrapper* _Location, Tl.BqoWrapper* source)
	{
		AssignBqoStorage((Tl.detail.BqoStorage*)_Location, (Tl.detail.BqoStorage*)source);
		return _Location;
	}

	internal static unsafe Tl.BqgWrapper* IdentityBqg(Tl.BqgWrapper* _Val)
	{
		return _Val;
	}

	internal static unsafe Tl.BqgWrapper* AssignBqg(Tl.BqgWrapper* _Location, Tl.BqgWrapper* source)
	{
		AssignBqgStorage((Tl.detail.BqgStorage*)_Location, (Tl.detail.BqgStorage*)source);
		return _Location;
	}

	internal static unsafe Tl.BpyWrapper* IdentityBpy(Tl.BpyWrapper* _Val)
	{
		return _Val;
	}

	internal static unsafe Tl.BpyWrapper* AssignBpy(Tl.BpyWrapper* _Location, Tl.BpyWrapper* source)
	{
		AssignBpyStorage((Tl.detail.BpyStorage*)_Location, (Tl.detail.BpyStorage*)source);
		return _Location;
	}

	internal static unsafe Tl.BpqWrapper* IdentityBpq(Tl.BpqWrapper* _Val)
	{
		return _Val;
	}

	internal static unsafe Tl.BpqWrapper* AssignBpq(Tl.BpqWrapper* _Location, Tl.BpqWrapper* source)
	{
		AssignBpqStorage((Tl.detail.BpqStorage*)_Location, (Tl.detail.BpqStorage*)source);
		return _Location;
	}

	internal static unsafe Tl.BpiWrapper* IdentityBpi(Tl.BpiWrapper* _Val)
	{
		return _Val;
	}

	internal static unsafe Tl.BpiWrapper* AssignBpi(Tl.BpiWrapper* _Location, Tl.BpiWrapper* source)
	{
		AssignBpiStorage((Tl.detail.BpiStorage*)_Location, (Tl.detail.BpiStorage*)source);
		return _Location;
	}

	internal static unsafe melranex.locker.bindings.ContentHash* IdentityContentHashCopy(melranex.locker.bindings.ContentHash* _Arg)
	{
		return _Arg;
	}

	internal static unsafe StdLib.OptionalValue* IdentityAmu(StdLib.OptionalValue* _Val)
	{
		return _Val;
	}

	internal static unsafe melranex.locker.bindings.ContentHash* IdentityContentHashValue(melranex.locker.bindings.ContentHash* _Val)
	{
		return _Val;
	}

	internal static unsafe StdLib.LoggerSharedPtr* IdentityCgt(StdLib.LoggerSharedPtr* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// The proxy is built entirely by CreateLoggerCppProxy from the shared-pointer address; this
	/// wrapper adds nothing of its own.
	/// </summary>
	internal static unsafe ralveria.LoggerCppProxy ToLoggerCppProxy(StdLib.LoggerSharedPtr* cppRef)
	{
		return CreateLoggerCppProxy(cppRef);
	}

	/// <summary>
	/// Converts by underlying integer only, so both enums must list their levels in the same order.
	/// For example, Warning (value 3) becomes binding value 3. Out-of-range numbers pass through
	/// unchanged, because a C# enum cast does not validate.
	/// </summary>
	internal static melranex.locker.bindings.LoggerLevel ToBindingLogLevel(ralveria.LoggerLevel level)
	{
		return (melranex.locker.bindings.LoggerLevel)level;
	}

	/// <summary>
	/// Reads only the first pointer-sized word of the shared pointer and ignores everything after
	/// it. An empty pointer gives false.
	/// </summary>
	internal static unsafe bool IsCgtSet(StdLib.LoggerSharedPtr* self)
	{
		return *(void**)self != null;
	}

	/// <summary>
	/// Destroys the entry in place first, then frees its 32-byte block only when bit 0 of flags is
	/// set. With flags 1 the entry is destroyed and freed; with flags 0 it is only destroyed. The
	/// same pointer is returned either way, and after a free it must not be dereferenced.
	/// </summary>
	internal static unsafe void* DisposeCgu(Djinni.Proxy.LoggerProxyEntry* self, uint flags)
	{
		DestroyLoggerProxyEntry(self);
		if ((flags & 1u) != 0u)
		{
			delete(self, 32ul);
		}
		return self;
	}

	internal static unsafe StdLib.LoggerSharedPtr* IdentityCgtRef(StdLib.LoggerSharedPtr* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Reads the first word as a Logger pointer without a null check, so an empty holder yields
	/// null. GetLoggerPointer performs the same read on the shared-pointer type.
	/// </summary>
	internal static unsafe melranex.locker.bindings.Logger* LoadLoggerPointer(StdLib.LoggerPtrBase* self)
	{
		return *(melranex.locker.bindings.Logger**)self;
	}

	internal static unsafe Unnamed.LoggerBridgeTag* IdentityCgv(Unnamed.LoggerBridgeTag* _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.Logger* GetLoggerPointer(StdLib.LoggerSharedPtr* ptr)
	{
		return *(melranex.locker.bindings.Logger**)ptr;
	}

	/// <summary>
	/// Releases the GCHandle held in the slot; FreeGCHandle covers the zeroing and the empty-slot
	/// case.
	/// </summary>
	internal static unsafe void ReleaseLoggerSinkHandle(Djinni.LoggerSinkRef* self)
	{
		FreeGCHandle((LoggerSinkHandle*)self);
	}

	internal static unsafe void DisposeLoggerSink(melranex.locker.bindings.LoggerSink* self)
	{
	}

	/// <summary>
	/// Gives self its own GCHandle to the sink that other refers to, rather than sharing other's
	/// handle, so each slot must be released separately. self should be empty beforehand, because
	/// its old value is overwritten, not freed.
	/// </summary>
	internal static unsafe Djinni.LoggerSinkRef* AssignLoggerSinkHandle(Djinni.LoggerSinkRef* self, Djinni.LoggerSinkRef* other)
	{
		CopyGCHandle((LoggerSinkHandle*)self, (LoggerSinkHandle*)other);
		return self;
	}

	internal static unsafe Djinni.LoggerSinkRef* IdentityLoggerSinkHandle(Djinni.LoggerSinkRef* _Arg)
	{
		return _Arg;
	}

	internal static unsafe StdLib.LoggerSinkSharedPtr* IdentityChr(StdLib.LoggerSinkSharedPtr* _Arg)
	{
		return _Arg;
	}

	internal static unsafe bool IsChrSet(StdLib.LoggerSinkSharedPtr* self)
	{
		return *(void**)self != null;
	}

	internal static unsafe melranex.locker.bindings.LoggerSink* LoadLoggerSinkPointer(StdLib.LoggerSinkPtrBase* self)
	{
		return *(melranex.locker.bindings.LoggerSink**)self;
	}

	/// <summary>
	/// Inverse of ToBindingLogLevel, again by integer value. Binding value 0 becomes Trace and 6
	/// becomes Off; any other number passes through unchecked.
	/// </summary>
	internal static ralveria.LoggerLevel ToCoreLogLevel(melranex.locker.bindings.LoggerLevel level)
	{
		return (ralveria.LoggerLevel)level;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeGCHandle(LoggerSinkHandle* self)
	{
		// GCHandle.FromIntPtr throws InvalidOperationException on IntPtr.Zero, so freeing a slot
		// that was never set, or was already freed, fails here.
		GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)self);
		// After Free the slot is set to zero, so later null tests see an empty slot instead of the
		// value of a released handle.
		handle.Free();
		*(IntPtr*)self = IntPtr.Zero;
	}

	/// <summary>
	/// Allocates a new Normal GCHandle to other's target, which keeps that object alive until this
	/// copy is freed; both slots then reach the same object. Whatever self held before is replaced
	/// without being freed.
	/// </summary>
	internal static unsafe LoggerSinkHandle* CopyGCHandle(LoggerSinkHandle* self, LoggerSinkHandle* other)
	{
		GCHandle source = GCHandle.FromIntPtr(*(IntPtr*)other);
		*(IntPtr*)self = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target));
		return self;
	}

	/// <summary>
	/// Returns the sink the slot's handle points to, via GetLoggerSink; ToLoggerSinkFromHandle does
	/// the same.
	/// </summary>
	internal static unsafe ralveria.LoggerSink ToLoggerSink(Djinni.LoggerSinkRef* self)
	{
		return GetLoggerSink((LoggerSinkHandle*)self);
	}

	/// <summary>
	/// Allocates a fresh handle to sink and stores it in the slot. The sink stays rooted until the
	/// slot is released with ReleaseLoggerSinkHandle.
	/// </summary>
	internal static unsafe Djinni.LoggerSinkRef* AssignLoggerSink(Djinni.LoggerSinkRef* self, ralveria.LoggerSink sink)
	{
		*(IntPtr*)self = GCHandle.ToIntPtr(GCHandle.Alloc(sink));
		return self;
	}

	internal static unsafe bool IsCgsSet(StdLib.LoggerPointerSlot* self)
	{
		return *(void**)self != null;
	}

	internal static unsafe Djinni.LoggerSinkRef* IdentityChpHandle(Djinni.LoggerSinkRef* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ralveria.LoggerSink ToLoggerSinkFromHandle(Djinni.LoggerSinkRef* ptr)
	{
		return GetLoggerSink((LoggerSinkHandle*)ptr);
	}

	/// <summary>
	/// Reads the first word as a LoggerSinkCsProxy pointer; an empty holder yields null.
	/// </summary>
	internal static unsafe ralveria.LoggerSinkCsProxy* LoadLoggerSinkProxy(StdLib.LoggerSinkProxyPtr* self)
	{
		return *(ralveria.LoggerSinkCsProxy**)self;
	}

	[SecuritySafeCritical]
	internal static unsafe ralveria.LoggerSink GetLoggerSink(LoggerSinkHandle* self)
	{
		// FromIntPtr throws InvalidOperationException when the slot is zero.
		GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)self);
		// A null target casts to null; a target that is not a LoggerSink throws
		// InvalidCastException.
		return (ralveria.LoggerSink)handle.Target;
	}

	internal static unsafe LoggerSinkHandle* SetLoggerSinkHandle(LoggerSinkHandle* self, ralveria.LoggerSink sink)
	{
		*(IntPtr*)self = GCHandle.ToIntPtr(GCHandle.Alloc(sink));
		return self;
	}

	/// <summary>
	/// Returns true when the slot's sink is non-null and false when it is null. A zero slot throws
	/// inside GetLoggerSink instead of returning.
	/// </summary>
	internal static unsafe bool IsLoggerSinkNull(Djinni.LoggerSinkRef* self)
	{
		return GetLoggerSink((LoggerSinkHandle*)self) != null;
	}

	internal static unsafe ralveria.LoggerSinkCsProxy* IdentityLoggerSinkProxy(ralveria.LoggerSinkCsProxy* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Both proxy helpers construct the proxy in place at the given address through
	/// ConstructLoggerSinkProxy; this one discards the returned pointer.
	/// </summary>
	internal static unsafe void AssignLoggerSinkProxy(ralveria.LoggerSinkCsProxy* _Obj, Djinni.DjinniHandle* handle)
	{
		ConstructLoggerSinkProxy(_Obj, handle);
	}

	internal static unsafe ralveria.LoggerSinkCsProxy* AssignLoggerSinkProxyReturn(ralveria.LoggerSinkCsProxy* _Location, Djinni.DjinniHandle* handle)
	{
		return ConstructLoggerSinkProxy(_Location, handle);
	}

	internal static unsafe StdLib.MigrationSharedPtr* IdentityCik(StdLib.MigrationSharedPtr* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ralveria.MigrationCppProxy ToMigrationCppProxy(StdLib.MigrationSharedPtr* cppRef)
	{
		return CreateMigrationCppProxy(cppRef);
	}

	internal static unsafe bool IsCikSet(StdLib.MigrationSharedPtr* self)
	{
		return *(void**)self != null;
	}

	/// <summary>
	/// Same destroy-then-maybe-free sequence as DisposeCgu, for a 32-byte migration proxy entry;
	/// DisposeCjm and DisposeCmy repeat it for their entries.
	/// </summary>
	internal static unsafe void* DisposeCil(Djinni.Proxy.MigrationProxyEntry* self, uint flags)
	{
		DestroyMigrationProxyEntry(self);
		if ((flags & 1u) != 0u)
		{
			delete(self, 32ul);
		}
		return self;
	}

	internal static unsafe StdLib.MigrationSharedPtr* IdentityCikRef(StdLib.MigrationSharedPtr* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Reads the stored Migration pointer from the base holder without a null check; GetMigration
	/// reads the same word from the shared pointer.
	/// </summary>
	internal static unsafe melranex.locker.bindings.Migration* LoadMigrationPointer(StdLib.MigrationPtrBase* self)
	{
		return *(melranex.locker.bindings.Migration**)self;
	}

	internal static unsafe melranex.locker.bindings.Migration* GetMigration(StdLib.MigrationSharedPtr* ptr)
	{
		return *(melranex.locker.bindings.Migration**)ptr;
	}

	internal static unsafe melranex.locker.bindings.MigrationStateTransaction* LoadMigrationTransaction(StdLib.MigrationStateTransactionSharedPtr* self)
	{
		return *(melranex.locker.bindings.MigrationStateTransaction**)self;
	}

	internal static unsafe Djinni.MigrationStateRef* IdentityCjp(Djinni.MigrationStateRef* _Arg)
	{
		return _Arg;
	}

	internal static unsafe StdLib.MigrationStateTransactionSharedPtr* IdentityCij(StdLib.MigrationStateTransactionSharedPtr* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ralveria.MigrationStateTransactionCppProxy ToMigrationStateTransactionCppProxy(StdLib.MigrationStateTransactionSharedPtr* cppRef)
	{
		return CreateMigrationStateTransactionCppProxy(cppRef);
	}

	/// <summary>
	/// Passes the pointer stored in the slot to IsMigrationFutureReady, not the address of the slot
	/// itself.
	/// </summary>
	internal static unsafe bool IsMigrationTaskCompleted(Djinni.Layout79.Slot16Part79* self)
	{
		return IsMigrationFutureReady(*(void**)self);
	}

	/// <summary>
	/// Gets a completion slot from the promise through CreateCjwHandle, then gives self its own
	/// GCHandle to the same completion source. A result set through either handle therefore reaches
	/// one Task.
	/// </summary>
	internal static unsafe Djinni.Layout23.Slot8Part23* AssignTaskHandleFromNative(Djinni.Layout23.Slot8Part23* self, Djinni.TaskHandle* __promise_cs)
	{
		MigrationTaskCompletion* source = (MigrationTaskCompletion*)CreateCjwHandle(__promise_cs);
		CopyTaskHandleFromNative((MigrationTaskCompletion*)self, source);
		return self;
	}

	internal static unsafe Djinni.Layout23.Slot8Part23* CopyTaskHandle(Djinni.Layout23.Slot8Part23* self, Djinni.Layout23.Slot8Part23* other)
	{
		CopyTaskHandleFromNative((MigrationTaskCompletion*)self, (MigrationTaskCompletion*)other);
		return self;
	}

	internal static unsafe bool IsCijSet(StdLib.MigrationStateTransactionSharedPtr* self)
	{
		return *(void**)self != null;
	}

	/// <summary>
	/// Both overloads release the slot's handle through FreeTaskCompletion. The completion source
	/// can be collected once no other handle or reference holds it.
	/// </summary>
	internal static unsafe void FreeTaskHandle(Djinni.TaskHandle* self)
	{
		FreeTaskCompletion((MigrationTaskCompletion*)self);
	}

	internal static unsafe void FreeTaskHandleAlt(Djinni.Layout23.Slot8Part23* self)
	{
		FreeTaskCompletion((MigrationTaskCompletion*)self);
	}

	internal static unsafe void* DisposeCjm(Djinni.Proxy.MigrationStateProxyEntry* self, uint flags)
	{
		DestroyMigrationStateProxyEntry(self);
		if ((flags & 1u) != 0u)
		{
			delete(self, 32ul);
		}
		return self;
	}

	internal static unsafe StdLib.MigrationStateTransactionSharedPtr* IdentityCijRef(StdLib.MigrationStateTransactionSharedPtr* _Arg)
	{
		return _Arg;
	}

	internal static unsafe Djinni.TaskHandle* IdentityTaskHandle(Djinni.TaskHandle* _Arg)
	{
		return _Arg;
	}

	internal static unsafe Djinni.detail.MigrationSharedState* LoadTaskDetail(StdLib.MigrationFuturePtr* self)
	{
		return *(Djinni.detail.MigrationSharedState**)self;
	}

	internal static unsafe Djinni.Layout23.Slot8Part23* IdentityCjs(Djinni.Layout23.Slot8Part23* _Arg)
	{
		return _Arg;
	}

	internal static unsafe StdLib.MigrationFuturePtr* IdentityCjv(StdLib.MigrationFuturePtr* _Arg)
	{
		return _Arg;
	}

	internal static unsafe Djinni.FutureLayout.MigrationFutureFrame* IdentityCjx(Djinni.FutureLayout.MigrationFutureFrame* _Arg)
	{
		return _Arg;
	}

	internal static unsafe Djinni.FutureLayout.MigrationFutureFrame* IdentityCjxRef(Djinni.FutureLayout.MigrationFutureFrame* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Transfers ownership: the pointer is read from _Right and _Right is nulled before the pointer
	/// goes to ResetMigrationStateHolder. The pointer is therefore never held by both holders at
	/// once.
	/// </summary>
	internal static unsafe StdLib.MigrationStateHolder* MoveAssignCkj(StdLib.MigrationStateHolder* self, StdLib.StdRecord59* _Right)
	{
		Djinni.detail.DetailSlot24Part27* released = *(Djinni.detail.DetailSlot24Part27**)_Right;
		*(Djinni.detail.DetailSlot24Part27**)_Right = null;
		ResetMigrationStateHolder(self, (Djinni.detail.MigrationContinuation*)released);
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void FreeTaskCompletion(MigrationTaskCompletion* self)
	{
		// As in FreeGCHandle, a zero slot throws here, and the slot is zeroed after Free.
		GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)self);
		handle.Free();
		*(IntPtr*)self = IntPtr.Zero;
	}

	/// <summary>
	/// Every copy of a completion handle targets the same TaskCompletionSource, so each copy
	/// returns the same Task.
	/// </summary>
	internal static unsafe Task<ralveria.Result<ralveria.MigrationState>> GetTask(Djinni.TaskHandle* self)
	{
		return GetTaskCompletionSource((MigrationTaskCompletion*)self).Task;
	}

	/// <summary>
	/// Converts the native result with ToMigrationResult, then completes the source. SetResult
	/// throws InvalidOperationException if the source has already completed, so each source accepts
	/// exactly one result.
	/// </summary>
	internal static unsafe void SetTaskResult(Djinni.TaskHandle* self, Tl.MigrationResult* cpp)
	{
		TaskCompletionSource<ralveria.Result<ralveria.MigrationState>> completion = GetTaskCompletionSource((MigrationTaskCompletion*)self);
		ralveria.Result<ralveria.MigrationState> result = ToMigrationResult(cpp);
		completion.SetResult(result);
	}

	internal static unsafe Djinni.TaskHandle* CopyTaskCompletion(Djinni.TaskHandle* self, Djinni.TaskHandle* ctcs)
	{
		CopyTaskHandleFromNative((MigrationTaskCompletion*)self, (MigrationTaskCompletion*)ctcs);
		return self;
	}

	/// <summary>
	/// RunContinuationsAsynchronously stops awaiting code from running inline on the thread that
	/// later calls SetTaskResult. The new handle is stored in self, which must eventually be freed
	/// with FreeTaskHandle.
	/// </summary>
	internal static unsafe Djinni.TaskHandle* CreateTaskCompletion(Djinni.TaskHandle* self)
	{
		var completion = new TaskCompletionSource<ralveria.Result<ralveria.MigrationState>>(TaskCreationOptions.RunContinuationsAsynchronously);
		*(IntPtr*)self = GCHandle.ToIntPtr(GCHandle.Alloc(completion));
		return self;
	}

	internal static unsafe bool IsCjvSet(StdLib.MigrationFuturePtr* self)
	{
		return *(void**)self != null;
	}

	internal static unsafe melranex.locker.bindings.MigrationStateTransaction* LoadMigrationTransactionPtr(StdLib.MigrationStateTransactionPtrBase* self)
	{
		return *(melranex.locker.bindings.MigrationStateTransaction**)self;
	}

	/// <summary>
	/// The three migration result assignments all go through AssignMigrationResultStorage. Each
	/// base view is treated as starting at the storage address.
	/// </summary>
	internal static unsafe Tl.MigrationResult* AssignCjt(Tl.MigrationResult* self, Tl.MigrationResult* rhs)
	{
		AssignMigrationResultStorage((Tl.detail.MigrationResultStorage*)self, (Tl.detail.MigrationResultStorage*)rhs);
		return self;
	}

	internal static unsafe Tl.detail.MigrationResultAssignBase* AssignCka(Tl.detail.MigrationResultAssignBase* self, Tl.detail.MigrationResultAssignBase* rhs)
	{
		AssignMigrationResultStorage((Tl.detail.MigrationResultStorage*)self, (Tl.detail.MigrationResultStorage*)rhs);
		return self;
	}

	internal static unsafe Tl.detail.MigrationResultCopyBase* AssignCkb(Tl.detail.MigrationResultCopyBase* self, Tl.detail.MigrationResultCopyBase* rhs)
	{
		AssignMigrationResultStorage((Tl.detail.MigrationResultStorage*)self, (Tl.detail.MigrationResultStorage*)rhs);
		return self;
	}

	/// <summary>
	/// Ignores deleter and returns self unchanged; IdentityCok does the same for node pairs.
	/// </summary>
	internal static unsafe StdLib.MigrationCompressedPair* IdentityCkv(StdLib.MigrationCompressedPair* self, StdLib.MigrationDeleter* deleter)
	{
		return self;
	}

	/// <summary>
	/// Overwrites the stored pointer without reading the old value. Use ReleaseCjy first when the
	/// old pointer is still needed.
	/// </summary>
	internal static unsafe StdLib.StdRecord59* SetCjyPointer(StdLib.StdRecord59* self, Djinni.detail.DetailSlot24Part27* _Ptr)
	{
		*(Djinni.detail.DetailSlot24Part27**)self = _Ptr;
		return self;
	}

	internal static unsafe StdLib.MigrationDeleter* IdentityCkw(StdLib.MigrationDeleter* _Arg)
	{
		return _Arg;
	}

	internal static unsafe StdLib.MigrationMutexBox* AssignCkp(StdLib.MigrationMutexBox* self, StdLib.MigrationMutexBox* other)
	{
		AssignMigrationMutex((StdLib.OpaqueBlock64_127*)self, (StdLib.OpaqueBlock64_127*)other);
		return self;
	}

	internal static unsafe Tl.MigrationResult* IdentityCjt(Tl.MigrationResult* _Arg)
	{
		return _Arg;
	}

	internal static unsafe MigrationTaskCompletion* IdentityCko(MigrationTaskCompletion* _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.MigrationStateTransaction* LoadMigrationTransactionFromPtr(StdLib.MigrationStateTransactionSharedPtr* ptr)
	{
		return *(melranex.locker.bindings.MigrationStateTransaction**)ptr;
	}

	/// <summary>
	/// Returns the same address typed as the deleter; this is valid only where the deleter begins
	/// at that address.
	/// </summary>
	internal static unsafe StdLib.MigrationDeleter* CastCkwFromCkx(StdLib.StdRecord27* self)
	{
		return (StdLib.MigrationDeleter*)self;
	}

	/// <summary>
	/// Hands the pointer to the caller and empties the slot, making the caller responsible for it.
	/// An empty slot returns null.
	/// </summary>
	internal static unsafe Djinni.detail.DetailSlot24Part27* ReleaseCjy(StdLib.StdRecord59* self)
	{
		Djinni.detail.DetailSlot24Part27* released = *(Djinni.detail.DetailSlot24Part27**)self;
		*(Djinni.detail.DetailSlot24Part27**)self = null;
		return released;
	}

	internal static unsafe StdLib.MigrationCompressedPair* CastCkvFromCky(StdLib.MigrationPairHolder* self)
	{
		return (StdLib.MigrationCompressedPair*)self;
	}

	[SecuritySafeCritical]
	internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.MigrationState>> GetTaskCompletionSource(MigrationTaskCompletion* self)
	{
		GCHandle handle = GCHandle.FromIntPtr(*(IntPtr*)self);
		return (TaskCompletionSource<ralveria.Result<ralveria.MigrationState>>)handle.Target;
	}

	/// <summary>
	/// Same handle-copy rule as CopyGCHandle, applied to completion sources: each copy keeps the
	/// source alive independently and must be freed on its own.
	/// </summary>
	internal static unsafe MigrationTaskCompletion* CopyTaskHandleFromNative(MigrationTaskCompletion* self, MigrationTaskCompletion* other)
	{
		GCHandle source = GCHandle.FromIntPtr(*(IntPtr*)other);
		*(IntPtr*)self = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target));
		return self;
	}

	/// <summary>
	/// Stores a new handle to completion in the slot; release it with FreeTaskCompletion.
	/// </summary>
	internal static unsafe MigrationTaskCompletion* SetTaskCompletionSource(MigrationTaskCompletion* self, TaskCompletionSource<ralveria.Result<ralveria.MigrationState>> completion)
	{
		*(IntPtr*)self = GCHandle.ToIntPtr(GCHandle.Alloc(completion));
		return self;
	}

	internal static unsafe Djinni.detail.MigrationSharedState* LoadCjzDetail(StdLib.MigrationFuturePtrBase* self)
	{
		return *(Djinni.detail.MigrationSharedState**)self;
	}

	internal static unsafe void AssignCjv(StdLib.MigrationFuturePtr* self, StdLib.MigrationFuturePtr* _Other)
	{
		AssignMigrationFuturePtr((StdLib.MigrationFuturePtrBase*)self, (StdLib.MigrationFuturePtrBase*)_Other);
	}

	internal static unsafe void DisposeCkz(Djinni.detail.MigrationContinuation* self)
	{
	}

	/// <summary>
	/// Stores the value read from *pointer, so pointer itself must be non-null. The tag argument is
	/// not read.
	/// </summary>
	internal static unsafe StdLib.StdRecord27* ConstructCkx(StdLib.StdRecord27* self, StdLib._Zero_then_variadic_args_t tag, Djinni.detail.DetailSlot24Part27** pointer)
	{
		*(Djinni.detail.DetailSlot24Part27**)self = *pointer;
		return self;
	}

	/// <summary>
	/// Stores the new value and returns the old one, using plain reads and writes rather than
	/// Interlocked, so concurrent use needs outside locking. For example, if *_Val holds A and
	/// *_New_val holds B, *_Val becomes B, A is returned, and *_New_val still holds B. ExchangeCkz
	/// works the same way for continuations.
	/// </summary>
	internal static unsafe Djinni.detail.DetailSlot24Part27* ExchangeCkk(Djinni.detail.DetailSlot24Part27** _Val, void** _New_val)
	{
		Djinni.detail.DetailSlot24Part27* previous = *_Val;
		*_Val = (Djinni.detail.DetailSlot24Part27*)*_New_val;
		return previous;
	}

	internal static unsafe Djinni.detail.MigrationContinuation* ExchangeCkz(Djinni.detail.MigrationContinuation** _Val, Djinni.detail.MigrationContinuation** _New_val)
	{
		Djinni.detail.MigrationContinuation* previous = *_Val;
		*_Val = *_New_val;
		return previous;
	}

	internal static unsafe Tl.detail.MigrationResultStorage* IdentityCkc(Tl.detail.MigrationResultStorage* _Arg)
	{
		return _Arg;
	}

	internal static unsafe Tl.ExpectedValue* CastZiFromCke(Tl.detail.MigrationResultStorageBase* self)
	{
		return (Tl.ExpectedValue*)self;
	}

	/// <summary>
	/// Converts by integer value like the log-level conversions, with no range check.
	/// </summary>
	internal static ralveria.MigrationState ToMigrationState(melranex.locker.bindings.MigrationState state)
	{
		return (ralveria.MigrationState)state;
	}

	/// <summary>
	/// The error view here and the state view from CastMigrationStateFromCjt share one address.
	/// Which view is valid depends on the state the result holds, and neither cast checks it.
	/// </summary>
	internal static unsafe melranex.locker.bindings.Error* CastErrorFromCjt(Tl.MigrationResult* self)
	{
		return (melranex.locker.bindings.Error*)self;
	}

	internal static unsafe Djinni.detail.DetailSlot24Part27** IdentityCkkPtr(Djinni.detail.DetailSlot24Part27** _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.MigrationState* IdentityMigrationStatePtr(melranex.locker.bindings.MigrationState* _Val)
	{
		return _Val;
	}

	internal static unsafe Tl.detail.MigrationResultStorage* IdentityCkcRef(Tl.detail.MigrationResultStorage* _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.MigrationState* CastMigrationStateFromCjt(Tl.MigrationResult* self)
	{
		return (melranex.locker.bindings.MigrationState*)self;
	}

	internal static unsafe melranex.locker.bindings.MigrationState* IdentityMigrationStatePtrRef(melranex.locker.bindings.MigrationState* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Swaps through a temporary: with *_Left = A and *_Right = B, the result is *_Left = B and
	/// *_Right = A. Passing the same address twice leaves it unchanged.
	/// </summary>
	internal static unsafe void SwapCki(Djinni.detail.MigrationSharedState** _Left, Djinni.detail.MigrationSharedState** _Right)
	{
		Djinni.detail.MigrationSharedState* left = *_Left;
		*_Left = *_Right;
		*_Right = left;
	}

	internal static unsafe melranex.locker.bindings.MigrationState* CastMigrationStateFromCke(Tl.detail.MigrationResultStorageBase* self)
	{
		return (melranex.locker.bindings.MigrationState*)self;
	}

	internal static unsafe Tl.ExpectedValue* CastZiFromCjt(Tl.MigrationResult* self)
	{
		return (Tl.ExpectedValue*)self;
	}

	internal static unsafe StdLib.MigrationResultSlot* IdentityCku(StdLib.MigrationResultSlot* _Arg)
	{
		return _Arg;
	}

	internal static unsafe Djinni.detail.MigrationSharedState** IdentityCkiPtr(Djinni.detail.MigrationSharedState** _Arg)
	{
		return _Arg;
	}

	internal static unsafe Tl.MigrationResult* CastCjtFromCku(StdLib.MigrationResultSlot* self)
	{
		return (Tl.MigrationResult*)self;
	}

	internal static unsafe Tl.MigrationResult* IdentityCjtValue(Tl.MigrationResult* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void AssignCjtFromPointer(Tl.MigrationResult* _Obj, Tl.MigrationResult* source)
	{
		AssignMigrationResultStorage((Tl.detail.MigrationResultStorage*)_Obj, (Tl.detail.MigrationResultStorage*)source);
	}

	internal static unsafe Tl.MigrationResult* IdentityCjtCopy(Tl.MigrationResult* _Val)
	{
		return _Val;
	}

	internal static unsafe Tl.MigrationResult* AssignCjtReturn(Tl.MigrationResult* _Location, Tl.MigrationResult* source)
	{
		AssignMigrationResultStorage((Tl.detail.MigrationResultStorage*)_Location, (Tl.detail.MigrationResultStorage*)source);
		return _Location;
	}

	internal static unsafe StdLib.ArgumentHolder* IdentityBiw(StdLib.ArgumentHolder* _Arg)
	{
		return _Arg;
	}

	internal static unsafe StdLib.ArgumentHolderAlt* IdentityBot(StdLib.ArgumentHolderAlt* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns the box's own address typed as a NodeReference, with no check.
	/// </summary>
	internal static unsafe melranex.locker.bindings.NodeReference* CastNodeReferenceFromClu(StdLib.NodeReferenceBox* self)
	{
		return (melranex.locker.bindings.NodeReference*)self;
	}

	internal static unsafe melranex.locker.bindings.NodeTransaction* LoadNodeTransaction(StdLib.CppNodeTransaction* self)
	{
		return *(melranex.locker.bindings.NodeTransaction**)self;
	}

	internal static unsafe Djinni.NodeTransactionRef* IdentityCne(Djinni.NodeTransactionRef* _Arg)
	{
		return _Arg;
	}

	internal static unsafe StdLib.CppNodeTransaction* IdentityBmx(StdLib.CppNodeTransaction* _Arg)
	{
		return _Arg;
	}

	internal static unsafe ralveria.NodeTransactionCppProxy ToNodeTransactionCppProxy(StdLib.CppNodeTransaction* cppRef)
	{
		return CreateNodeTransactionCppProxy(cppRef);
	}

	/// <summary>
	/// Like IsMigrationTaskCompleted, passes the stored pointer to IsNodeFutureReady rather than
	/// the slot's address.
	/// </summary>
	internal static unsafe bool IsNodeTaskCompleted(Djinni.Layout58.Slot16Part58* self)
	{
		return IsNodeFutureReady(*(void**)self);
	}

	/// <summary>
	/// Mirrors AssignTaskHandleFromNative for node tasks: the slot obtained through CreateCnlHandle
	/// is copied into self as a new GCHandle to the same completion source.
	/// </summary>
	internal static unsafe Djinni.Layout41.Slot8Part41* AssignNodeTaskFromNative(Djinni.Layout41.Slot8Part41* self, Djinni.NodeTaskHandle* __promise_cs)
	{
		NativeNodeTaskHandle* source = (NativeNodeTaskHandle*)CreateCnlHandle(__promise_cs);
		CopyNodeCompletionHandle((NativeNodeTaskHandle*)self, source);
		return self;
	}

	internal static unsafe Djinni.Layout41.Slot8Part41* CopyNodeTask(Djinni.Layout41.Slot8Part41* self, Djinni.Layout41.Slot8Part41* other)
	{
		CopyNodeCompletionHandle((NativeNodeTaskHandle*)self, (NativeNodeTaskHandle*)other);
		return self;
	}

	internal static unsafe bool IsBmxSet(StdLib.CppNodeTransaction* self)
	{
		return *(void**)self != null;
	}

	internal static unsafe void FreeNodeTaskHandle(Djinni.NodeTaskHandle* self)
	{
		FreeNodeCompletion((NativeNodeTaskHandle*)self);
	}

	/// <summary>
	/// Each node result view, whatever its base type, is destroyed through DestroyNodeResultStorage
	/// at the same address. These Release helpers never free memory.
	/// </summary>
	internal static unsafe void ReleaseCni(Tl.NodeResult* self)
	{
		DestroyNodeResultStorage((Tl.detail.NodeResultStorageBase*)self);
	}

	internal static unsafe void ReleaseCnq(Tl.detail.NodeResultAssignBase* self)
	{
		DestroyNodeResultStorage((Tl.detail.NodeResultStorageBase*)self);
	}

	internal static unsafe void ReleaseCnr(Tl.detail.NodeResultCopyBase* self)
	{
		DestroyNodeResultStorage((Tl.detail.NodeResultStorageBase*)self);
	}

	internal static unsafe void ReleaseCns(Tl.detail.NodeResultStorage* self)
	{
		DestroyNodeResultStorage((Tl.detail.NodeResultStorageBase*)self);
	}

	internal static unsafe void ReleaseCnt(Tl.detail.NodeResultMoveBase* self)
	{
		DestroyNodeResultStorage((Tl.detail.NodeResultStorageBase*)self);
	}

	internal static unsafe void ReleaseCnu(Tl.detail.NodeResultDestructBase* self)
	{
		DestroyNodeResultStorage((Tl.detail.NodeResultStorageBase*)self);
	}

	internal static unsafe void FreeNodeTask(Djinni.Layout41.Slot8Part41* self)
	{
		FreeNodeCompletion((NativeNodeTaskHandle*)self);
	}

	internal static unsafe void* DisposeCmy(Djinni.Proxy.NodeTransactionProxyEntry* self, uint flags)
	{
		DestroyNodeTransactionProxyEntry(self);
		if ((flags & 1u) != 0u)
		{
			delete(self, 32ul);
		}
		return self;
	}

	internal static unsafe StdLib.CppNodeTransaction* IdentityBmxRef(StdLib.CppNodeTransaction* _Arg)
	{
		return _Arg;
	}

	internal static unsafe Djinni.NodeTaskHandle* IdentityCnl(Djinni.NodeTaskHandle* _Arg)
	{
		return _Arg;
	}

	internal static unsafe Djinni.detail.NodeSharedState* LoadCnyDetail(StdLib.NodeFuturePtr* self)
	{
		return *(Djinni.detail.NodeSharedState**)self;
	}

	internal static unsafe Djinni.Layout41.Slot8Part41* IdentityCnh(Djinni.Layout41.Slot8Part41* _Arg)
	{
		return _Arg;
	}

	internal static unsafe StdLib.NodeFuturePtr* IdentityCnk(StdLib.NodeFuturePtr* _Arg)
	{
		return _Arg;
	}

	internal static unsafe Djinni.Layout09.Slot16Part09* IdentityCnm(Djinni.Layout09.Slot16Part09* _Arg)
	{
		return _Arg;
	}

	internal static unsafe Djinni.Layout09.Slot16Part09* IdentityCnmRef(Djinni.Layout09.Slot16Part09* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same move as MoveAssignCkj: _Right is cleared, then the pointer is passed to
	/// ResetNodeStateHolder.
	/// </summary>
	internal static unsafe StdLib.NodeStateHolder* MoveAssignCnz(StdLib.NodeStateHolder* self, StdLib.StdRecord38* _Right)
	{
		Djinni.detail.DetailSlot24Part06* released = *(Djinni.detail.DetailSlot24Part06**)_Right;
		*(Djinni.detail.DetailSlot24Part06**)_Right = null;
		ResetNodeStateHolder(self, (Djinni.detail.NodeContinuation*)released);
		return self;
	}

	/// <summary>
	/// Reads the completion source stored in the handle and returns its Task; every copy of the
	/// handle returns the same Task.
	/// </summary>
	internal static unsafe Task<ralveria.Result<ralveria.Node>> GetNodeTask(Djinni.NodeTaskHandle* self)
	{
		return ReadNodeCompletion((NativeNodeTaskHandle*)self).Task;
	}

	/// <summary>
	/// Converts the native result with ToNodeResult, then completes the source. A second result for
	/// the same source makes SetResult throw InvalidOperationException.
	/// </summary>
	internal static unsafe void SetNodeTaskResult(Djinni.NodeTaskHandle* self, Tl.NodeResult* cpp)
	{
		TaskCompletionSource<ralveria.Result<ralveria.Node>> completion = ReadNodeCompletion((NativeNodeTaskHandle*)self);
		ralveria.Result<ralveria.Node> result = ToNodeResult(cpp);
		completion.SetResult(result);
	}

	internal static unsafe Djinni.NodeTaskHandle* CopyNodeTaskHandle(Djinni.NodeTaskHandle* self, Djinni.NodeTaskHandle* ctcs)
	{
		CopyNodeCompletionHandle((NativeNodeTaskHandle*)self, (NativeNodeTaskHandle*)ctcs);
		return self;
	}

	/// <summary>
	/// Creates the node completion source with asynchronous continuations, for the same reason as
	/// CreateTaskCompletion, and stores a new GCHandle to it in self.
	/// </summary>
	internal static unsafe Djinni.NodeTaskHandle* CreateNodeTaskCompletion(Djinni.NodeTaskHandle* self)
	{
		var completion = new TaskCompletionSource<ralveria.Result<ralveria.Node>>(TaskCreationOptions.RunContinuationsAsynchronously);
		*(IntPtr*)self = GCHandle.ToIntPtr(GCHandle.Alloc(completion));
		return self;
	}

	internal static unsafe bool IsCnkSet(StdLib.NodeFuturePtr* self)
	{
		return *(void**)self != null;
	}

	internal static unsafe melranex.locker.bindings.NodeTransaction* LoadNodeTransactionPtr(StdLib.NodeTransactionPtrBase* self)
	{
		return *(melranex.locker.bindings.NodeTransaction**)self;
	}

	/// <summary>
	/// The three node result assignments all go through AssignNodeResultStorage, treating each view
	/// as the storage address.
	/// </summary>
	internal static unsafe Tl.NodeResult* AssignCni(Tl.NodeResult* self, Tl.NodeResult* rhs)
	{
		AssignNodeResultStorage((Tl.detail.NodeResultStorage*)self, (Tl.detail.NodeResultStorage*)rhs);
		return self;
	}

	internal static unsafe Tl.detail.NodeResultAssignBase* AssignCnq(Tl.detail.NodeResultAssignBase* self, Tl.detail.NodeResultAssignBase* rhs)
	{
		AssignNodeResultStorage((Tl.detail.NodeResultStorage*)self, (Tl.detail.NodeResultStorage*)rhs);
		return self;
	}

	internal static unsafe Tl.detail.NodeResultCopyBase* AssignCnr(Tl.detail.NodeResultCopyBase* self, Tl.detail.NodeResultCopyBase* rhs)
	{
		AssignNodeResultStorage((Tl.detail.NodeResultStorage*)self, (Tl.detail.NodeResultStorage*)rhs);
		return self;
	}

	internal static unsafe StdLib.NodeCompressedPair* IdentityCok(StdLib.NodeCompressedPair* self, StdLib.NodeDeleter* deleter)
	{
		return self;
	}

	internal static unsafe Unnamed.NodeBridgeTag* IdentityCna(Unnamed.NodeBridgeTag* _Arg)
	{
		return _Arg;
	}

	internal static unsafe StdLib.StdRecord38* SetCnnPointer(StdLib.StdRecord38* self, Djinni.detail.DetailSlot24Part06* _Ptr)
	{
		*(Djinni.detail.DetailSlot24Part06**)self = _Ptr;
		return self;
	}

	internal static unsafe StdLib.NodeDeleter* IdentityCol(StdLib.NodeDeleter* _Arg)
	{
		return _Arg;
	}

	internal static unsafe StdLib.NodeMutexBox* AssignCoe(StdLib.NodeMutexBox* self, StdLib.NodeMutexBox* other)
	{
		AssignNodeMutex((StdLib.NodeMutexStorage*)self, (StdLib.NodeMutexStorage*)other);
		return self;
	}

	internal static unsafe Tl.NodeResult* IdentityCni(Tl.NodeResult* _Arg)
	{
		return _Arg;
	}

	internal static unsafe melranex.locker.bindings.NodeTransaction* LoadNodeTransactionFromPtr(StdLib.CppNodeTransaction* ptr)
	{
		return *(melranex.locker.bindings.NodeTransaction**)ptr;
	}

	internal static unsafe StdLib.NodeDeleter* CastColFromCom(StdLib.StdRecord06* self)
	{
		return (StdLib.NodeDeleter*)self;
	}

	/// <summary>
	/// Returns the held pointer and clears the slot, as ReleaseCjy does for migrations.
	/// </summary>
	internal static unsafe Djinni.detail.DetailSlot24Part06* ReleaseCnn(StdLib.StdRecord38* self)
	{
		Djinni.detail.DetailSlot24Part06* released = *(Djinni.detail.DetailSlot24Part06**)self;
		*(Djinni.detail.DetailSlot24Part06**)self = null;
		return released;
	}

	internal static unsafe StdLib.NodeCompressedPair* CastCokFromCon(StdLib.NodePairHolder* self)
	{
		return (StdLib.NodeCompressedPair*)self;
	}

	internal static unsafe Djinni.detail.NodeSharedState* LoadCnyDetailAlt(StdLib.NodeFuturePtrBase* self)
	{
		return *(Djinni.detail.NodeSharedState**)self;
	}

	internal static unsafe void AssignCnk(StdLib.NodeFuturePtr* self, StdLib.NodeFuturePtr* _Other)
	{
		AssignNodeFuturePtr((StdLib.NodeFuturePtrBase*)self, (StdLib.NodeFuturePtrBase*)_Other);
	}

	internal static unsafe void DisposeCoo(Djinni.detail.NodeContinuation* self)
	{
	}

	/// <summary>
	/// Destroys the node result storage, then frees its 200-byte block when bit 0 of flags is set;
	/// self is returned either way.
	/// </summary>
	internal static unsafe void* DisposeCni(Tl.NodeResult* self, uint flags)
	{
		DestroyNodeResultStorage((Tl.detail.NodeResultStorageBase*)self);
		if ((flags & 1u) != 0u)
		{
			delete(self, 200ul);
		}
		return self;
	}

	/// <summary>
	/// Copies the value read from *pointer into the first word, so pointer must be non-null; tag is
	/// not read.
	/// </summary>
	internal static unsafe StdLib.StdRecord06* ConstructCom(StdLib.StdRecord06* self, StdLib._Zero_then_variadic_args_t tag, Djinni.detail.DetailSlot24Part06** pointer)
	{
		*(Djinni.detail.DetailSlot24Part06**)self = *pointer;
		return self;
	}
}
