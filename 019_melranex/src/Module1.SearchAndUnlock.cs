/*
 * Provides the native-interop helpers for search results, sessions and three unlock flows (drop
 * link, share link and plain unlock). Most members are identity pass-throughs or pointer casts
 * that read a native object's first field or reinterpret its address. Arrays of SearchMatch are
 * sized in 192-byte elements against a fixed count limit, and the Delete helpers destroy an object
 * and free it only when bit 0 of their flags is set. The other half stores a TaskCompletionSource
 * in a native slot as a 64-bit GCHandle, so native code can finish a managed Task. Those slots
 * follow one cycle: a Create or Allocate helper fills the slot, Get and Set read it, and the
 * matching Free helper releases it and writes zero.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using melranex.locker.bindings;

internal partial class Module1
{
/// <summary>
/// Allocates nothing: it returns _Where unchanged and ignores size. The overloads differ only in
/// the tag type, so each placement scope binds to its own overload.
/// </summary>
internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementScopeA.__clr_placement_new_t tag)
{
return _Where;
}
/// <summary>
/// Destroys the SearchResult by treating its start as a SearchMatchVector. This relies on the
/// vector being at offset zero of SearchResult.
/// </summary>
internal static unsafe void ReleaseSearchResult(SearchResult* self)
{
DestroySearchMatchVector((StdLib.SearchMatchVector*)self);
}
internal static unsafe StdLib.SearchMatchVector* PassThroughBou(StdLib.SearchMatchVector* _Arg)
{
return _Arg;
}
internal static unsafe void ReleaseBou(StdLib.SearchMatchVector* self)
{
DestroySearchMatchVector(self);
}
/// <summary>
/// Forwards to EmplaceSearchMatchCore and returns the pointer that it yields.
/// </summary>
internal static unsafe SearchMatch* EmplaceSearchMatch(StdLib.SearchMatchVector* self, SearchMatch* value)
{
return EmplaceSearchMatchCore(self, value);
}
internal static unsafe StdLib.SearchMatchAllocator* PassThroughBvl(StdLib.SearchMatchAllocator* _Arg)
{
return _Arg;
}
/// <summary>
/// Works as an exchange: it writes the pointer held in _New_val into *_Val and returns the previous
/// value. The caller receives whatever the slot owned before.
/// </summary>
internal static unsafe SearchMatch* SwapSearchMatchPointer(SearchMatch** _Val, void** _New_val)
{
var _temp = *(SearchMatch**)_Val;
*_Val = *(SearchMatch**)_New_val;
return _temp;
}
/// <summary>
/// Reinterprets the vector's own address as its allocator, so the allocator must sit at the start
/// of the vector.
/// </summary>
internal static unsafe StdLib.SearchMatchAllocator* CastBouToBvl(StdLib.SearchMatchVector* self)
{
return (StdLib.SearchMatchAllocator*)self;
}
/// <summary>
/// Reads the vector's first pointer-sized field as a SearchMatch pointer.
/// </summary>
internal static unsafe SearchMatch* LoadBouPointer(StdLib.SearchMatchVector* self)
{
return *(SearchMatch**)self;
}
internal static unsafe SearchMatch* PassThroughSearchMatch(SearchMatch* _Arg)
{
return _Arg;
}
internal static unsafe StdLib.SearchMatchAllocator* PassThroughBvlRef(StdLib.SearchMatchAllocator* _Arg)
{
return _Arg;
}
internal static unsafe SearchMatch** PassThroughSearchMatchPointers(SearchMatch** _Arg)
{
return _Arg;
}
internal static unsafe SearchMatch* PassThroughSearchMatchPtr(SearchMatch* _Ptr)
{
return _Ptr;
}
internal static unsafe StdLib.SearchMatchAllocator* CastBvmToBvl(StdLib.SearchMatchVectorPair* self)
{
return (StdLib.SearchMatchAllocator*)self;
}
/// <summary>
/// Returns the same element limit that the allocation helpers check, whatever self holds.
/// </summary>
internal static unsafe ulong MaxElementCount192(StdLib.SearchMatchVector* self)
{
return 96076792050570581UL;
}
/// <summary>
/// Frees _Count * 192 bytes, so _Count must match the count used to allocate. For example, a block
/// of 4 matches frees 768 bytes.
/// </summary>
internal static unsafe void DeallocateSearchMatches(StdLib.SearchMatchAllocator* self, SearchMatch* _Ptr, ulong _Count)
{
DeallocateBytes(_Ptr, _Count * 192UL);
}
internal static unsafe SearchMatch* PassThroughSearchMatchLocation(SearchMatch* _Ptr)
{
return _Ptr;
}
/// <summary>
/// Destroys one element in place through DestroyNode without freeing its memory. The allocator
/// argument is not used.
/// </summary>
internal static unsafe void DestroySearchMatchNode(StdLib.SearchMatchAllocator* allocator, SearchMatch* _Ptr)
{
DestroyNode((Node*)_Ptr);
}
/// <summary>
/// Reads the requested count through the pointer as a signed nint and reinterprets it as ulong. A
/// negative value therefore becomes very large and fails the limit check below.
/// </summary>
internal static unsafe SearchMatch* AllocateSearchMatches(StdLib.SearchMatchAllocator* _Al, ulong* _Count)
{
var _Avail = (ulong)*(nint*)_Count;
// The limit check runs before the multiply. A count above the limit throws through
// ThrowBadArrayLength and allocates nothing, while a count of 2 requests 384 bytes.
if (96076792050570581UL < _Avail)
{
ThrowBadArrayLength();
}
return (SearchMatch*)AllocateBytesChecked(_Avail * 192UL);
}
internal static unsafe SearchMatch* DereferenceSearchMatchIterator(SearchMatch** _It)
{
return *_It;
}
internal static unsafe ulong MaxSizeBvl(StdLib.SearchMatchAllocator* allocator)
{
return 96076792050570581UL;
}
internal static unsafe StdLib.SearchMatchAllocator* CastBouToBvlPtr(StdLib.SearchMatchVector* self)
{
return (StdLib.SearchMatchAllocator*)self;
}
internal static unsafe StdLib.SearchMatchAllocator* PassThroughBvlSelf(StdLib.SearchMatchAllocator* self)
{
return self;
}
/// <summary>
/// Same in-place destruction as DestroySearchMatchNode, with no allocator argument.
/// </summary>
internal static unsafe void DestroySearchMatchLocation(SearchMatch* _Location)
{
DestroyNode((Node*)_Location);
}
internal static unsafe SearchMatch* PassThroughSearchMatchArg(SearchMatch* _Arg)
{
return _Arg;
}
internal static unsafe StdLib.SearchMatchAllocator* CastBvmToBvlPtr(StdLib.SearchMatchVectorPair* self)
{
return (StdLib.SearchMatchAllocator*)self;
}
/// <summary>
/// Destroying a range of elements is a no-op here: first and last are ignored.
/// </summary>
internal static unsafe void NoOpSearchMatchRange(StdLib.SearchMatchVector* self, SearchMatch* first, SearchMatch* last)
{
}
/// <summary>
/// Same checked allocation as AllocateSearchMatches, but the count is passed by value.
/// </summary>
internal static unsafe SearchMatch* AllocateSearchMatchRange(StdLib.SearchMatchAllocator* self, ulong _Count)
{
if (96076792050570581UL < _Count)
{
ThrowBadArrayLength();
}
return (SearchMatch*)AllocateBytesChecked(_Count * 192UL);
}
/// <summary>
/// Always destroys the element. Bit 0 of flags also frees its 192 bytes, so flags 1 means destroy
/// and free, and flags 0 means destroy only. The returned pointer is self either way and no longer
/// points to live memory once it is freed.
/// </summary>
internal static unsafe void* DeleteSearchMatchArray(SearchMatch* self, uint flags)
{
DestroyNode((Node*)self);
if ((flags & 1) != 0)
{
delete((void*)self, 192);
}
return (void*)self;
}
internal static unsafe SearchMatch* PassThroughSearchMatchVal(SearchMatch* _Val)
{
return _Val;
}
/// <summary>
/// Returns the byte size for a count after the same limit check. For example, 3 gives 576.
/// </summary>
internal static ulong ComputeSearchMatchBytes(ulong _Count)
{
if (96076792050570581UL < _Count)
{
ThrowBadArrayLength();
}
return _Count * 192UL;
}
internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementScopeB.__clr_placement_new_t tag)
{
return _Where;
}
/// <summary>
/// Loads the transaction pointer stored in the first field of the native holder.
/// </summary>
internal static unsafe SearchResultTransaction* LoadSearchResultTransaction(StdLib.CppSearchResultTransaction* self)
{
return *(SearchResultTransaction**)self;
}
internal static unsafe Djinni.SearchResultTransactionRef* PassThroughCwq(Djinni.SearchResultTransactionRef* _Arg)
{
return _Arg;
}
internal static unsafe StdLib.CppSearchResultTransaction* PassThroughBmy(StdLib.CppSearchResultTransaction* _Arg)
{
return _Arg;
}
/// <summary>
/// Wraps the native transaction reference in a managed proxy through
/// CreateSearchResultTransactionProxy.
/// </summary>
internal static unsafe ralveria.SearchResultTransactionCppProxy WrapSearchResultTransactionProxy(StdLib.CppSearchResultTransaction* cppRef)
{
return CreateSearchResultTransactionProxy(cppRef);
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool HasCwvValue(djinni.Layout60.Slot16Part60* self)
{
return HasSearchResultValue(*(long*)self);
}
/// <summary>
/// Gets a handle for the promise, then copies it into self. CopyGcHandle allocates a new GCHandle
/// to the same completion source, so self holds its own handle, which must be freed on its own.
/// </summary>
internal static unsafe djinni.Layout43.Slot8Part43* CompletePromiseCwt(djinni.Layout43.Slot8Part43* self, Djinni.SearchResultPromise* __promise_cs)
{
var _Hold = (void**)CreateCwxHandle(__promise_cs);
CopyGcHandle((SearchResultCompletionHandle*)self, (SearchResultCompletionHandle*)_Hold);
return self;
}
/// <summary>
/// Assignment allocates a new GCHandle for self that targets the other slot's completion source.
/// Whatever handle was already in self is overwritten here.
/// </summary>
internal static unsafe djinni.Layout43.Slot8Part43* AssignCwtHandle(djinni.Layout43.Slot8Part43* self, djinni.Layout43.Slot8Part43* other)
{
CopyGcHandle((SearchResultCompletionHandle*)self, (SearchResultCompletionHandle*)other);
return self;
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool HasBmyValue(StdLib.CppSearchResultTransaction* self)
{
return *(void**)self != null;
}
internal static unsafe void ReleaseCwxHandle(Djinni.SearchResultPromise* self)
{
FreeGcHandle((SearchResultCompletionHandle*)self);
}
/// <summary>
/// This release helper and the five detail base variants below all call the same destructor. They
/// rely on every view sharing the storage's address.
/// </summary>
internal static unsafe void DeleteCwuHandle(Tl.SearchResultExpected* self)
{
DestroySearchResultExpected((Tl.detail.SearchResultExpectedStorage*)self);
}
internal static unsafe void ReleaseDetailCxc(Tl.detail.SearchResultBase1* self)
{
DestroySearchResultExpected((Tl.detail.SearchResultExpectedStorage*)self);
}
internal static unsafe void ReleaseDetailCxd(Tl.detail.SearchResultBase2* self)
{
DestroySearchResultExpected((Tl.detail.SearchResultExpectedStorage*)self);
}
internal static unsafe void ReleaseDetailCxe(Tl.detail.SearchResultBase3* self)
{
DestroySearchResultExpected((Tl.detail.SearchResultExpectedStorage*)self);
}
internal static unsafe void ReleaseDetailCxf(Tl.detail.SearchResultBase4* self)
{
DestroySearchResultExpected((Tl.detail.SearchResultExpectedStorage*)self);
}
internal static unsafe void ReleaseDetailCxg(Tl.detail.SearchResultBase5* self)
{
DestroySearchResultExpected((Tl.detail.SearchResultExpectedStorage*)self);
}
internal static unsafe void ReleaseCwtHandle(djinni.Layout43.Slot8Part43* self)
{
FreeGcHandle((SearchResultCompletionHandle*)self);
}
/// <summary>
/// Tears down the native transaction and frees its 32 bytes only when bit 0 of flags is set. It
/// returns self either way.
/// </summary>
internal static unsafe void* DeleteCwnArray(Djinni.Native.NativeSearchResultTransaction* self, uint flags)
{
DestroyNativeSearchResultTransaction(self);
if ((flags & 1) != 0)
{
delete((void*)self, 32);
}
return (void*)self;
}
internal static unsafe StdLib.CppSearchResultTransaction* PassThroughBmyRef(StdLib.CppSearchResultTransaction* _Arg)
{
return _Arg;
}
internal static unsafe Djinni.SearchResultPromise* PassThroughCwx(Djinni.SearchResultPromise* _Arg)
{
return _Arg;
}
/// <summary>
/// Reads the callback pointer from the first field of the reference holder.
/// </summary>
internal static unsafe Djinni.detail.SearchResultCallback* LoadDetailCxk(StdLib.SearchResultCallbackRef* self)
{
return *(Djinni.detail.SearchResultCallback**)self;
}
internal static unsafe djinni.Layout43.Slot8Part43* PassThroughCwt(djinni.Layout43.Slot8Part43* _Arg)
{
return _Arg;
}
internal static unsafe StdLib.SearchResultCallbackRef* PassThroughCww(StdLib.SearchResultCallbackRef* _Arg)
{
return _Arg;
}
internal static unsafe djinni.Layout11.Slot16Part11* PassThroughCwy(djinni.Layout11.Slot16Part11* _Arg)
{
return _Arg;
}
internal static unsafe djinni.Layout11.Slot16Part11* PassThroughCwyRef(djinni.Layout11.Slot16Part11* _Arg)
{
return _Arg;
}
/// <summary>
/// Takes ownership from _Right: it reads the pointer, nulls _Right so the source no longer owns it,
/// then hands the pointer to ResetSearchResultHolder.
/// </summary>
internal static unsafe StdLib.SearchResultHolder* MoveAssignCwz(StdLib.SearchResultHolder* self, StdLib.StdRecord40* _Right)
{
var _Ptr = *(Djinni.detail.DetailSlot24Part08**)_Right;
*(void**)_Right = null;
ResetSearchResultHolder(self, (Djinni.detail.SearchResultHolderBase*)_Ptr);
return self;
}
[System.Diagnostics.DebuggerStepThrough]
[SecurityCritical]
internal static unsafe void FreeGcHandle(SearchResultCompletionHandle* self)
{
var handle = (GCHandle)new System.IntPtr(*(long*)self);
handle.Free();
*(long*)self = 0;
}
/// <summary>
/// Returns the Task of the completion source that the slot's handle points to. The slot must
/// already be filled.
/// </summary>
internal static unsafe Task<ralveria.Result<ralveria.SearchResult>> GetSearchResultTask(Djinni.SearchResultPromise* self)
{
return GetCompletionSource((SearchResultCompletionHandle*)self).Task;
}
/// <summary>
/// Converts the native expected value into a managed Result, then completes the Task.
/// TaskCompletionSource.SetResult throws if the Task is already complete, so each promise can be
/// set only once.
/// </summary>
internal static unsafe void SetSearchResultTask(Djinni.SearchResultPromise* self, Tl.SearchResultExpected* cpp)
{
var _Hold = GetCompletionSource((SearchResultCompletionHandle*)self);
ralveria.Result<ralveria.SearchResult> result = ConvertSearchResultExpected(cpp);
_Hold.SetResult(result);
}
/// <summary>
/// Gives self its own GCHandle to the same completion source as ctcs.
/// </summary>
internal static unsafe Djinni.SearchResultPromise* AttachCompletionSource(Djinni.SearchResultPromise* self, Djinni.SearchResultPromise* ctcs)
{
CopyGcHandle((SearchResultCompletionHandle*)self, (SearchResultCompletionHandle*)ctcs);
return self;
}
/// <summary>
/// RunContinuationsAsynchronously keeps awaiting code from running inline inside SetResult on the
/// native caller's thread. The handle is stored as a pointer-sized value in the slot's first field.
/// </summary>
internal static unsafe Djinni.SearchResultPromise* CreateSearchResultCompletion(Djinni.SearchResultPromise* self)
{
var completionSource = new TaskCompletionSource<ralveria.Result<ralveria.SearchResult>>(TaskCreationOptions.RunContinuationsAsynchronously);
*(nint*)self = (nint)GCHandle.Alloc(completionSource);
return self;
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool HasCwwValue(StdLib.SearchResultCallbackRef* self)
{
return *(void**)self != null;
}
internal static unsafe SearchResultTransaction* LoadSearchResultTransactionBxk(StdLib.SearchResultTransactionPtr* self)
{
return *(SearchResultTransaction**)self;
}
/// <summary>
/// Destroys the result's match vector and frees the 32-byte SearchResult only when bit 0 of flags
/// is set.
/// </summary>
internal static unsafe void* DeleteSearchResultArray(SearchResult* self, uint flags)
{
DestroySearchMatchVector((StdLib.SearchMatchVector*)self);
if ((flags & 1) != 0)
{
delete((void*)self, 32);
}
return (void*)self;
}
/// <summary>
/// Copy assignment goes through the SearchResultBase3 view. The two Tl.detail copy-assign helpers
/// below reuse the same routine.
/// </summary>
internal static unsafe Tl.SearchResultExpected* CopyAssignCwu(Tl.SearchResultExpected* self, Tl.SearchResultExpected* rhs)
{
AssignSearchResultExpected((Tl.detail.SearchResultBase3*)self, (Tl.detail.SearchResultBase3*)rhs);
return self;
}
internal static unsafe Tl.detail.SearchResultBase1* CopyAssignCxc(Tl.detail.SearchResultBase1* self, Tl.detail.SearchResultBase1* rhs)
{
AssignSearchResultExpected((Tl.detail.SearchResultBase3*)self, (Tl.detail.SearchResultBase3*)rhs);
return self;
}
internal static unsafe Tl.detail.SearchResultBase2* CopyAssignCxd(Tl.detail.SearchResultBase2* self, Tl.detail.SearchResultBase2* rhs)
{
AssignSearchResultExpected((Tl.detail.SearchResultBase3*)self, (Tl.detail.SearchResultBase3*)rhs);
return self;
}
/// <summary>
/// Returns self unchanged. The deleter argument is ignored.
/// </summary>
internal static unsafe StdLib.DeleterBase* ReturnCxx(StdLib.DeleterBase* self, StdLib.DefaultDeleter* other)
{
return self;
}
/// <summary>
/// Stores the raw pointer without releasing what the record held before.
/// </summary>
internal static unsafe StdLib.StdRecord40* StoreDetailCxmPtr(StdLib.StdRecord40* self, Djinni.detail.DetailSlot24Part08* _Ptr)
{
*(Djinni.detail.DetailSlot24Part08**)self = _Ptr;
return self;
}
internal static unsafe StdLib.DefaultDeleter* PassThroughCxy(StdLib.DefaultDeleter* _Arg)
{
return _Arg;
}
/// <summary>
/// Copies an optional error through its storage view by calling CopyAssignOptional.
/// </summary>
internal static unsafe StdLib.OptionalError* CopyAssignCxr(StdLib.OptionalError* self, StdLib.OptionalError* other)
{
CopyAssignOptional((StdLib.OptionalStorage*)self, (StdLib.OptionalStorage*)other);
return self;
}
internal static unsafe Tl.SearchResultExpected* PassThroughCwu(Tl.SearchResultExpected* _Arg)
{
return _Arg;
}
internal static unsafe SearchResultCompletionHandle* PassThroughCxq(SearchResultCompletionHandle* _Arg)
{
return _Arg;
}
internal static unsafe SearchResultTransaction* LoadSearchResultTransactionPtr(StdLib.CppSearchResultTransaction* ptr)
{
return *(SearchResultTransaction**)ptr;
}
/// <summary>
/// Reinterprets the record's address as its deleter, which must sit at offset zero.
/// </summary>
internal static unsafe StdLib.DefaultDeleter* CastCxzToCxy(StdLib.StdRecord08* self)
{
return (StdLib.DefaultDeleter*)self;
}
/// <summary>
/// Releases ownership: it returns the stored pointer and leaves the record null, so the caller
/// becomes the owner.
/// </summary>
internal static unsafe Djinni.detail.DetailSlot24Part08* TakeDetailCxm(StdLib.StdRecord40* self)
{
var _Ptr = *(Djinni.detail.DetailSlot24Part08**)self;
*(void**)self = null;
return _Ptr;
}
internal static unsafe StdLib.DeleterBase* CastCyaToCxx(StdLib.DeleterHolder* self)
{
return (StdLib.DeleterBase*)self;
}
[SecuritySafeCritical]
internal static unsafe TaskCompletionSource<ralveria.Result<ralveria.SearchResult>> GetCompletionSource(SearchResultCompletionHandle* self)
{
var handle = (GCHandle)new System.IntPtr(*(long*)self);
return (TaskCompletionSource<ralveria.Result<ralveria.SearchResult>>)handle.Target;
}
[SpecialName]
internal static unsafe SearchResultCompletionHandle* CopyGcHandle(SearchResultCompletionHandle* self, SearchResultCompletionHandle* other)
{
nint pointer;
var handle = (GCHandle)new System.IntPtr(*(long*)other);
pointer = (nint)GCHandle.Alloc(handle.Target);
*(nint*)self = pointer;
return self;
}
/// <summary>
/// Wraps an existing completion source in a new GCHandle and stores it in the slot.
/// </summary>
internal static unsafe SearchResultCompletionHandle* AllocateGcHandle(SearchResultCompletionHandle* self, TaskCompletionSource<ralveria.Result<ralveria.SearchResult>> source)
{
var pointer = (nint)GCHandle.Alloc(source);
*(nint*)self = pointer;
return self;
}
internal static unsafe Djinni.detail.SearchResultCallback* LoadDetailCxkPtr(StdLib.SearchResultCallbackBase* self)
{
return *(Djinni.detail.SearchResultCallback**)self;
}
/// <summary>
/// Copies the callback reference through its base view.
/// </summary>
internal static unsafe void CopyCwwAssign(StdLib.SearchResultCallbackRef* self, StdLib.SearchResultCallbackRef* _Other)
{
CopySearchResultCallbackRef((StdLib.SearchResultCallbackBase*)self, (StdLib.SearchResultCallbackBase*)_Other);
}
/// <summary>
/// A no-op: nothing is released for this holder base.
/// </summary>
internal static unsafe void NoOpDetailCyb(Djinni.detail.SearchResultHolderBase* self)
{
}
/// <summary>
/// Destroys the expected value and frees its 56 bytes only when bit 0 of flags is set.
/// </summary>
internal static unsafe void* DeleteCwuBlock(Tl.SearchResultExpected* self, uint flags)
{
DestroySearchResultExpected((Tl.detail.SearchResultExpectedStorage*)self);
if ((flags & 1) != 0)
{
delete((void*)self, 56);
}
return (void*)self;
}
/// <summary>
/// Copies the pointer held in value into self. The tag only selects this overload.
/// </summary>
internal static unsafe StdLib.StdRecord08* ConstructCxzFromCxm(StdLib.StdRecord08* self, StdLib._Zero_then_variadic_args_t tag, Djinni.detail.DetailSlot24Part08** value)
{
*(void**)self = *(void**)value;
return self;
}
/// <summary>
/// Exchange: stores the new pointer and returns the old one to the caller.
/// </summary>
internal static unsafe Djinni.detail.DetailSlot24Part08* SwapDetailCxmPtr(Djinni.detail.DetailSlot24Part08** _Val, void** _New_val)
{
var _temp = *_Val;
*_Val = (Djinni.detail.DetailSlot24Part08*)*_New_val;
return _temp;
}
internal static unsafe Djinni.detail.SearchResultHolderBase* SwapDetailCybPtr(Djinni.detail.SearchResultHolderBase** _Val, Djinni.detail.SearchResultHolderBase** _New_val)
{
var _temp = *_Val;
*_Val = *(Djinni.detail.SearchResultHolderBase**)_New_val;
return _temp;
}
internal static unsafe Tl.detail.SearchResultBase3* PassThroughCxe(Tl.detail.SearchResultBase3* _Arg)
{
return _Arg;
}
internal static unsafe Tl.ExpectedValue* CastDetailCxgToZi(Tl.detail.SearchResultBase5* self)
{
return (Tl.ExpectedValue*)self;
}
/// <summary>
/// Resetting with nullopt empties the optional through its destruct-base view.
/// </summary>
internal static unsafe StdLib.OptionalError* ResetCxrOptional(StdLib.OptionalError* self, StdLib.nullopt_t tag)
{
ResetOptional((StdLib.OptionalDestructBase*)self);
return self;
}
/// <summary>
/// Reinterprets the expected object as an Error without checking which alternative it holds. The
/// SearchResult and value casts below behave the same way.
/// </summary>
internal static unsafe Error* CastCwuToError(Tl.SearchResultExpected* self)
{
return (Error*)self;
}
internal static unsafe Djinni.detail.DetailSlot24Part08** PassThroughCxmPtrPtr(Djinni.detail.DetailSlot24Part08** _Arg)
{
return _Arg;
}
internal static unsafe SearchResult* PassThroughSearchResult(SearchResult* _Val)
{
return _Val;
}
internal static unsafe Tl.detail.SearchResultBase3* PassThroughCxeRef(Tl.detail.SearchResultBase3* _Arg)
{
return _Arg;
}
internal static unsafe SearchResult* CastCwuToSearchResult(Tl.SearchResultExpected* self)
{
return (SearchResult*)self;
}
internal static unsafe SearchResult* PassThroughSearchResultArg(SearchResult* _Arg)
{
return _Arg;
}
/// <summary>
/// Swaps the two callback pointers in place.
/// </summary>
internal static unsafe void SwapCxkPtrs(Djinni.detail.SearchResultCallback** _Left, Djinni.detail.SearchResultCallback** _Right)
{
Djinni.detail.SearchResultCallback* _temp = *_Left;
*_Left = *_Right;
*_Right = _temp;
}
internal static unsafe SearchResult* CastDetailCxgToSearchResult(Tl.detail.SearchResultBase5* self)
{
return (SearchResult*)self;
}
internal static unsafe Tl.ExpectedValue* CastCwuToZi(Tl.SearchResultExpected* self)
{
return (Tl.ExpectedValue*)self;
}
internal static unsafe StdLib.ExpectedStorage* PassThroughCxw(StdLib.ExpectedStorage* _Arg)
{
return _Arg;
}
internal static unsafe Djinni.detail.SearchResultCallback** PassThroughCxkPtrPtr(Djinni.detail.SearchResultCallback** _Arg)
{
return _Arg;
}
internal static unsafe Tl.SearchResultExpected* CastCxwToCwu(StdLib.ExpectedStorage* self)
{
return (Tl.SearchResultExpected*)self;
}
internal static unsafe Tl.SearchResultExpected* PassThroughCwuArg(Tl.SearchResultExpected* _Arg)
{
return _Arg;
}
internal static unsafe void AssignCwu(Tl.SearchResultExpected* _Obj, Tl.SearchResultExpected* value)
{
AssignSearchResultExpected((Tl.detail.SearchResultBase3*)_Obj, (Tl.detail.SearchResultBase3*)value);
}
internal static unsafe Tl.SearchResultExpected* PassThroughCwuVal(Tl.SearchResultExpected* _Val)
{
return _Val;
}
internal static unsafe Tl.SearchResultExpected* AssignCwuReturn(Tl.SearchResultExpected* _Location, Tl.SearchResultExpected* value)
{
AssignSearchResultExpected((Tl.detail.SearchResultBase3*)_Location, (Tl.detail.SearchResultBase3*)value);
return _Location;
}
/// <summary>
/// Further placement overloads, which also return _Where unchanged.
/// </summary>
internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementScopeC.__clr_placement_new_t tag)
{
return _Where;
}
internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementScopeD.__clr_placement_new_t tag)
{
return _Where;
}
internal static unsafe StdLib.ForwardedValue* PassThroughBov(StdLib.ForwardedValue* _Arg)
{
return _Arg;
}
internal static unsafe StdLib.ForwardedPair* PassThroughSp(StdLib.ForwardedPair* _Arg)
{
return _Arg;
}
internal static unsafe int* PassThroughIntPtr(int* _Arg)
{
return _Arg;
}
/// <summary>
/// Reads the wrapper as the int at its address.
/// </summary>
internal static unsafe int* CastWgToIntPtr(StdLib.IntWrapper* self)
{
return (int*)self;
}
/// <summary>
/// Treats the holder's address as the SearchRoot it contains.
/// </summary>
internal static unsafe SearchRoot* CastCzcToSearchRoot(StdLib.SearchRootHolder* self)
{
return (SearchRoot*)self;
}
internal static unsafe SearchRoot* PassThroughSearchRoot(SearchRoot* _Arg)
{
return _Arg;
}
internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementScopeE.__clr_placement_new_t tag)
{
return _Where;
}
internal static unsafe Tl.ForwardedExpected* PassThroughCzv(Tl.ForwardedExpected* _Arg)
{
return _Arg;
}
internal static unsafe Djinni.DjinniArgA* PassThroughDab(Djinni.DjinniArgA* _Arg)
{
return _Arg;
}
internal static unsafe Djinni.DjinniArgB* PassThroughDac(Djinni.DjinniArgB* _Arg)
{
return _Arg;
}
internal static unsafe Djinni.DjinniArgC* PassThroughDad(Djinni.DjinniArgC* _Arg)
{
return _Arg;
}
internal static unsafe StdLib.CppSession* PassThroughCzr(StdLib.CppSession* _Arg)
{
return _Arg;
}
/// <summary>
/// Wraps the native session reference in a managed proxy through CreateSessionProxy.
/// </summary>
internal static unsafe ralveria.SessionCppProxy WrapSessionProxy(StdLib.CppSession* cppRef)
{
return CreateSessionProxy(cppRef);
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool HasDaiValue(djinni.Layout70.Slot16Part70* self)
{
return HasDropLinkValue(*(long*)self);
}
/// <summary>
/// Drop-link version of the promise-completion pattern. The copied handle gives self its own
/// GCHandle to the promise's completion source.
/// </summary>
internal static unsafe djinni.Layout40.Slot8Part40* CompleteDagPromise(djinni.Layout40.Slot8Part40* self, Djinni.DropLinkUnlockPromise* __promise_cs)
{
var _Hold = (DropLinkCompletionHandle**)CreateDakHandle(__promise_cs);
CopyHandle((DropLinkCompletionHandle*)self, (DropLinkCompletionHandle*)_Hold);
return self;
}
internal static unsafe djinni.Layout40.Slot8Part40* AssignDagHandle(djinni.Layout40.Slot8Part40* self, djinni.Layout40.Slot8Part40* other)
{
CopyHandle((DropLinkCompletionHandle*)self, (DropLinkCompletionHandle*)other);
return self;
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool HasDaqValue(djinni.Layout71.Slot16Part71* self)
{
return HasShareLinkValue(*(long*)self);
}
/// <summary>
/// Share-link version: self receives its own handle to the promise's completion source.
/// </summary>
internal static unsafe djinni.Layout47.Slot8Part47* CompleteDaoPromise(djinni.Layout47.Slot8Part47* self, Djinni.ShareLinkUnlockPromise* __promise_cs)
{
var _Hold = (ShareLinkCompletionHandle**)CreateDasHandle(__promise_cs);
CopyHandle((ShareLinkCompletionHandle*)self, (ShareLinkCompletionHandle*)_Hold);
return self;
}
internal static unsafe djinni.Layout47.Slot8Part47* AssignDaoHandle(djinni.Layout47.Slot8Part47* self, djinni.Layout47.Slot8Part47* other)
{
CopyHandle((ShareLinkCompletionHandle*)self, (ShareLinkCompletionHandle*)other);
return self;
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool HasDazValue(djinni.Layout72.Slot16Part72* self)
{
return HasUnlockValue(*(long*)self);
}
/// <summary>
/// Unlock version of the same pattern, filling self with a fresh handle.
/// </summary>
internal static unsafe djinni.Layout52.Slot8Part52* CompleteDawPromise(djinni.Layout52.Slot8Part52* self, Djinni.UnlockPromise* __promise_cs)
{
var _Hold = (UnlockCompletionHandle**)CreateDbbHandle(__promise_cs);
CopyHandle((UnlockCompletionHandle*)self, (UnlockCompletionHandle*)_Hold);
return self;
}
internal static unsafe djinni.Layout52.Slot8Part52* AssignDawHandle(djinni.Layout52.Slot8Part52* self, djinni.Layout52.Slot8Part52* other)
{
CopyHandle((UnlockCompletionHandle*)self, (UnlockCompletionHandle*)other);
return self;
}
/// <summary>
/// A plain numeric cast with no range check. Each managed value maps to the native one with the
/// same underlying integer, even one that is not defined.
/// </summary>
internal static ConnectivityState ConvertConnectivityState(ralveria.ConnectivityState e)
{
return (ConnectivityState)e;
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool HasCzrValue(StdLib.CppSession* self)
{
return *(void**)self != null;
}
/// <summary>
/// Tears down the native session and frees its 32 bytes only when bit 0 of flags is set.
/// </summary>
internal static unsafe void* DeleteCzsArray(Djinni.Native.NativeSession* self, uint flags)
{
DestroyNativeSession(self);
if ((flags & 1) != 0)
{
delete((void*)self, 32);
}
return (void*)self;
}
/// <summary>
/// Frees the drop-link promise's GCHandle and zeroes its slot.
/// </summary>
internal static unsafe void ReleaseDakHandle(Djinni.DropLinkUnlockPromise* self)
{
FreeDdaHandle((DropLinkCompletionHandle*)self);
}
/// <summary>
/// This release and the five drop-link base variants below share one destructor and rely on the
/// storage being at the same address.
/// </summary>
internal static unsafe void ReleaseDahHandle(Tl.DropLinkUnlockExpected* self)
{
DestroyDropLinkUnlockExpected((Tl.detail.DropLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbl(Tl.detail.DropLinkUnlockBase1* self)
{
DestroyDropLinkUnlockExpected((Tl.detail.DropLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbm(Tl.detail.DropLinkUnlockBase2* self)
{
DestroyDropLinkUnlockExpected((Tl.detail.DropLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbn(Tl.detail.DropLinkUnlockBase3* self)
{
DestroyDropLinkUnlockExpected((Tl.detail.DropLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbo(Tl.detail.DropLinkUnlockBase4* self)
{
DestroyDropLinkUnlockExpected((Tl.detail.DropLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbp(Tl.detail.DropLinkUnlockBase5* self)
{
DestroyDropLinkUnlockExpected((Tl.detail.DropLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDagHandle(djinni.Layout40.Slot8Part40* self)
{
FreeDdaHandle((DropLinkCompletionHandle*)self);
}
internal static unsafe void ReleaseDasHandle(Djinni.ShareLinkUnlockPromise* self)
{
FreeDcvHandle((ShareLinkCompletionHandle*)self);
}
/// <summary>
/// Share-link counterpart: the expected value and all five base views go to
/// DestroyShareLinkUnlockExpected.
/// </summary>
internal static unsafe void ReleaseDapHandle(Tl.ShareLinkUnlockExpected* self)
{
DestroyShareLinkUnlockExpected((Tl.detail.ShareLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbr(Tl.detail.ShareLinkUnlockBase1* self)
{
DestroyShareLinkUnlockExpected((Tl.detail.ShareLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbs(Tl.detail.ShareLinkUnlockBase2* self)
{
DestroyShareLinkUnlockExpected((Tl.detail.ShareLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbt(Tl.detail.ShareLinkUnlockBase3* self)
{
DestroyShareLinkUnlockExpected((Tl.detail.ShareLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbu(Tl.detail.ShareLinkUnlockBase4* self)
{
DestroyShareLinkUnlockExpected((Tl.detail.ShareLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbv(Tl.detail.ShareLinkUnlockBase5* self)
{
DestroyShareLinkUnlockExpected((Tl.detail.ShareLinkUnlockStorage*)self);
}
internal static unsafe void ReleaseDaoHandle(djinni.Layout47.Slot8Part47* self)
{
FreeDcvHandle((ShareLinkCompletionHandle*)self);
}
/// <summary>
/// Frees the unlock promise's GCHandle. The unlock expected value and its base views below share
/// DestroyUnlockExpected.
/// </summary>
internal static unsafe void DeleteDbbHandle(Djinni.UnlockPromise* self)
{
FreeDcqHandle((UnlockCompletionHandle*)self);
}
internal static unsafe void ReleaseDaxHandle(Tl.UnlockExpected* self)
{
DestroyUnlockExpected((Tl.detail.UnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbx(Tl.detail.UnlockBase1* self)
{
DestroyUnlockExpected((Tl.detail.UnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDby(Tl.detail.UnlockBase2* self)
{
DestroyUnlockExpected((Tl.detail.UnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDbz(Tl.detail.UnlockBase3* self)
{
DestroyUnlockExpected((Tl.detail.UnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDca(Tl.detail.UnlockBase4* self)
{
DestroyUnlockExpected((Tl.detail.UnlockStorage*)self);
}
internal static unsafe void ReleaseDetailDcb(Tl.detail.UnlockBase5* self)
{
DestroyUnlockExpected((Tl.detail.UnlockStorage*)self);
}
internal static unsafe void ReleaseDawHandle(djinni.Layout52.Slot8Part52* self)
{
FreeDcqHandle((UnlockCompletionHandle*)self);
}
internal static unsafe StdLib.CppSession* PassThroughCzrRef(StdLib.CppSession* _Arg)
{
return _Arg;
}
internal static unsafe Djinni.DropLinkUnlockPromise* PassThroughDak(Djinni.DropLinkUnlockPromise* _Arg)
{
return _Arg;
}
/// <summary>
/// Reads the drop-link callback pointer from the reference's first field.
/// </summary>
internal static unsafe Djinni.detail.DropLinkCallback* LoadDetailDcgPtr(StdLib.DropLinkCallbackRef* self)
{
return *(Djinni.detail.DropLinkCallback**)self;
}
internal static unsafe djinni.Layout40.Slot8Part40* PassThroughDag(djinni.Layout40.Slot8Part40* _Arg)
{
return _Arg;
}
internal static unsafe StdLib.DropLinkCallbackRef* PassThroughDaj(StdLib.DropLinkCallbackRef* _Arg)
{
return _Arg;
}
internal static unsafe djinni.Layout08.Slot16Part08* PassThroughDal(djinni.Layout08.Slot16Part08* _Arg)
{
return _Arg;
}
internal static unsafe djinni.Layout08.Slot16Part08* PassThroughDalRef(djinni.Layout08.Slot16Part08* _Arg)
{
return _Arg;
}
/// <summary>
/// Moves ownership out of _Right by nulling it before ResetDropLinkHolder takes the pointer.
/// </summary>
internal static unsafe StdLib.DropLinkHolder* MoveAssignDch(StdLib.DropLinkHolder* self, StdLib.StdRecord50* _Right)
{
var _Ptr = *(Djinni.detail.DetailSlot24Part18**)_Right;
*(void**)_Right = null;
ResetDropLinkHolder(self, (Djinni.detail.DropLinkHolderBase*)_Ptr);
return self;
}
internal static unsafe Djinni.ShareLinkUnlockPromise* PassThroughDas(Djinni.ShareLinkUnlockPromise* _Arg)
{
return _Arg;
}
internal static unsafe Djinni.detail.ShareLinkCallback* LoadDetailDciPtr(StdLib.ShareLinkCallbackRef* self)
{
return *(Djinni.detail.ShareLinkCallback**)self;
}
internal static unsafe djinni.Layout47.Slot8Part47* PassThroughDao(djinni.Layout47.Slot8Part47* _Arg)
{
return _Arg;
}
internal static unsafe StdLib.ShareLinkCallbackRef* PassThroughDar(StdLib.ShareLinkCallbackRef* _Arg)
{
return _Arg;
}
internal static unsafe djinni.Layout15.Slot16Part15* PassThroughDat(djinni.Layout15.Slot16Part15* _Arg)
{
return _Arg;
}
internal static unsafe djinni.Layout15.Slot16Part15* PassThroughDatRef(djinni.Layout15.Slot16Part15* _Arg)
{
return _Arg;
}
/// <summary>
/// Same move pattern for share links: the source ends null and the holder receives the pointer.
/// </summary>
internal static unsafe StdLib.ShareLinkHolder* MoveAssignDcj(StdLib.ShareLinkHolder* self, StdLib.StdRecord51* _Right)
{
var _Ptr = *(Djinni.detail.DetailSlot24Part19**)_Right;
*(void**)_Right = null;
ResetShareLinkHolder(self, (Djinni.detail.ShareLinkHolderBase*)_Ptr);
return self;
}
internal static unsafe Djinni.UnlockPromise* PassThroughDbb(Djinni.UnlockPromise* _Arg)
{
return _Arg;
}
internal static unsafe Djinni.detail.UnlockCallback* LoadDetailDckPtr(StdLib.UnlockCallbackRef* self)
{
return *(Djinni.detail.UnlockCallback**)self;
}
internal static unsafe djinni.Layout52.Slot8Part52* PassThroughDaw(djinni.Layout52.Slot8Part52* _Arg)
{
return _Arg;
}
internal static unsafe StdLib.UnlockCallbackRef* PassThroughDba(StdLib.UnlockCallbackRef* _Arg)
{
return _Arg;
}
internal static unsafe djinni.Layout20.Slot16Part20* PassThroughDbc(djinni.Layout20.Slot16Part20* _Arg)
{
return _Arg;
}
internal static unsafe djinni.Layout20.Slot16Part20* PassThroughDbcRef(djinni.Layout20.Slot16Part20* _Arg)
{
return _Arg;
}
/// <summary>
/// Same move pattern for unlock holders.
/// </summary>
internal static unsafe StdLib.UnlockHolder* MoveAssignDcl(StdLib.UnlockHolder* self, StdLib.StdRecord52* _Right)
{
var _Ptr = *(Djinni.detail.DetailSlot24Part20**)_Right;
*(void**)_Right = null;
ResetUnlockHolder(self, (Djinni.detail.UnlockHolderBase*)_Ptr);
return self;
}
[System.Diagnostics.DebuggerStepThrough]
[SecurityCritical]
internal static unsafe void FreeDcqHandle(UnlockCompletionHandle* self)
{
var handle = (GCHandle)new System.IntPtr(*(long*)self);
handle.Free();
*(long*)self = 0;
}
/// <summary>
/// Returns the unlock Task. The slot must have been filled by CreateUnlockCompletion or a copy.
/// </summary>
internal static unsafe Task<ralveria.Result<ralveria.UnlockTransaction>> GetUnlockTransactionTask(Djinni.UnlockPromise* self)
{
return GetCompletionSource((UnlockCompletionHandle*)self).Task;
}
/// <summary>
/// Converts the native unlock result and completes the Task. A second call on the same promise
/// throws from SetResult.
/// </summary>
internal static unsafe void SetUnlockTransactionTask(Djinni.UnlockPromise* self, Tl.UnlockExpected* cpp)
{
var _Hold = GetCompletionSource((UnlockCompletionHandle*)self);
ralveria.Result<ralveria.UnlockTransaction> result = ConvertUnlockExpected(cpp);
_Hold.SetResult(result);
}
/// <summary>
/// Gives self its own GCHandle to the completion source of ctcs.
/// </summary>
internal static unsafe Djinni.UnlockPromise* AttachUnlockCompletion(Djinni.UnlockPromise* self, Djinni.UnlockPromise* ctcs)
{
CopyHandle((UnlockCompletionHandle*)self, (UnlockCompletionHandle*)ctcs);
return self;
}
/// <summary>
/// Creates the unlock completion source with asynchronous continuations and stores its new handle
/// in the slot.
/// </summary>
internal static unsafe Djinni.UnlockPromise* CreateUnlockCompletion(Djinni.UnlockPromise* self)
{
var completionSource = new TaskCompletionSource<ralveria.Result<ralveria.UnlockTransaction>>(TaskCreationOptions.RunContinuationsAsynchronously);
*(nint*)self = (nint)GCHandle.Alloc(completionSource);
return self;
}
[System.Diagnostics.DebuggerStepThrough]
[SecurityCritical]
internal static unsafe void FreeDcvHandle(ShareLinkCompletionHandle* self)
{
var handle = (GCHandle)new System.IntPtr(*(long*)self);
handle.Free();
*(long*)self = 0;
}
/// <summary>
/// Returns the share-link Task from the completion source behind the slot's handle.
/// </summary>
internal static unsafe Task<ralveria.Result<ralveria.ShareLinkUnlockTransaction>> GetShareLinkUnlockTask(Djinni.ShareLinkUnlockPromise* self)
{
return GetCompletionSource((ShareLinkCompletionHandle*)self).Task;
}
/// <summary>
/// Converts the native share-link result and completes the Task. It must be called at most once per
/// promise.
/// </summary>
internal static unsafe void SetShareLinkUnlockTask(Djinni.ShareLinkUnlockPromise* self, Tl.ShareLinkUnlockExpected* cpp)
{
var _Hold = GetCompletionSource((ShareLinkCompletionHandle*)self);
ralveria.Result<ralveria.ShareLinkUnlockTransaction> result = ConvertShareLinkUnlockExpected(cpp);
_Hold.SetResult(result);
}
/// <summary>
/// Allocates a separate GCHandle for self that targets the completion source of ctcs.
/// </summary>
internal static unsafe Djinni.ShareLinkUnlockPromise* AttachShareLinkCompletion(Djinni.ShareLinkUnlockPromise* self, Djinni.ShareLinkUnlockPromise* ctcs)
{
CopyHandle((ShareLinkCompletionHandle*)self, (ShareLinkCompletionHandle*)ctcs);
return self;
}
/// <summary>
/// Creates the share-link completion source with asynchronous continuations and stores its handle
/// in the slot.
/// </summary>
internal static unsafe Djinni.ShareLinkUnlockPromise* CreateShareLinkCompletion(Djinni.ShareLinkUnlockPromise* self)
{
var completionSource = new TaskCompletionSource<ralveria.Result<ralveria.ShareLinkUnlockTransaction>>(TaskCreationOptions.RunContinuationsAsynchronously);
*(nint*)self = (nint)GCHandle.Alloc(completionSource);
return self;
}
[SecurityCritical]
[System.Diagnostics.DebuggerStepThrough]
internal static unsafe void FreeDdaHandle(DropLinkCompletionHandle* self)
{
var handle = (GCHandle)new System.IntPtr(*(long*)self);
handle.Free();
*(long*)self = 0;
}
/// <summary>
/// Returns the drop-link Task from the completion source behind the slot's handle. The slot must
/// already be filled.
/// </summary>
internal static unsafe Task<ralveria.Result<ralveria.DropLinkUnlockTransaction>> GetDropLinkUnlockTask(Djinni.DropLinkUnlockPromise* self)
{
return GetCompletionSource((DropLinkCompletionHandle*)self).Task;
}
}
