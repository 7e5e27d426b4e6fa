/*
 * Holds a serializable User record of identity, permissions and access type, plus the managed side
 * of a native journal. Journal converts a native pointer to a managed object or to null.
 * JournalObjectHandle owns the native journal pointer and releases it through Module1.wfj and
 * delete. JournalCppProxy disposes that handle when it is disposed explicitly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace ralveria
{
[Serializable]
public class User
{
    private Uuid _identityId;
    private Permissions _permissions;
    private AccessType _accessType;
    public Uuid IdentityId
    {
        get
        {
            return this._identityId;
        }
    }
    public Permissions Permissions
    {
        get
        {
            return this._permissions;
        }
    }
    public AccessType AccessType
    {
        get
        {
            return this._accessType;
        }
    }
    public User(Uuid identityId, Permissions permissions, AccessType accessType)
    {
        this._identityId = identityId;
        this._permissions = permissions;
        this._accessType = accessType;
    }
    public override string ToString()
    {
        AccessType accessType = this._accessType;
        Permissions permissions = this._permissions;
        Uuid identityId = this._identityId;
        // The fields are copied to locals and formatted as User {IdentityId<uuid>,
        // Permissions<value>, AccessType<value>}, with no space or colon after any label.
        string result = string.Format("User {{IdentityId{0}, Permissions{1}, AccessType{2}}}", identityId, permissions, accessType);
        GC.KeepAlive(this);
        return result;
    }
}
public abstract partial class Journal
{
    internal static unsafe Journal FromCppOpt(StdLib.CppJournal* cpp)
    {
        uint hasValue;
        // A zero first word at cpp means no object and yields null; any other value is converted
        // by Module1.vxo. FromCpp returns the same result, so callers of either method must handle
        // null.
        if (*(long*)cpp != 0L)
        {
            hasValue = 1U;
        }
        else
        {
            hasValue = 0U;
        }
        return (byte)hasValue != 0 ? Module1.vxo(cpp) : null;
    }
    internal static unsafe Journal FromCpp(StdLib.CppJournal* cpp)
    {
        return Journal.FromCppOpt(cpp);
    }
}
}
internal class JournalObjectHandle : IDisposable
{
    private unsafe Djinni.pi.NativeJournal* _ptr;
    public unsafe JournalObjectHandle(Djinni.pi.NativeJournal* ptr)
    {
        this._ptr = ptr;
    }
    /// <summary>
    /// Releasing clears _ptr, so a later Dispose(true) skips the block. FinalizeNative runs the
    /// same release but keeps the pointer and ends with GC.KeepAlive.
    /// </summary>
    private unsafe void DestroyNative()
    {
        Djinni.pi.NativeJournal* ptr = this._ptr;
        if (ptr != null)
        {
            Module1.wfj(ptr);
            Module1.delete((void*)ptr, 32UL);
        }
        this._ptr = null;
    }
    private unsafe void FinalizeNative()
    {
        Djinni.pi.NativeJournal* ptr = this._ptr;
        if (ptr != null)
        {
            Module1.wfj(ptr);
            Module1.delete((void*)ptr, 32UL);
        }
        GC.KeepAlive(this);
    }
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            this.DestroyNative();
            return;
        }
        this.FinalizeNative();
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
namespace ralveria
{
internal partial class JournalCppProxy : Journal, IDisposable
{
    private readonly JournalObjectHandle _cppRefHandle;
    public void NoOp()
    {
    }
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // The proxy owns _cppRefHandle and releases it only when disposing is true, leaving it
        // untouched otherwise.
        if (disposing)
        {
            this._cppRefHandle.Dispose();
        }
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
}
