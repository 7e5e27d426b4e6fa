using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

internal partial class Module1
{
    internal static unsafe void SetDropLinkUnlockResult(Djinni.DropLinkUnlockPromise* self, Tl.DropLinkUnlockExpected* cpp)
    {
        TaskCompletionSource<ralveria.Result<ralveria.DropLinkUnlockTransaction>> completion = GetCompletionSource((DropLinkUnlockCompletionHandle*)self);
        ralveria.Result<ralveria.DropLinkUnlockTransaction> result = ToDropLinkUnlockResult(cpp);
        completion.SetResult(result);
    }

    internal static unsafe Djinni.DropLinkUnlockPromise* AssignDropLinkTask(Djinni.DropLinkUnlockPromise* self, Djinni.DropLinkUnlockPromise* source)
    {
        CopyHandle((DropLinkUnlockCompletionHandle*)self, (DropLinkUnlockCompletionHandle*)source);
        return self;
    }

    internal static unsafe Djinni.DropLinkUnlockPromise* AllocateDropLinkTask(Djinni.DropLinkUnlockPromise* self)
    {
        var completion = new TaskCompletionSource<ralveria.Result<ralveria.DropLinkUnlockTransaction>>(TaskCreationOptions.RunContinuationsAsynchronously);
        *(long*)self = (long)GCHandle.ToIntPtr(GCHandle.Alloc(completion));
        return self;
    }

    internal static unsafe melranex.locker.bindings.Session* GetSession(StdLib.SessionHandle* self)
    {
        return *(melranex.locker.bindings.Session**)self;
    }

    internal static unsafe bool HasValue(StdLib.StdOwner1* self)
    {
        return *(long*)self != 0L;
    }

    internal static unsafe bool HasValue(StdLib.StdOwner2* self)
    {
        return *(long*)self != 0L;
    }

    internal static unsafe bool HasValue(StdLib.StdOwner3* self)
    {
        return *(long*)self != 0L;
    }

    internal static unsafe melranex.locker.bindings.Error* AsError(Tl.UuidExpected* self)
    {
        return (melranex.locker.bindings.Error*)self;
    }

    internal static unsafe Tl.ShareLinkUnlockExpected* CopyAssign2(Tl.ShareLinkUnlockExpected* self, Tl.ShareLinkUnlockExpected* rhs)
    {
        AssignStorage((Tl.detail.ShareLinkUnlockStorage*)self, (Tl.detail.ShareLinkUnlockStorage*)rhs);
        return self;
    }

    internal static unsafe Tl.detail.ShareLinkUnlockCopyBase* CopyAssign(Tl.detail.ShareLinkUnlockCopyBase* self, Tl.detail.ShareLinkUnlockCopyBase* rhs)
    {
        AssignStorage((Tl.detail.ShareLinkUnlockStorage*)self, (Tl.detail.ShareLinkUnlockStorage*)rhs);
        return self;
    }

    internal static unsafe Tl.detail.ShareLinkUnlockMoveBase* CopyAssign(Tl.detail.ShareLinkUnlockMoveBase* self, Tl.detail.ShareLinkUnlockMoveBase* rhs)
    {
        AssignStorage((Tl.detail.ShareLinkUnlockStorage*)self, (Tl.detail.ShareLinkUnlockStorage*)rhs);
        return self;
    }

    internal static unsafe Tl.UnlockExpected* CopyAssign3(Tl.UnlockExpected* self, Tl.UnlockExpected* rhs)
    {
        AssignStorage((Tl.detail.UnlockStorage*)self, (Tl.detail.UnlockStorage*)rhs);
        return self;
    }

    internal static unsafe Tl.detail.UnlockCopyBase* CopyAssign(Tl.detail.UnlockCopyBase* self, Tl.detail.UnlockCopyBase* rhs)
    {
        AssignStorage((Tl.detail.UnlockStorage*)self, (Tl.detail.UnlockStorage*)rhs);
        return self;
    }

    internal static unsafe Tl.detail.UnlockMoveBase* CopyAssign(Tl.detail.UnlockMoveBase* self, Tl.detail.UnlockMoveBase* rhs)
    {
        AssignStorage((Tl.detail.UnlockStorage*)self, (Tl.detail.UnlockStorage*)rhs);
        return self;
    }

    internal static unsafe Tl.DropLinkUnlockExpected* CopyAssign3(Tl.DropLinkUnlockExpected* self, Tl.DropLinkUnlockExpected* rhs)
    {
        AssignStorage((Tl.detail.DropLinkUnlockStorage*)self, (Tl.detail.DropLinkUnlockStorage*)rhs);
        return self;
    }

    internal static unsafe Tl.detail.DropLinkUnlockCopyBase* CopyAssign(Tl.detail.DropLinkUnlockCopyBase* self, Tl.detail.DropLinkUnlockCopyBase* rhs)
    {
        AssignStorage((Tl.detail.DropLinkUnlockStorage*)self, (Tl.detail.DropLinkUnlockStorage*)rhs);
        return self;
    }

