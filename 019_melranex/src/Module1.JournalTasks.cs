/*
 * Bridges native asynchronous operations to .NET tasks and supplies small pointer helpers for the
 * native side. For each result kind (directory info, soft-deleted nodes, long, node, node list,
 * content hash, user list, invitation list, object), a Create method wraps a new
 * TaskCompletionSource in a GCHandle and writes the handle's value into the first eight bytes of a
 * native slot. Get and Set read that slot back through a Read...Completion helper, either to hand
 * out the Task or to complete it with a converted native result, and Free releases the handle and
 * zeroes the slot. The expected order per slot is Create, then any number of Get calls, one Set,
 * and finally Free. The remaining members reinterpret pointers, test slots for zero, route
 * assignment and copy for several related types through one shared routine each, or return their
 * argument unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using Djinni;
using Djinni.detail;
using Microsoft.VisualBasic.CompilerServices;
using ralveria;
using StdLib;
using Tl;
using Tl.detail;

internal partial class Module1
{
	/// <summary>
	/// Releases the GCHandle that CreateDirectoryInfoTask stored in the slot, so it must run once
	/// per Create and only while the slot still holds that value. After this call the completion
	/// source is reachable only through references to its Task. Zeroing the eight bytes afterward
	/// leaves the slot empty instead of holding the value of a freed handle.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeDirectoryTaskHandle(NativeDirectoryTaskHandle* c)
	{
		// The slot's first pointer-sized value is the raw handle value written by
		// CreateDirectoryInfoTask.
		IntPtr ptr = new IntPtr((void*)(*(nint*)c));
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)c = 0L;
	}
        
	/// <summary>
	/// Returns the same Task for every call on a given slot, because it always comes from the one
	/// completion source stored there. Awaiting it yields whatever Result SetDirectoryInfoResult
	/// later supplies.
	/// </summary>
	internal static unsafe Task<Result<DirectoryInfo>> GetDirectoryInfoTask(NativeDirectoryTask* c)
	{
		return ReadDirectoryInfoCompletion((NativeDirectoryTaskHandle*)c).Task;
	}
        
	/// <summary>
	/// Completes the pending task with a native result. The conversion by wvp runs before
	/// SetResult, so if the conversion throws, the task stays incomplete.
	/// TaskCompletionSource.SetResult throws InvalidOperationException when the task has already
	/// completed, so this must run at most once per Create.
	/// </summary>
	internal static unsafe void SetDirectoryInfoResult(NativeDirectoryTask* c, BrnWrapper* cpp)
	{
		TaskCompletionSource<Result<DirectoryInfo>> tcs = ReadDirectoryInfoCompletion((NativeDirectoryTaskHandle*)c);
		Result<DirectoryInfo> arg_0 = wvp(cpp);
		// The source was created with RunContinuationsAsynchronously, so code awaiting the task
		// resumes on the thread pool rather than inline on the thread that calls this method.
		tcs.SetResult(arg_0);
	}
        
	/// <summary>
	/// Hands both slots to CopyDirectoryInfoHandle and returns c, so the call can be chained like
	/// an assignment.
	/// </summary>
	internal static unsafe NativeDirectoryTask* CopyDirectoryInfoTask(NativeDirectoryTask* c, NativeDirectoryTask* ctcs)
	{
		CopyDirectoryInfoHandle((NativeDirectoryTaskHandle*)c, (NativeDirectoryTaskHandle*)ctcs);
		return c;
	}
        
	internal static unsafe NativeDirectoryTask* CreateDirectoryInfoTask(NativeDirectoryTask* c)
	{
		// GCHandle.Alloc with the default Normal type keeps the completion source reachable while
		// only native memory refers to it; without the handle, the GC could collect it before Set
		// runs. Every Create needs a matching Free, or the source is never collected.
		IntPtr ptr = (IntPtr)GCHandle.Alloc(new TaskCompletionSource<Result<DirectoryInfo>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)((nint)ptr.ToPointer());
		return c;
	}
        
	/// <summary>
	/// Same release step as the directory variant, for the soft-deleted node list slot. It must run
	/// exactly once per CreateSoftDeletedTask, after which the slot reads as zero.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeSoftDeletedTaskHandle(NativeSoftDeletedTaskHandle* c)
	{
		IntPtr ptr = new IntPtr((void*)(*(nint*)c));
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)c = 0L;
	}
        
	internal static unsafe Task<Result<List<SoftDeletedNode>>> GetSoftDeletedTask(NativeSoftDeletedTask* c)
	{
		return ReadSoftDeletedCompletion((NativeSoftDeletedTaskHandle*)c).Task;
	}
        
	/// <summary>
	/// wvm turns the native wrapper into a Result holding a list of SoftDeletedNode, and that
	/// converted value is what awaiting code receives. The single-completion rule from
	/// SetDirectoryInfoResult applies here as well.
	/// </summary>
	internal static unsafe void SetSoftDeletedResult(NativeSoftDeletedTask* c, BrfWrapper* cpp)
	{
		TaskCompletionSource<Result<List<SoftDeletedNode>>> tcs = ReadSoftDeletedCompletion((NativeSoftDeletedTaskHandle*)c);
		Result<List<SoftDeletedNode>> arg_0 = wvm(cpp);
		tcs.SetResult(arg_0);
	}
        
	internal static unsafe NativeSoftDeletedTask* CopySoftDeletedTask(NativeSoftDeletedTask* c, NativeSoftDeletedTask* ctcs)
	{
		CopySoftDeletedHandle((NativeSoftDeletedTaskHandle*)c, (NativeSoftDeletedTaskHandle*)ctcs);
		return c;
	}
        
	internal static unsafe NativeSoftDeletedTask* CreateSoftDeletedTask(NativeSoftDeletedTask* c)
	{
		// The slot layout matches the other kinds: eight bytes holding the handle's IntPtr value,
		// written here and read back by ReadSoftDeletedCompletion.
		IntPtr ptr = (IntPtr)GCHandle.Alloc(new TaskCompletionSource<Result<List<SoftDeletedNode>>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)((nint)ptr.ToPointer());
		return c;
	}
        
	/// <summary>
	/// Frees the handle behind a Result&lt;long&gt; task slot and zeroes the slot. Get and Set must
	/// not be called on this slot afterward.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeLongTaskHandle(NativeLongTaskHandle* c)
	{
		IntPtr ptr = new IntPtr((void*)(*(nint*)c));
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)c = 0L;
	}
        
	internal static unsafe Task<Result<long>> GetLongTask(NativeLongTask* c)
	{
		return ReadLongCompletion((NativeLongTaskHandle*)c).Task;
	}
        
	/// <summary>
	/// wvj builds the Result&lt;long&gt; from the wrapper before the task is completed, so an
	/// exception during conversion leaves the task pending.
	/// </summary>
	internal static unsafe void SetLongResult(NativeLongTask* c, BqxWrapper* cpp)
	{
		TaskCompletionSource<Result<long>> tcs = ReadLongCompletion((NativeLongTaskHandle*)c);
		Result<long> arg_0 = wvj(cpp);
		tcs.SetResult(arg_0);
	}
        
	internal static unsafe NativeLongTask* CopyLongTask(NativeLongTask* c, NativeLongTask* ctcs)
	{
		CopyLongCompletionHandle((NativeLongTaskHandle*)c, (NativeLongTaskHandle*)ctcs);
		return c;
	}
        
	internal static unsafe NativeLongTask* CreateLongTask(NativeLongTask* c)
	{
		// Continuations on the Result<long> task run asynchronously, so the native caller of
		// SetLongResult is not blocked by awaiting code.
		IntPtr ptr = (IntPtr)GCHandle.Alloc(new TaskCompletionSource<Result<long>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)((nint)ptr.ToPointer());
		return c;
	}
        
	/// <summary>
	/// Release step for the Node task slot; it pairs with CreateNodeTask.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeNodeTaskHandle(NativeNodeTaskHandle* c)
	{
		IntPtr ptr = new IntPtr((void*)(*(nint*)c));
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)c = 0L;
	}
        
	internal static unsafe Task<Result<Node>> GetNodeTask(NativeNodeTask* c)
	{
		return ReadNodeCompletion((NativeNodeTaskHandle*)c).Task;
	}
        
	/// <summary>
	/// wvg builds the Result&lt;Node&gt; from the wrapper; SetResult then completes the task, and a
	/// second call throws.
	/// </summary>
	internal static unsafe void SetNodeResult(NativeNodeTask* c, BqoWrapper* cpp)
	{
		TaskCompletionSource<Result<Node>> tcs = ReadNodeCompletion((NativeNodeTaskHandle*)c);
		Result<Node> arg_0 = wvg(cpp);
		tcs.SetResult(arg_0);
	}
        
	internal static unsafe NativeNodeTask* CopyNodeTask(NativeNodeTask* c, NativeNodeTask* ctcs)
	{
		CopyNodeCompletionHandle((NativeNodeTaskHandle*)c, (NativeNodeTaskHandle*)ctcs);
		return c;
	}
        
	internal static unsafe NativeNodeTask* CreateNodeTask(NativeNodeTask* c)
	{
		// Each call allocates a new source and overwrites the slot. A slot that already held a
		// live handle loses that value without it being freed.
		IntPtr ptr = (IntPtr)GCHandle.Alloc(new TaskCompletionSource<Result<Node>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)((nint)ptr.ToPointer());
		return c;
	}
        
	/// <summary>
	/// Release step for the node list task slot; it pairs with CreateNodeListTask.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeNodeListTaskHandle(NativeNodeListTaskHandle* c)
	{
		IntPtr ptr = new IntPtr((void*)(*(nint*)c));
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)c = 0L;
	}
        
	internal static unsafe Task<Result<List<Node>>> GetNodeListTask(NativeNodeListTask* c)
	{
		return ReadNodeListCompletion((NativeNodeListTaskHandle*)c).Task;
	}
        
	internal static unsafe void SetNodeListResult(NativeNodeListTask* c, BqgWrapper* cpp)
	{
		TaskCompletionSource<Result<List<Node>>> tcs = ReadNodeListCompletion((NativeNodeListTaskHandle*)c);
		// wvd converts the native wrapper into a Result holding a list of Node before the task
		// completes.
		Result<List<Node>> arg_0 = wvd(cpp);
		tcs.SetResult(arg_0);
	}
        
	internal static unsafe NativeNodeListTask* CopyNodeListTask(NativeNodeListTask* c, NativeNodeListTask* ctcs)
	{
		CopyNodeListCompletionHandle((NativeNodeListTaskHandle*)c, (NativeNodeListTaskHandle*)ctcs);
		return c;
	}
        
	internal static unsafe NativeNodeListTask* CreateNodeListTask(NativeNodeListTask* c)
	{
		// Stores a fresh handle for a Result<List<Node>> source in the slot and returns the same
		// pointer.
		IntPtr ptr = (IntPtr)GCHandle.Alloc(new TaskCompletionSource<Result<List<Node>>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)((nint)ptr.ToPointer());
		return c;
	}
        
	/// <summary>
	/// Release step for the content hash task slot; it pairs with CreateContentHashTask.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeContentHashTaskHandle(NativeContentHashTaskHandle* c)
	{
		IntPtr ptr = new IntPtr((void*)(*(nint*)c));
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)c = 0L;
	}
        
	internal static unsafe Task<Result<ContentHash>> GetContentHashTask(NativeContentHashTask* c)
	{
		return ReadContentHashCompletion((NativeContentHashTaskHandle*)c).Task;
	}
        
	internal static unsafe void SetContentHashResult(NativeContentHashTask* c, BpyWrapper* cpp)
	{
		TaskCompletionSource<Result<ContentHash>> tcs = ReadContentHashCompletion((NativeContentHashTaskHandle*)c);
		// wva converts the wrapper into a Result<ContentHash>, which becomes the completed task's
		// value.
		Result<ContentHash> arg_0 = wva(cpp);
		tcs.SetResult(arg_0);
	}
        
	internal static unsafe NativeContentHashTask* CopyContentHashTask(NativeContentHashTask* c, NativeContentHashTask* ctcs)
	{
		CopyContentHashCompletionHandle((NativeContentHashTaskHandle*)c, (NativeContentHashTaskHandle*)ctcs);
		return c;
	}
        
	internal static unsafe NativeContentHashTask* CreateContentHashTask(NativeContentHashTask* c)
	{
		IntPtr ptr = (IntPtr)GCHandle.Alloc(new TaskCompletionSource<Result<ContentHash>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)((nint)ptr.ToPointer());
		return c;
	}
        
	/// <summary>
	/// Release step for the user list task slot; it pairs with CreateUserListTask.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeUserListTaskHandle(NativeUserListTaskHandle* c)
	{
		IntPtr ptr = new IntPtr((void*)(*(nint*)c));
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)c = 0L;
	}
        
	internal static unsafe Task<Result<List<User>>> GetUserListTask(NativeUserListTask* c)
	{
		return ReadUserListCompletion((NativeUserListTaskHandle*)c).Task;
	}
        
	internal static unsafe void SetUserListResult(NativeUserListTask* c, BpqWrapper* cpp)
	{
		TaskCompletionSource<Result<List<User>>> tcs = ReadUserListCompletion((NativeUserListTaskHandle*)c);
		// wux converts the wrapper into a Result holding a list of User.
		Result<List<User>> arg_0 = wux(cpp);
		tcs.SetResult(arg_0);
	}
        
	internal static unsafe NativeUserListTask* CopyUserListTask(NativeUserListTask* c, NativeUserListTask* ctcs)
	{
		CopyUserListCompletionHandle((NativeUserListTaskHandle*)c, (NativeUserListTaskHandle*)ctcs);
		return c;
	}
        
	internal static unsafe NativeUserListTask* CreateUserListTask(NativeUserListTask* c)
	{
		IntPtr ptr = (IntPtr)GCHandle.Alloc(new TaskCompletionSource<Result<List<User>>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)((nint)ptr.ToPointer());
		return c;
	}
        
	/// <summary>
	/// Release step for the invitation list task slot; it pairs with CreateInvitationListTask.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeInvitationListTaskHandle(NativeInvitationListTaskHandle* c)
	{
		IntPtr ptr = new IntPtr((void*)(*(nint*)c));
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)c = 0L;
	}
        
	internal static unsafe Task<Result<List<Invitation>>> GetInvitationListTask(NativeInvitationListTask* c)
	{
		return ReadInvitationListCompletion((NativeInvitationListTaskHandle*)c).Task;
	}
        
	internal static unsafe void SetInvitationListResult(NativeInvitationListTask* c, BpiWrapper* cpp)
	{
		TaskCompletionSource<Result<List<Invitation>>> tcs = ReadInvitationListCompletion((NativeInvitationListTaskHandle*)c);
		// wuu converts the wrapper into a Result holding a list of Invitation.
		Result<List<Invitation>> arg_0 = wuu(cpp);
		tcs.SetResult(arg_0);
	}
        
	internal static unsafe NativeInvitationListTask* CopyInvitationListTask(NativeInvitationListTask* c, NativeInvitationListTask* ctcs)
	{
		CopyInvitationListCompletionHandle((NativeInvitationListTaskHandle*)c, (NativeInvitationListTaskHandle*)ctcs);
		return c;
	}
        
	internal static unsafe NativeInvitationListTask* CreateInvitationListTask(NativeInvitationListTask* c)
	{
		IntPtr ptr = (IntPtr)GCHandle.Alloc(new TaskCompletionSource<Result<List<Invitation>>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)((nint)ptr.ToPointer());
		return c;
	}
        
	/// <summary>
	/// Release step for the object task slot; it pairs with CreateObjectTask.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeObjectTaskHandle(NativeObjectTaskHandle* c)
	{
		IntPtr ptr = new IntPtr((void*)(*(nint*)c));
		GCHandle handle = (GCHandle)ptr;
		handle.Free();
		*(long*)c = 0L;
	}
        
	internal static unsafe Task<Result<object>> GetObjectTask(NativeObjectTask* c)
	{
		return ReadObjectCompletion((NativeObjectTaskHandle*)c).Task;
	}
        
	/// <summary>
	/// Unlike the other Set methods, the native argument here is a NativeObjectResult converted by
	/// sme, and the payload is typed only as object, so awaiting code must cast it.
	/// </summary>
	internal static unsafe void SetObjectResult(NativeObjectTask* c, NativeObjectResult* cpp)
	{
		TaskCompletionSource<Result<object>> tcs = ReadObjectCompletion((NativeObjectTaskHandle*)c);
		Result<object> arg_0 = sme(cpp);
		tcs.SetResult(arg_0);
	}
        
	internal static unsafe NativeObjectTask* CopyObjectTask(NativeObjectTask* c, NativeObjectTask* ctcs)
	{
		CopyObjectCompletionHandle((NativeObjectTaskHandle*)c, (NativeObjectTaskHandle*)ctcs);
		return c;
	}
        
	internal static unsafe NativeObjectTask* CreateObjectTask(NativeObjectTask* c)
	{
		// The completion source holds Result<object>, so any payload kind can flow through this
		// slot.
		IntPtr ptr = (IntPtr)GCHandle.Alloc(new TaskCompletionSource<Result<object>>(TaskCreationOptions.RunContinuationsAsynchronously));
		*(long*)c = (long)((nint)ptr.ToPointer());
		return c;
	}
        
	/// <summary>
	/// Treats the first eight bytes at c as an address and returns it as a Journal pointer. No
	/// check is made, so a zeroed slot yields a null pointer.
	/// </summary>
	internal static unsafe melranex.locker.bindings.Journal* GetJournalPointer(buo* c)
	{
		return (melranex.locker.bindings.Journal*)(*(long*)c);
	}
        
	/// <summary>
	/// Reports whether the eight-byte slot at c holds any non-zero value: a slot holding 0 gives
	/// false, and any other value, such as 0x1000, gives true. MarshalAs U1 marshals the bool as a
	/// single byte for native callers.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSetAql(aql* c)
	{
		bool result;
		if (*(long*)c == 0L)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}
        
	/// <summary>
	/// Same zero test as IsSetAql, applied to a bpk slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSetBpk(bpk* c)
	{
		bool result;
		if (*(long*)c == 0L)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}
        
	/// <summary>
	/// Same zero test as IsSetAql, applied to a bps slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSetBps(bps* c)
	{
		bool result;
		if (*(long*)c == 0L)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}
        
	/// <summary>
	/// Same zero test as IsSetAql, applied to a bqa slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSetBqa(bqa* c)
	{
		bool result;
		if (*(long*)c == 0L)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}
        
	/// <summary>
	/// Same zero test as IsSetAql, applied to a bqi slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSetBqi(bqi* c)
	{
		bool result;
		if (*(long*)c == 0L)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}
        
	/// <summary>
	/// Same zero test as IsSetAql, applied to a bqq slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSetBqq(bqq* c)
	{
		bool result;
		if (*(long*)c == 0L)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}
        
	/// <summary>
	/// Same zero test as IsSetAql, applied to a bqz slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSetBqz(bqz* c)
	{
		bool result;
		if (*(long*)c == 0L)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}
        
	/// <summary>
	/// Same zero test as IsSetAql, applied to a brh slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSetBrh(brh* c)
	{
		bool result;
		if (*(long*)c == 0L)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}
        
	/// <summary>
	/// Same zero test as IsSetAql, applied to a brp slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSetBrp(brp* c)
	{
		bool result;
		if (*(long*)c == 0L)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}
        
	/// <summary>
	/// Same zero test as IsSetAql, applied to a brx slot.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSetBrx(brx* c)
	{
		bool result;
		if (*(long*)c == 0L)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}
        
	/// <summary>
	/// Ignores other and returns c, so the object at c is left exactly as it was.
	/// </summary>
	[SpecialName]
	internal static unsafe bvl* PassThroughBvlSelf(bvl* c, bvl* other)
	{
		return c;
	}
        
	/// <summary>
	/// Runs xhi on the object, then frees its 24-byte block only when bit 0 of flags is set. Flags
	/// of 1 or 3 free the block; flags of 0 or 2 do not. The pointer is returned either way, so
	/// after a freeing call it must not be dereferenced.
	/// </summary>
	internal static unsafe void* ScalarDeleteBxo(bxo* c, uint flags)
	{
		xhi(c);
		if ((flags & 1U) != 0U)
		{
			delete(c, 24UL);
		}
		return c;
	}
        
	/// <summary>
	/// Assignment goes through wqn on the shared bul view used by BrvWrapper, buj and buk, so each
	/// of those types must match bul at its start. Returning c allows chained assignment.
	/// </summary>
	internal static unsafe BrvWrapper* AssignBrvWrapper(BrvWrapper* c, BrvWrapper* rhs)
	{
		wqn((bul*)c, (bul*)rhs);
		return c;
	}
        
	/// <summary>
	/// Same wqn route as AssignBrvWrapper, for buj.
	/// </summary>
	internal static unsafe buj* AssignBuj(buj* c, buj* rhs)
	{
		wqn((bul*)c, (bul*)rhs);
		return c;
	}
        
	/// <summary>
	/// Same wqn route as AssignBrvWrapper, for buk.
	/// </summary>
	internal static unsafe buk* AssignBuk(buk* c, buk* rhs)
	{
		wqn((bul*)c, (bul*)rhs);
		return c;
	}
        
	/// <summary>
	/// BrnWrapper, bud and bue share wqz through the buf view in the same way the bul group shares
	/// wqn.
	/// </summary>
	internal static unsafe BrnWrapper* AssignBrnWrapper(BrnWrapper* c, BrnWrapper* rhs)
	{
		wqz((buf*)c, (buf*)rhs);
		return c;
	}
        
	internal static unsafe bud* AssignBud(bud* c, bud* rhs)
	{
		wqz((buf*)c, (buf*)rhs);
		return c;
	}
        
	internal static unsafe bue* AssignBue(bue* c, bue* rhs)
	{
		wqz((buf*)c, (buf*)rhs);
		return c;
	}
        
	/// <summary>
	/// Same two-step pattern as ScalarDeleteBxo, with xhd as the cleanup; bit 0 of flags alone
	/// decides whether delete runs.
	/// </summary>
	internal static unsafe void* ScalarDeleteByb(byb* c, uint flags)
	{
		xhd(c);
		if ((flags & 1U) != 0U)
		{
			delete(c, 24UL);
		}
		return c;
	}
        
	/// <summary>
	/// BrfWrapper, btx and bty all assign through wrl on the btz view.
	/// </summary>
	internal static unsafe BrfWrapper* AssignBrfWrapper(BrfWrapper* c, BrfWrapper* rhs)
	{
		wrl((btz*)c, (btz*)rhs);
		return c;
	}
        
	internal static unsafe btx* AssignBtx(btx* c, btx* rhs)
	{
		wrl((btz*)c, (btz*)rhs);
		return c;
	}
        
	internal static unsafe bty* AssignBty(bty* c, bty* rhs)
	{
		wrl((btz*)c, (btz*)rhs);
		return c;
	}
        
	/// <summary>
	/// BqxWrapper, btr and bts all assign through wrx on the btt view.
	/// </summary>
	internal static unsafe BqxWrapper* AssignBqxWrapper(BqxWrapper* c, BqxWrapper* rhs)
	{
		wrx((btt*)c, (btt*)rhs);
		return c;
	}
        
	internal static unsafe btr* AssignBtr(btr* c, btr* rhs)
	{
		wrx((btt*)c, (btt*)rhs);
		return c;
	}
        
	internal static unsafe bts* AssignBts(bts* c, bts* rhs)
	{
		wrx((btt*)c, (btt*)rhs);
		return c;
	}
        
	/// <summary>
	/// BqoWrapper, btl and btm all assign through wsj on the btn view.
	/// </summary>
	internal static unsafe BqoWrapper* AssignBqoWrapper(BqoWrapper* c, BqoWrapper* rhs)
	{
		wsj((btn*)c, (btn*)rhs);
		return c;
	}
        
	internal static unsafe btl* AssignBtl(btl* c, btl* rhs)
	{
		wsj((btn*)c, (btn*)rhs);
		return c;
	}
        
	internal static unsafe btm* AssignBtm(btm* c, btm* rhs)
	{
		wsj((btn*)c, (btn*)rhs);
		return c;
	}
        
	/// <summary>
	/// Cleanup by xgw, then the 24-byte block is freed only when bit 0 of flags is set; c is
	/// returned in both cases.
	/// </summary>
	internal static unsafe void* ScalarDeleteByu(byu* c, uint flags)
	{
		xgw(c);
		if ((flags & 1U) != 0U)
		{
			delete(c, 24UL);
		}
		return c;
	}
        
	/// <summary>
	/// BqgWrapper, btf and btg all assign through wsv on the bth view.
	/// </summary>
	internal static unsafe BqgWrapper* AssignBqgWrapper(BqgWrapper* c, BqgWrapper* rhs)
	{
		wsv((bth*)c, (bth*)rhs);
		return c;
	}
        
	internal static unsafe btf* AssignBtf(btf* c, btf* rhs)
	{
		wsv((bth*)c, (bth*)rhs);
		return c;
	}
        
	internal static unsafe btg* AssignBtg(btg* c, btg* rhs)
	{
		wsv((bth*)c, (bth*)rhs);
		return c;
	}
        
	/// <summary>
	/// BpyWrapper, bsz and bta all assign through wth on the btb view.
	/// </summary>
	internal static unsafe BpyWrapper* AssignBpyWrapper(BpyWrapper* c, BpyWrapper* rhs)
	{
		wth((btb*)c, (btb*)rhs);
		return c;
	}
        
	internal static unsafe bsz* AssignBsz(bsz* c, bsz* rhs)
	{
		wth((btb*)c, (btb*)rhs);
		return c;
	}
        
	internal static unsafe bta* AssignBta(bta* c, bta* rhs)
	{
		wth((btb*)c, (btb*)rhs);
		return c;
	}
        
	/// <summary>
	/// Cleanup by xgr, then the 24-byte block is freed only when bit 0 of flags is set.
	/// </summary>
	internal static unsafe void* ScalarDeleteBzo(bzo* c, uint flags)
	{
		xgr(c);
		if ((flags & 1U) != 0U)
		{
			delete(c, 24UL);
		}
		return c;
	}
        
	/// <summary>
	/// BpqWrapper, bst and bsu all assign through wtu on the bsv view.
	/// </summary>
	internal static unsafe BpqWrapper* AssignBpqWrapper(BpqWrapper* c, BpqWrapper* rhs)
	{
		wtu((bsv*)c, (bsv*)rhs);
		return c;
	}
        
	internal static unsafe bst* AssignBst(bst* c, bst* rhs)
	{
		wtu((bsv*)c, (bsv*)rhs);
		return c;
	}
        
	internal static unsafe bsu* AssignBsu(bsu* c, bsu* rhs)
	{
		wtu((bsv*)c, (bsv*)rhs);
		return c;
	}
        
	/// <summary>
	/// Cleanup by xgo, then the 24-byte block is freed only when bit 0 of flags is set.
	/// </summary>
	internal static unsafe void* ScalarDeleteBzv(bzv* c, uint flags)
	{
		xgo(c);
		if ((flags & 1U) != 0U)
		{
			delete(c, 24UL);
		}
		return c;
	}
        
	/// <summary>
	/// BpiWrapper, bsn and bso all assign through wug on the bsp view.
	/// </summary>
	internal static unsafe BpiWrapper* AssignBpiWrapper(BpiWrapper* c, BpiWrapper* rhs)
	{
		wug((bsp*)c, (bsp*)rhs);
		return c;
	}
        
	internal static unsafe bsn* AssignBsn(bsn* c, bsn* rhs)
	{
		wug((bsp*)c, (bsp*)rhs);
		return c;
	}
        
	internal static unsafe bso* AssignBso(bso* c, bso* rhs)
	{
		wug((bsp*)c, (bsp*)rhs);
		return c;
	}
        
	/// <summary>
	/// Identity forward: returns the pointer it receives and performs no move or copy.
	/// </summary>
	internal static unsafe bnq* ForwardBnq(bnq* value)
	{
		return value;
	}
        
	internal static unsafe bnw* ForwardBnw(bnw* value)
	{
		return value;
	}
        
	/// <summary>
	/// Writes nothing to c and ignores other, so the block at c keeps its prior contents; the same
	/// holds for every Construct method through ConstructCat.
	/// </summary>
	internal static unsafe arn* ConstructArn(arn* c, cac* other)
	{
		return c;
	}
        
	internal static unsafe cad* ConstructCad(cad* c, cae* other)
	{
		return c;
	}
        
	internal static unsafe caf* ConstructCaf(caf* c, cag* other)
	{
		return c;
	}
        
	internal static unsafe cah* ConstructCah(cah* c, cai* other)
	{
		return c;
	}
        
	internal static unsafe caj* ConstructCaj(caj* c, cak* other)
	{
		return c;
	}
        
	internal static unsafe cal* ConstructCal(cal* c, cam* other)
	{
		return c;
	}
        
	internal static unsafe can* ConstructCan(can* c, cao* other)
	{
		return c;
	}
        
	internal static unsafe cap* ConstructCap(cap* c, caq* other)
	{
		return c;
	}
        
	internal static unsafe car* ConstructCar(car* c, cas* other)
	{
		return c;
	}
        
	internal static unsafe cat* ConstructCat(cat* c, cau* other)
	{
		return c;
	}
        
	/// <summary>
	/// Returns value unchanged.
	/// </summary>
	internal static unsafe a.bng* ForwardBng(a.bng* value)
	{
		return value;
	}
        
	internal static unsafe melranex.locker.bindings.FileContent* ForwardFileContent(melranex.locker.bindings.FileContent* value)
	{
		return value;
	}
        
	internal static unsafe melranex.locker.bindings.NodeDestination* ForwardNodeDestination(melranex.locker.bindings.NodeDestination* value)
	{
		return value;
	}
        
	/// <summary>
	/// Copies the tag into a local before passing it to xnv, which receives the block viewed as bob
	/// together with the destination pointer. Returning c lets the caller use the built block
	/// directly.
	/// </summary>
	internal static unsafe OpaqueBlock72_119* ConstructInPlaceNodeDestination(OpaqueBlock72_119* c, in_place_t tag, melranex.locker.bindings.NodeDestination* destination)
	{
		in_place_t inPlace = tag;
		xnv((bob*)c, inPlace, destination);
		return c;
	}
        
	internal static unsafe om* ForwardOm(om* value)
	{
		return value;
	}
        
	/// <summary>
	/// Stores _Ptr as the first eight bytes of the record, so a null _Ptr stores 0, and returns c.
	/// The other InitStdRecord methods follow the same pattern with their own slot types.
	/// </summary>
	internal static unsafe StdRecord61* InitStdRecord61(StdRecord61* c, DetailSlot24Part29* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}
        
	internal static unsafe cac* ForwardCac(cac* value)
	{
		return value;
	}
        
	internal static unsafe melranex.locker.bindings.NodeReference* ForwardNodeReference(melranex.locker.bindings.NodeReference* value)
	{
		return value;
	}
        
	/// <summary>
	/// Stores _Ptr into the first eight bytes of the record and returns c.
	/// </summary>
	internal static unsafe StdRecord53* InitStdRecord53(StdRecord53* c, DetailSlot24Part21* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}
        
	internal static unsafe cae* ForwardCae(cae* value)
	{
		return value;
	}
        
	internal static unsafe StdRecord57* InitStdRecord57(StdRecord57* c, DetailSlot24Part25* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}
        
	internal static unsafe cag* ForwardCag(cag* value)
	{
		return value;
	}
        
	internal static unsafe StdRecord48* InitStdRecord48(StdRecord48* c, DetailSlot24Part16* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}
        
	internal static unsafe cai* ForwardCai(cai* value)
	{
		return value;
	}
        
	internal static unsafe StdRecord54* InitStdRecord54(StdRecord54* c, DetailSlot24Part22* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}
        
	internal static unsafe cak* ForwardCak(cak* value)
	{
		return value;
	}
        
	internal static unsafe StdRecord49* InitStdRecord49(StdRecord49* c, DetailSlot24Part17* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}
        
	internal static unsafe cam* ForwardCam(cam* value)
	{
		return value;
	}
        
	internal static unsafe StdRecord62* InitStdRecord62(StdRecord62* c, DetailSlot24Part30* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}
        
	internal static unsafe cao* ForwardCao(cao* value)
	{
		return value;
	}
        
	internal static unsafe StdRecord56* InitStdRecord56(StdRecord56* c, DetailSlot24Part24* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}
        
	internal static unsafe caq* ForwardCaq(caq* value)
	{
		return value;
	}
        
	internal static unsafe StdRecord34* InitStdRecord34(StdRecord34* c, DetailSlot24Part02* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}
        
	internal static unsafe cas* ForwardCas(cas* value)
	{
		return value;
	}
        
	internal static unsafe StdRecord55* InitStdRecord55(StdRecord55* c, DetailSlot24Part23* _Ptr)
	{
		*(long*)c = (long)_Ptr;
		return c;
	}
        
	internal static unsafe cau* ForwardCau(cau* value)
	{
		return value;
	}
        
	/// <summary>
	/// Copies through wno on the bxq view of both pointers and returns the destination c.
	/// </summary>
	internal static unsafe bxp* CopyBxp(bxp* c, bxp* other)
	{
		wno((bxq*)c, (bxq*)other);
		return c;
	}
        
	internal static unsafe BrvWrapper* ForwardBrvWrapper(BrvWrapper* value)
	{
		return value;
	}
        
	internal static unsafe NativeOpaqueHandle* ForwardOpaqueHandle(NativeOpaqueHandle* value)
	{
		return value;
	}
        
	/// <summary>
	/// wnu operates on OpaqueBlock64_130 views, so for copying, bxv is treated as that block.
	/// </summary>
	internal static unsafe bxv* CopyBxv(bxv* c, bxv* other)
	{
		wnu((OpaqueBlock64_130*)c, (OpaqueBlock64_130*)other);
		return c;
	}
        
	internal static unsafe BrnWrapper* ForwardBrnWrapper(BrnWrapper* value)
	{
		return value;
	}
        
	internal static unsafe NativeDirectoryTaskHandle* ForwardDirectoryTaskHandle(NativeDirectoryTaskHandle* value)
	{
		return value;
	}
        
	/// <summary>
	/// Copies through woa on the byd view.
	/// </summary>
	internal static unsafe byc* CopyByc(byc* c, byc* other)
	{
		woa((byd*)c, (byd*)other);
		return c;
	}
        
	internal static unsafe BrfWrapper* ForwardBrfWrapper(BrfWrapper* value)
	{
		return value;
	}
        
	internal static unsafe NativeSoftDeletedTaskHandle* ForwardSoftDeletedTaskHandle(NativeSoftDeletedTaskHandle* value)
	{
		return value;
	}
        
	/// <summary>
	/// wog operates on OpaqueBlock64_125 views, so for copying, byi is treated as that block.
	/// </summary>
	internal static unsafe byi* CopyByi(byi* c, byi* other)
	{
		wog((OpaqueBlock64_125*)c, (OpaqueBlock64_125*)other);
		return c;
	}
        
	internal static unsafe BqxWrapper* ForwardBqxWrapper(BqxWrapper* value)
	{
		return value;
	}
        
	internal static unsafe NativeLongTaskHandle* ForwardLongTaskHandle(NativeLongTaskHandle* value)
	{
		return value;
	}
        
	/// <summary>
	/// Copies through wom on the byp view.
	/// </summary>
	internal static unsafe byo* CopyByo(byo* c, byo* other)
	{
		wom((byp*)c, (byp*)other);
		return c;
	}
        
	internal static unsafe BqoWrapper* ForwardBqoWrapper(BqoWrapper* value)
	{
		return value;
	}
        
	internal static unsafe NativeNodeTaskHandle* ForwardNodeTaskHandle(NativeNodeTaskHandle* value)
	{
		return value;
	}
        
	/// <summary>
	/// Copies through wos on the byw view.
	/// </summary>
	internal static unsafe byv* CopyByv(byv* c, byv* other)
	{
		wos((byw*)c, (byw*)other);
		return c;
	}
        
	internal static unsafe BqgWrapper* ForwardBqgWrapper(BqgWrapper* value)
	{
		return value;
	}
        
	internal static unsafe NativeNodeListTaskHandle* ForwardNodeListTaskHandle(NativeNodeListTaskHandle* value)
	{
		return value;
	}
        
	/// <summary>
	/// Copies through woy on the bzj view.
	/// </summary>
	internal static unsafe bzi* CopyBzi(bzi* c, bzi* other)
	{
		woy((bzj*)c, (bzj*)other);
		return c;
	}
        
	internal static unsafe BpyWrapper* ForwardBpyWrapper(BpyWrapper* value)
	{
		return value;
	}
        
	internal static unsafe NativeContentHashTaskHandle* ForwardContentHashTaskHandle(NativeContentHashTaskHandle* value)
	{
		return value;
	}
        
	/// <summary>
	/// Copies through wpe on the bzq view.
	/// </summary>
	internal static unsafe bzp* CopyBzp(bzp* c, bzp* other)
	{
		wpe((bzq*)c, (bzq*)other);
		return c;
	}
        
	internal static unsafe BpqWrapper* ForwardBpqWrapper(BpqWrapper* value)
	{
		return value;
	}
        
	internal static unsafe NativeUserListTaskHandle* ForwardUserListTaskHandle(NativeUserListTaskHandle* value)
	{
		return value;
	}
        
	/// <summary>
	/// Copies through wpk on the bzx view.
	/// </summary>
	internal static unsafe bzw* CopyBzw(bzw* c, bzw* other)
	{
		wpk((bzx*)c, (bzx*)other);
		return c;
	}
        
	internal static unsafe BpiWrapper* ForwardBpiWrapper(BpiWrapper* value)
	{
		return value;
	}
        
	internal static unsafe NativeInvitationListTaskHandle* ForwardInvitationListTaskHandle(NativeInvitationListTaskHandle* value)
	{
		return value;
	}
        
	/// <summary>
	/// Copies through tnj on the arc view and returns c.
	/// </summary>
	internal static unsafe arb* CopyArb(arb* c, arb* other)
	{
		tnj((arc*)c, (arc*)other);
		return c;
	}
        
	internal static unsafe NativeObjectTaskHandle* ForwardObjectTaskHandle(NativeObjectTaskHandle* value)
	{
		return value;
	}
        
	/// <summary>
	/// Same unchecked eight-byte read as GetJournalPointer, applied to a CppJournal slot.
	/// </summary>
	internal static unsafe melranex.locker.bindings.Journal* ReadJournalPointer(CppJournal* ptr)
	{
		return (melranex.locker.bindings.Journal*)(*(long*)ptr);
	}
        
	/// <summary>
	/// The body is empty, so any range from _First to _Last, including an empty one, is left
	/// untouched, and _Al is not used.
	/// </summary>
	internal static unsafe void DestroyNodeReferenceRange(melranex.locker.bindings.NodeReference* _First, melranex.locker.bindings.NodeReference* _Last, cav* _Al)
	{
	}
}