    internal static unsafe Tl.detail.DropLinkUnlockMoveBase* CopyAssign(Tl.detail.DropLinkUnlockMoveBase* self, Tl.detail.DropLinkUnlockMoveBase* rhs)
    {
        AssignStorage((Tl.detail.DropLinkUnlockStorage*)self, (Tl.detail.DropLinkUnlockStorage*)rhs);
        return self;
    }

    internal static unsafe StdLib.StdDeleterBase18* MoveConstruct(StdLib.StdDeleterBase18* self, StdLib.StdDeleter18* other)
    {
        return self;
    }

    internal static unsafe StdLib.StdDeleterBase19* MoveConstruct(StdLib.StdDeleterBase19* self, StdLib.StdDeleter19* other)
    {
        return self;
    }

    internal static unsafe StdLib.StdDeleterBase20* MoveConstruct(StdLib.StdDeleterBase20* self, StdLib.StdDeleter20* other)
    {
        return self;
    }

    internal static unsafe StdLib.StdRecord50* SetPointer(StdLib.StdRecord50* self, Djinni.detail.DetailSlot24Part18* ptr)
    {
        *(Djinni.detail.DetailSlot24Part18**)self = ptr;
        return self;
    }

    internal static unsafe StdLib.StdDeleter18* Forward(StdLib.StdDeleter18* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.StdRecord51* SetPointer(StdLib.StdRecord51* self, Djinni.detail.DetailSlot24Part19* ptr)
    {
        *(Djinni.detail.DetailSlot24Part19**)self = ptr;
        return self;
    }

    internal static unsafe StdLib.StdDeleter19* Forward(StdLib.StdDeleter19* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.StdRecord52* SetPointer(StdLib.StdRecord52* self, Djinni.detail.DetailSlot24Part20* ptr)
    {
        *(Djinni.detail.DetailSlot24Part20**)self = ptr;
        return self;
    }

    internal static unsafe StdLib.StdDeleter20* Forward(StdLib.StdDeleter20* arg)
    {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.Uuid* AsUuid(Tl.UuidExpected* self)
    {
        return (melranex.locker.bindings.Uuid*)self;
    }

    internal static unsafe StdLib.StdOptional1* CopyAssign(StdLib.StdOptional1* self, StdLib.StdOptional1* other)
    {
        AssignOptional((StdLib.StdOptionalAssignBase1*)self, (StdLib.StdOptionalAssignBase1*)other);
        return self;
    }

    internal static unsafe Tl.ShareLinkUnlockExpected* Forward2(Tl.ShareLinkUnlockExpected* arg)
    {
        return arg;
    }

    internal static unsafe UnlockCompletionHandle* Forward(UnlockCompletionHandle* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.StdOptional2* CopyAssign(StdLib.StdOptional2* self, StdLib.StdOptional2* other)
    {
        AssignOptional((StdLib.StdOptionalAssignBase2*)self, (StdLib.StdOptionalAssignBase2*)other);
        return self;
    }

    internal static unsafe Tl.UnlockExpected* Forward3(Tl.UnlockExpected* arg)
    {
        return arg;
    }

    internal static unsafe ShareLinkUnlockCompletionHandle* Forward(ShareLinkUnlockCompletionHandle* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.StdOptional3* CopyAssign(StdLib.StdOptional3* self, StdLib.StdOptional3* other)
    {
        AssignOptional((StdLib.StdOptionalAssignBase3*)self, (StdLib.StdOptionalAssignBase3*)other);
        return self;
    }

    internal static unsafe Tl.DropLinkUnlockExpected* Forward3(Tl.DropLinkUnlockExpected* arg)
    {
        return arg;
    }

    internal static unsafe DropLinkUnlockCompletionHandle* Forward(DropLinkUnlockCompletionHandle* arg)
    {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.Session* GetSession(StdLib.SessionPointer* ptr)
    {
        return *(melranex.locker.bindings.Session**)ptr;
    }

    internal static unsafe StdLib.StdDeleter20* Reinterpret(StdLib.StdRecord20* self)
    {
        return (StdLib.StdDeleter20*)self;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part20* ReleasePointer(StdLib.StdRecord52* self)
    {
        Djinni.detail.DetailSlot24Part20* held = *(Djinni.detail.DetailSlot24Part20**)self;
        *(Djinni.detail.DetailSlot24Part20**)self = null;
        return held;
    }

    internal static unsafe StdLib.StdDeleterBase20* Reinterpret(StdLib.StdPair20* self)
    {
        return (StdLib.StdDeleterBase20*)self;
    }

    internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.UnlockTransaction>> GetCompletionSource(UnlockCompletionHandle* self)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)self));
        return (TaskCompletionSource<ralveria.Result<ralveria.UnlockTransaction>>)handle.Target;
    }

    internal static unsafe UnlockCompletionHandle* CopyHandle(UnlockCompletionHandle* self, UnlockCompletionHandle* source)
    {
        GCHandle sourceHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)source));
        *(long*)self = (long)GCHandle.ToIntPtr(GCHandle.Alloc(sourceHandle.Target));
        return self;
    }

    internal static unsafe UnlockCompletionHandle* AllocateHandle(UnlockCompletionHandle* self, TaskCompletionSource<ralveria.Result<ralveria.UnlockTransaction>> completion)
    {
        *(long*)self = (long)GCHandle.ToIntPtr(GCHandle.Alloc(completion));
        return self;
    }

    internal static unsafe StdLib.StdDeleter19* Reinterpret(StdLib.StdRecord19* self)
    {
        return (StdLib.StdDeleter19*)self;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part19* ReleasePointer(StdLib.StdRecord51* self)
    {
        Djinni.detail.DetailSlot24Part19* held = *(Djinni.detail.DetailSlot24Part19**)self;
        *(Djinni.detail.DetailSlot24Part19**)self = null;
        return held;
    }

    internal static unsafe StdLib.StdDeleterBase19* Reinterpret(StdLib.StdPair19* self)
    {
        return (StdLib.StdDeleterBase19*)self;
    }

    internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.ShareLinkUnlockTransaction>> GetCompletionSource(ShareLinkUnlockCompletionHandle* self)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)self));
        return (TaskCompletionSource<ralveria.Result<ralveria.ShareLinkUnlockTransaction>>)handle.Target;
    }

    internal static unsafe ShareLinkUnlockCompletionHandle* CopyHandle(ShareLinkUnlockCompletionHandle* self, ShareLinkUnlockCompletionHandle* source)
    {
        GCHandle sourceHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)source));
        *(long*)self = (long)GCHandle.ToIntPtr(GCHandle.Alloc(sourceHandle.Target));
        return self;
    }

    internal static unsafe ShareLinkUnlockCompletionHandle* AllocateHandle(ShareLinkUnlockCompletionHandle* self, TaskCompletionSource<ralveria.Result<ralveria.ShareLinkUnlockTransaction>> completion)
    {
        *(long*)self = (long)GCHandle.ToIntPtr(GCHandle.Alloc(completion));
        return self;
    }

    internal static unsafe StdLib.StdDeleter18* Reinterpret(StdLib.StdRecord18* self)
    {
        return (StdLib.StdDeleter18*)self;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part18* ReleasePointer(StdLib.StdRecord50* self)
    {
        Djinni.detail.DetailSlot24Part18* held = *(Djinni.detail.DetailSlot24Part18**)self;
        *(Djinni.detail.DetailSlot24Part18**)self = null;
        return held;
    }

    internal static unsafe StdLib.StdDeleterBase18* Reinterpret(StdLib.StdPair18* self)
    {
        return (StdLib.StdDeleterBase18*)self;
    }

    internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.DropLinkUnlockTransaction>> GetCompletionSource(DropLinkUnlockCompletionHandle* self)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)self));
        return (TaskCompletionSource<ralveria.Result<ralveria.DropLinkUnlockTransaction>>)handle.Target;
    }

    internal static unsafe DropLinkUnlockCompletionHandle* CopyHandle(DropLinkUnlockCompletionHandle* self, DropLinkUnlockCompletionHandle* source)
    {
        GCHandle sourceHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)source));
        *(long*)self = (long)GCHandle.ToIntPtr(GCHandle.Alloc(sourceHandle.Target));
        return self;
    }

    internal static unsafe DropLinkUnlockCompletionHandle* AllocateHandle(DropLinkUnlockCompletionHandle* self, TaskCompletionSource<ralveria.Result<ralveria.DropLinkUnlockTransaction>> completion)
    {
        *(long*)self = (long)GCHandle.ToIntPtr(GCHandle.Alloc(completion));
        return self;
    }

    internal static unsafe Djinni.detail.OwnedObject1* GetRaw(StdLib.StdOwnerPair1* self)
    {
        return *(Djinni.detail.OwnedObject1**)self;
    }

    internal static unsafe void CopyState(StdLib.StdOwner1* self, StdLib.StdOwner1* other)
    {
        TransferState((StdLib.StdOwnerPair1*)self, (StdLib.StdOwnerPair1*)other);
    }

    internal static unsafe Djinni.detail.OwnedObject2* GetRaw(StdLib.StdOwnerPair2* self)
    {
        return *(Djinni.detail.OwnedObject2**)self;
    }

    internal static unsafe void CopyState(StdLib.StdOwner2* self, StdLib.StdOwner2* other)
    {
        TransferState((StdLib.StdOwnerPair2*)self, (StdLib.StdOwnerPair2*)other);
    }

    internal static unsafe Djinni.detail.OwnedObject3* GetRaw(StdLib.StdOwnerPair3* self)
    {
        return *(Djinni.detail.OwnedObject3**)self;
    }

    internal static unsafe void CopyState(StdLib.StdOwner3* self, StdLib.StdOwner3* other)
    {
        TransferState((StdLib.StdOwnerPair3*)self, (StdLib.StdOwnerPair3*)other);
    }

    internal static unsafe Tl.ExpectedValue* Reinterpret(Tl.UuidExpected* self)
    {
        return (Tl.ExpectedValue*)self;
    }

    internal static unsafe void Destroy(Djinni.detail.DetailNode20* self)
    {
    }

    internal static unsafe void* DestroyAndFree(Tl.ShareLinkUnlockExpected* self, uint flags)
    {
        DestroyStorage((Tl.detail.ShareLinkUnlockDestructBase*)self);
        if ((flags & 1u) != 0u)
        {
            delete(self, 56ul);
        }
        return self;
    }

    internal static unsafe void Destroy(Djinni.detail.DetailNode19* self)
    {
    }

    internal static unsafe void* DestroyAndFree(Tl.UnlockExpected* self, uint flags)
    {
        DestroyStorage((Tl.detail.UnlockDestructBase*)self);
        if ((flags & 1u) != 0u)
        {
            delete(self, 56ul);
        }
        return self;
    }

    internal static unsafe void Destroy(Djinni.detail.DetailNode18* self)
    {
    }

    internal static unsafe void* DestroyAndFree(Tl.DropLinkUnlockExpected* self, uint flags)
    {
        DestroyStorage((Tl.detail.DropLinkUnlockDestructBase*)self);
        if ((flags & 1u) != 0u)
        {
            delete(self, 56ul);
        }
        return self;
    }

    internal static unsafe StdLib.StdRecord18* ConstructFromPointer(StdLib.StdRecord18* self, StdLib._Zero_then_variadic_args_t tag, Djinni.detail.DetailSlot24Part18** ptr)
    {
        *(Djinni.detail.DetailSlot24Part18**)self = *ptr;
        return self;
    }

    internal static unsafe StdLib.StdRecord19* ConstructFromPointer(StdLib.StdRecord19* self, StdLib._Zero_then_variadic_args_t tag, Djinni.detail.DetailSlot24Part19** ptr)
    {
        *(Djinni.detail.DetailSlot24Part19**)self = *ptr;
        return self;
    }

    internal static unsafe StdLib.StdRecord20* ConstructFromPointer(StdLib.StdRecord20* self, StdLib._Zero_then_variadic_args_t tag, Djinni.detail.DetailSlot24Part20** ptr)
    {
        *(Djinni.detail.DetailSlot24Part20**)self = *ptr;
        return self;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part20* ExchangePointer(Djinni.detail.DetailSlot24Part20** value, void** newValue)
    {
        Djinni.detail.DetailSlot24Part20* old = *value;
        *value = (Djinni.detail.DetailSlot24Part20*)*newValue;
        return old;
    }

    internal static unsafe Djinni.detail.DetailNode20* ExchangePointer(Djinni.detail.DetailNode20** value, Djinni.detail.DetailNode20** newValue)
    {
        Djinni.detail.DetailNode20* old = *value;
        *value = *newValue;
        return old;
    }

    internal static unsafe Tl.detail.ShareLinkUnlockStorage* Forward(Tl.detail.ShareLinkUnlockStorage* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part19* ExchangePointer(Djinni.detail.DetailSlot24Part19** value, void** newValue)
    {
        Djinni.detail.DetailSlot24Part19* old = *value;
        *value = (Djinni.detail.DetailSlot24Part19*)*newValue;
        return old;
    }

    internal static unsafe Djinni.detail.DetailNode19* ExchangePointer(Djinni.detail.DetailNode19** value, Djinni.detail.DetailNode19** newValue)
    {
        Djinni.detail.DetailNode19* old = *value;
        *value = *newValue;
        return old;
    }

    internal static unsafe Tl.detail.UnlockStorage* Forward(Tl.detail.UnlockStorage* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part18* ExchangePointer(Djinni.detail.DetailSlot24Part18** value, void** newValue)
    {
        Djinni.detail.DetailSlot24Part18* old = *value;
        *value = (Djinni.detail.DetailSlot24Part18*)*newValue;
        return old;
    }

    internal static unsafe Djinni.detail.DetailNode18* ExchangePointer(Djinni.detail.DetailNode18** value, Djinni.detail.DetailNode18** newValue)
    {
        Djinni.detail.DetailNode18* old = *value;
        *value = *newValue;
        return old;
    }

    internal static unsafe Tl.detail.DropLinkUnlockStorage* Forward(Tl.detail.DropLinkUnlockStorage* arg)
    {
        return arg;
    }

    internal static unsafe Tl.ExpectedValue* Reinterpret(Tl.detail.ShareLinkUnlockStorageBase* self)
    {
        return (Tl.ExpectedValue*)self;
    }

    internal static unsafe StdLib.StdOptional1* ConstructEmpty(StdLib.StdOptional1* self, StdLib.nullopt_t none)
    {
        InitEmpty((StdLib.StdOptionalStorage1*)self);
        return self;
    }

    internal static unsafe Tl.ExpectedValue* Reinterpret(Tl.detail.UnlockStorageBase* self)
    {
        return (Tl.ExpectedValue*)self;
    }

    internal static unsafe StdLib.StdOptional2* ConstructEmpty(StdLib.StdOptional2* self, StdLib.nullopt_t none)
    {
        InitEmpty((StdLib.StdOptionalStorage2*)self);
        return self;
    }

    internal static unsafe Tl.ExpectedValue* Reinterpret(Tl.detail.DropLinkUnlockStorageBase* self)
    {
        return (Tl.ExpectedValue*)self;
    }

    internal static unsafe StdLib.StdOptional3* ConstructEmpty(StdLib.StdOptional3* self, StdLib.nullopt_t none)
    {
        InitEmpty((StdLib.StdOptionalStorage3*)self);
        return self;
    }

    internal static unsafe melranex.locker.bindings.Error* AsError(Tl.DropLinkUnlockExpected* self)
    {
        return (melranex.locker.bindings.Error*)self;
    }

    internal static unsafe melranex.locker.bindings.Error* AsError(Tl.UnlockExpected* self)
    {
        return (melranex.locker.bindings.Error*)self;
    }

    internal static unsafe melranex.locker.bindings.Error* AsError(Tl.ShareLinkUnlockExpected* self)
    {
        return (melranex.locker.bindings.Error*)self;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part18** Forward(Djinni.detail.DetailSlot24Part18** arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part19** Forward(Djinni.detail.DetailSlot24Part19** arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part20** Forward(Djinni.detail.DetailSlot24Part20** arg)
    {
        return arg;
    }

    internal static unsafe StdLib.ShareLinkUnlockTransactionPointer* Forward2(StdLib.ShareLinkUnlockTransactionPointer* value)
    {
        return value;
    }

    internal static unsafe Tl.detail.ShareLinkUnlockStorage* Forward2(Tl.detail.ShareLinkUnlockStorage* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.UnlockTransactionPointer* Forward(StdLib.UnlockTransactionPointer* value)
    {
        return value;
    }

    internal static unsafe Tl.detail.UnlockStorage* Forward2(Tl.detail.UnlockStorage* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.CppDropLinkUnlockTransaction* Forward(StdLib.CppDropLinkUnlockTransaction* value)
    {
        return value;
    }

    internal static unsafe Tl.detail.DropLinkUnlockStorage* Forward2(Tl.detail.DropLinkUnlockStorage* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.CppDropLinkUnlockTransaction* Reinterpret(Tl.DropLinkUnlockExpected* self)
    {
        return (StdLib.CppDropLinkUnlockTransaction*)self;
    }

    internal static unsafe StdLib.UnlockTransactionPointer* Reinterpret(Tl.UnlockExpected* self)
    {
        return (StdLib.UnlockTransactionPointer*)self;
    }

    internal static unsafe StdLib.UnlockTransactionPointer* Forward2(StdLib.UnlockTransactionPointer* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.ShareLinkUnlockTransactionPointer* Reinterpret(Tl.ShareLinkUnlockExpected* self)
    {
        return (StdLib.ShareLinkUnlockTransactionPointer*)self;
    }

    internal static unsafe StdLib.ShareLinkUnlockTransactionPointer* Forward3(StdLib.ShareLinkUnlockTransactionPointer* arg)
    {
        return arg;
    }

    internal static unsafe void SwapPointers(Djinni.detail.OwnedObject1** left, Djinni.detail.OwnedObject1** right)
    {
        Djinni.detail.OwnedObject1* held = *left;
        *left = *right;
        *right = held;
    }

    internal static unsafe void SwapPointers(Djinni.detail.OwnedObject2** left, Djinni.detail.OwnedObject2** right)
    {
        Djinni.detail.OwnedObject2* held = *left;
        *left = *right;
        *right = held;
    }

    internal static unsafe void SwapPointers(Djinni.detail.OwnedObject3** left, Djinni.detail.OwnedObject3** right)
    {
        Djinni.detail.OwnedObject3* held = *left;
        *left = *right;
        *right = held;
    }

    internal static unsafe StdLib.ShareLinkUnlockTransactionPointer* Reinterpret2(Tl.detail.ShareLinkUnlockStorageBase* self)
    {
        return (StdLib.ShareLinkUnlockTransactionPointer*)self;
    }

    internal static unsafe StdLib.UnlockTransactionPointer* Reinterpret2(Tl.detail.UnlockStorageBase* self)
    {
        return (StdLib.UnlockTransactionPointer*)self;
    }

    internal static unsafe StdLib.CppDropLinkUnlockTransaction* Reinterpret2(Tl.detail.DropLinkUnlockStorageBase* self)
    {
        return (StdLib.CppDropLinkUnlockTransaction*)self;
    }

    internal static unsafe Tl.ExpectedValue* Reinterpret2(Tl.DropLinkUnlockExpected* self)
    {
        return (Tl.ExpectedValue*)self;
    }

    internal static unsafe Tl.ExpectedValue* Reinterpret2(Tl.UnlockExpected* self)
    {
        return (Tl.ExpectedValue*)self;
    }

    internal static unsafe Tl.ExpectedValue* Reinterpret2(Tl.ShareLinkUnlockExpected* self)
    {
        return (Tl.ExpectedValue*)self;
    }

    internal static unsafe StdLib.ShareLinkUnlockSlot* Forward(StdLib.ShareLinkUnlockSlot* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.UnlockSlot* Forward(StdLib.UnlockSlot* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.DropLinkUnlockSlot* Forward(StdLib.DropLinkUnlockSlot* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.OwnedObject1** Forward(Djinni.detail.OwnedObject1** arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.OwnedObject2** Forward(Djinni.detail.OwnedObject2** arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.OwnedObject3** Forward(Djinni.detail.OwnedObject3** arg)
    {
        return arg;
    }

    internal static unsafe Tl.ShareLinkUnlockExpected* Reinterpret(StdLib.ShareLinkUnlockSlot* self)
    {
        return (Tl.ShareLinkUnlockExpected*)self;
    }

    internal static unsafe Tl.UnlockExpected* Reinterpret(StdLib.UnlockSlot* self)
    {
        return (Tl.UnlockExpected*)self;
    }

    internal static unsafe Tl.DropLinkUnlockExpected* Reinterpret(StdLib.DropLinkUnlockSlot* self)
    {
        return (Tl.DropLinkUnlockExpected*)self;
    }

    internal static unsafe Tl.ShareLinkUnlockExpected* Forward3(Tl.ShareLinkUnlockExpected* arg)
    {
        return arg;
    }

    internal static unsafe void CopyAssign3(Tl.ShareLinkUnlockExpected* target, Tl.ShareLinkUnlockExpected* source)
    {
        AssignStorage((Tl.detail.ShareLinkUnlockStorage*)target, (Tl.detail.ShareLinkUnlockStorage*)source);
    }

    internal static unsafe Tl.UnlockExpected* Forward(Tl.UnlockExpected* arg)
    {
        return arg;
    }

    internal static unsafe void CopyAssign(Tl.UnlockExpected* target, Tl.UnlockExpected* source)
    {
        AssignStorage((Tl.detail.UnlockStorage*)target, (Tl.detail.UnlockStorage*)source);
    }

    internal static unsafe Tl.DropLinkUnlockExpected* Forward(Tl.DropLinkUnlockExpected* arg)
    {
        return arg;
    }

    internal static unsafe void CopyAssign(Tl.DropLinkUnlockExpected* target, Tl.DropLinkUnlockExpected* source)
    {
        AssignStorage((Tl.detail.DropLinkUnlockStorage*)target, (Tl.detail.DropLinkUnlockStorage*)source);
    }

    internal static unsafe Tl.ShareLinkUnlockExpected* Forward(Tl.ShareLinkUnlockExpected* value)
    {
        return value;
    }

    internal static unsafe Tl.ShareLinkUnlockExpected* CopyAssign(Tl.ShareLinkUnlockExpected* location, Tl.ShareLinkUnlockExpected* source)
    {
        AssignStorage((Tl.detail.ShareLinkUnlockStorage*)location, (Tl.detail.ShareLinkUnlockStorage*)source);
        return location;
    }

    internal static unsafe Tl.UnlockExpected* Forward2(Tl.UnlockExpected* value)
    {
        return value;
    }

    internal static unsafe Tl.UnlockExpected* CopyAssign2(Tl.UnlockExpected* location, Tl.UnlockExpected* source)
    {
        AssignStorage((Tl.detail.UnlockStorage*)location, (Tl.detail.UnlockStorage*)source);
        return location;
    }

    internal static unsafe Tl.DropLinkUnlockExpected* Forward2(Tl.DropLinkUnlockExpected* value)
    {
        return value;
    }

    internal static unsafe Tl.DropLinkUnlockExpected* CopyAssign2(Tl.DropLinkUnlockExpected* location, Tl.DropLinkUnlockExpected* source)
    {
        AssignStorage((Tl.detail.DropLinkUnlockStorage*)location, (Tl.detail.DropLinkUnlockStorage*)source);
        return location;
    }

    internal static unsafe void* PlacementNew(ulong size, void* where, ClrPlacement1.__clr_placement_new_t tag)
    {
        return where;
    }

    internal static unsafe StdLib.NativeShareLinkRef* Forward(StdLib.NativeShareLinkRef* arg)
    {
        return arg;
    }

    internal static unsafe ralveria.ShareLinkCppProxy ToShareLinkProxy(StdLib.NativeShareLinkRef* cppRef)
    {
        return CreateShareLinkProxy(cppRef);
    }

    internal static unsafe bool HasValue(StdLib.NativeShareLinkRef* self)
    {
        return *(long*)self != 0L;
    }

    internal static unsafe void* DestroyAndFree(Djinni.pi.NativeShareLink* self, uint flags)
    {
        Destroy(self);
        if ((flags & 1u) != 0u)
        {
            delete(self, 32ul);
        }
        return self;
    }

    internal static unsafe StdLib.NativeShareLinkRef* Forward2(StdLib.NativeShareLinkRef* arg)
    {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.ShareLink* GetShareLink(StdLib.ShareLinkSharedRef* self)
    {
        return *(melranex.locker.bindings.ShareLink**)self;
    }

    internal static unsafe melranex.locker.bindings.ShareLink* GetShareLink(StdLib.NativeShareLinkRef* ptr)
    {
        return *(melranex.locker.bindings.ShareLink**)ptr;
    }

    internal static unsafe void* PlacementNew(ulong size, void* where, ClrPlacement2.__clr_placement_new_t tag)
    {
        return where;
    }

    internal static unsafe void* PlacementNew(ulong size, void* where, ClrPlacement3.__clr_placement_new_t tag)
    {
        return where;
    }

    internal static unsafe void* PlacementNew(ulong size, void* where, ClrPlacement4.__clr_placement_new_t tag)
    {
        return where;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkCreationTransaction* GetShareLinkTransaction(StdLib.NativeShareLinkCreationTransactionRef* self)
    {
        return *(melranex.locker.bindings.ShareLinkCreationTransaction**)self;
    }

    internal static unsafe Djinni.ForwardedValue* Forward(Djinni.ForwardedValue* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.NativeShareLinkCreationTransactionRef* Forward(StdLib.NativeShareLinkCreationTransactionRef* arg)
    {
        return arg;
    }

    internal static unsafe ralveria.ShareLinkCreationTransactionCppProxy ToShareLinkCreationProxy(StdLib.NativeShareLinkCreationTransactionRef* cppRef)
    {
        return CreateShareLinkCreationProxy(cppRef);
    }

    internal static unsafe bool HasValue(Djinni.Layout61.Slot16Part61* self)
    {
        return IsSet(*(long*)self);
    }

    internal static unsafe Djinni.Layout44.Slot8Part44* AssignShareLinkCreationTask(Djinni.Layout44.Slot8Part44* self, Djinni.ShareLinkCreationPromise* promise)
    {
        CreationCompletionHandle* source = (CreationCompletionHandle*)adgw(promise);
        CopyCreationHandle((CreationCompletionHandle*)self, source);
        return self;
    }

    internal static unsafe Djinni.Layout44.Slot8Part44* AssignShareLinkCreationTask(Djinni.Layout44.Slot8Part44* self, Djinni.Layout44.Slot8Part44* other)
    {
        CopyCreationHandle((CreationCompletionHandle*)self, (CreationCompletionHandle*)other);
        return self;
    }

    internal static unsafe bool HasValue(StdLib.NativeShareLinkCreationTransactionRef* self)
    {
        return *(long*)self != 0L;
    }

    internal static unsafe void FreeHandle(Djinni.ShareLinkCreationPromise* self)
    {
        FreeHandle((CreationCompletionHandle*)self);
    }

    internal static unsafe void ReleaseResources(Tl.CreationExpected* self)
    {
        ReleaseStorage((Tl.detail.CreationDestructBase*)self);
    }

    internal static unsafe void ReleaseResources(Tl.detail.CreationCopyBase* self)
    {
        ReleaseStorage((Tl.detail.CreationDestructBase*)self);
    }

    internal static unsafe void ReleaseResources(Tl.detail.CreationMoveBase* self)
    {
        ReleaseStorage((Tl.detail.CreationDestructBase*)self);
    }

    internal static unsafe void ReleaseResources(Tl.detail.CreationStorage* self)
    {
        ReleaseStorage((Tl.detail.CreationDestructBase*)self);
    }

    internal static unsafe void ReleaseResources(Tl.detail.CreationAssignBase* self)
    {
        ReleaseStorage((Tl.detail.CreationDestructBase*)self);
    }

    internal static unsafe void ReleaseResources(Tl.detail.CreationResultStorage* self)
    {
        ReleaseStorage((Tl.detail.CreationDestructBase*)self);
    }

    internal static unsafe void FreeHandle(Djinni.Layout44.Slot8Part44* self)
    {
        FreeHandle((CreationCompletionHandle*)self);
    }

    internal static unsafe void* DestroyAndFree(Djinni.pi.NativeShareLinkCreationTransaction* self, uint flags)
    {
        Destroy(self);
        if ((flags & 1u) != 0u)
        {
            delete(self, 32ul);
        }
        return self;
    }

    internal static unsafe StdLib.NativeShareLinkCreationTransactionRef* Forward2(StdLib.NativeShareLinkCreationTransactionRef* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.ShareLinkCreationPromise* Forward(Djinni.ShareLinkCreationPromise* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.detail.CreationResultPointer* GetRaw(StdLib.CreationVectorBase* self)
    {
        return *(Djinni.detail.CreationResultPointer**)self;
    }

    internal static unsafe Djinni.Layout44.Slot8Part44* Forward(Djinni.Layout44.Slot8Part44* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.CreationVectorBase* Forward(StdLib.CreationVectorBase* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.Layout12.Slot16Part12* Forward(Djinni.Layout12.Slot16Part12* arg)
    {
        return arg;
    }

    internal static unsafe Djinni.Layout12.Slot16Part12* Forward2(Djinni.Layout12.Slot16Part12* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.CreationUniquePointer* TransferFrom(StdLib.CreationUniquePointer* self, StdLib.StdRecord41* other)
    {
        Djinni.detail.DetailSlot24Part09* ptr = *(Djinni.detail.DetailSlot24Part09**)other;
        *(Djinni.detail.DetailSlot24Part09**)other = null;
        ConstructWithPointer(self, (Djinni.detail.CreationResultDeleter*)ptr);
        return self;
    }

    internal static unsafe void FreeHandle(CreationCompletionHandle* self)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)self));
        handle.Free();
        *(long*)self = 0L;
    }

    internal static unsafe Task<ralveria.Result<ralveria.ShareLinkCreationResult>> GetShareLinkCreationTask(Djinni.ShareLinkCreationPromise* self)
    {
        return ResolveCreationCompletion((CreationCompletionHandle*)self).Task;
    }

    internal static unsafe void CompleteShareLinkCreation(Djinni.ShareLinkCreationPromise* self, Tl.CreationExpected* cpp)
    {
        TaskCompletionSource<ralveria.Result<ralveria.ShareLinkCreationResult>> completion = ResolveCreationCompletion((CreationCompletionHandle*)self);
        ralveria.Result<ralveria.ShareLinkCreationResult> result = ToShareLinkCreationResult(cpp);
        completion.SetResult(result);
    }

    internal static unsafe Djinni.ShareLinkCreationPromise* AssignShareLinkCreationTask(Djinni.ShareLinkCreationPromise* self, Djinni.ShareLinkCreationPromise* source)
    {
        CopyCreationHandle((CreationCompletionHandle*)self, (CreationCompletionHandle*)source);
        return self;
    }

    internal static unsafe Djinni.ShareLinkCreationPromise* AllocateShareLinkCreationTask(Djinni.ShareLinkCreationPromise* self)
    {
        var completion = new TaskCompletionSource<ralveria.Result<ralveria.ShareLinkCreationResult>>(TaskCreationOptions.RunContinuationsAsynchronously);
        *(long*)self = (long)GCHandle.ToIntPtr(GCHandle.Alloc(completion));
        return self;
    }

    internal static unsafe bool HasValue(StdLib.CreationVectorBase* self)
    {
        return *(long*)self != 0L;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkCreationTransaction* GetShareLinkTransaction(StdLib.ShareLinkCreationSharedRef* self)
    {
        return *(melranex.locker.bindings.ShareLinkCreationTransaction**)self;
    }

    internal static unsafe Tl.CreationExpected* CopyAssign(Tl.CreationExpected* self, Tl.CreationExpected* rhs)
    {
        AssignStorage((Tl.detail.CreationStorage*)self, (Tl.detail.CreationStorage*)rhs);
        return self;
    }

    internal static unsafe Tl.detail.CreationCopyBase* CopyAssign(Tl.detail.CreationCopyBase* self, Tl.detail.CreationCopyBase* rhs)
    {
        AssignStorage((Tl.detail.CreationStorage*)self, (Tl.detail.CreationStorage*)rhs);
        return self;
    }

    internal static unsafe Tl.detail.CreationMoveBase* CopyAssign(Tl.detail.CreationMoveBase* self, Tl.detail.CreationMoveBase* rhs)
    {
        AssignStorage((Tl.detail.CreationStorage*)self, (Tl.detail.CreationStorage*)rhs);
        return self;
    }

    internal static unsafe StdLib.CreationDeleterBase* ConstructFrom(StdLib.CreationDeleterBase* self, StdLib.CreationDeleterValue* other)
    {
        return self;
    }

    internal static unsafe Generated.ForwardedArgument* Forward(Generated.ForwardedArgument* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.StdRecord41* SetPointer(StdLib.StdRecord41* self, Djinni.detail.DetailSlot24Part09* ptr)
    {
        *(Djinni.detail.DetailSlot24Part09**)self = ptr;
        return self;
    }

    internal static unsafe StdLib.CreationDeleterValue* Forward(StdLib.CreationDeleterValue* arg)
    {
        return arg;
    }

    internal static unsafe StdLib.CreationOptional* CopyAssign(StdLib.CreationOptional* self, StdLib.CreationOptional* other)
    {
        AssignOptional((StdLib.CreationOptionalAssignBase*)self, (StdLib.CreationOptionalAssignBase*)other);
        return self;
    }

    internal static unsafe Tl.CreationExpected* Forward(Tl.CreationExpected* arg)
    {
        return arg;
    }

    internal static unsafe CreationCompletionHandle* Forward(CreationCompletionHandle* arg)
    {
        return arg;
    }

    internal static unsafe melranex.locker.bindings.ShareLinkCreationTransaction* GetShareLinkTransaction2(StdLib.NativeShareLinkCreationTransactionRef* ptr)
    {
        return *(melranex.locker.bindings.ShareLinkCreationTransaction**)ptr;
    }

    internal static unsafe StdLib.CreationDeleterValue* Reinterpret(StdLib.StdRecord09* self)
    {
        return (StdLib.CreationDeleterValue*)self;
    }

    internal static unsafe Djinni.detail.DetailSlot24Part09* ReleasePointer(StdLib.StdRecord41* self)
    {
        Djinni.detail.DetailSlot24Part09* held = *(Djinni.detail.DetailSlot24Part09**)self;
        *(Djinni.detail.DetailSlot24Part09**)self = null;
        return held;
    }

    internal static unsafe StdLib.CreationDeleterBase* Reinterpret(StdLib.CreationDeleterPair* self)
    {
        return (StdLib.CreationDeleterBase*)self;
    }
}
