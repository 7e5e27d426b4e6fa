// Stand-in for the native core library (ralveria) that the C++/CLI bindings of 019_melranex and 042_ralveriabridge
// are linked against: the exported functions that the built binding files call, by the names they call them.
// The core is a native sync and crypto engine that is not in this repository: this stand-in holds no native
// objects, so it never hands one out, and each of its entry points (NativeCore, below, which the static methods of
// ralveria.Session, Journal, ShareLink, Migration and Utils (the files beside this one) call) ends at once with a PlatformError that says so;
// only the logger keeps the sink it is given. Copies of opaque native values are plain byte copies of their layout,
// destructors release nothing, and the native allocator is the process heap.
// Compiled into EvriLix.Library (build/parts/019_melranex.props), since Module1 is the bindings' own class.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

internal partial class Module1
{
    internal static unsafe void delete(void* pointer, ulong size)
    {
        NativeMemory.Free(pointer);
    }

    internal static unsafe void __ExceptionPtrCopy(void* target, void* source)
    {
        Buffer.MemoryCopy(source, target, sizeof(std.exception_ptr), sizeof(std.exception_ptr));
    }

    internal static unsafe void __ExceptionPtrDestroy(void* target)
    {
    }

    // msclr marshal_context: frees a marshalled string.
    internal static unsafe void hnj(void* pointer)
    {
        NativeMemory.Free(pointer);
    }

    internal static unsafe void ert(ralveria.ErrorInfo* target, ralveria.ErrorInfo* source) => *target = *source;

    internal static unsafe void eqb(std.NativeCopyableBlockA* target, std.NativeCopyableBlockA* source) => *target = *source;

    internal static unsafe void eqe(std.NativeCopyableBlockA* target)
    {
    }

    internal static unsafe void euc(std.NativeCopyableBlockB* target, std.NativeCopyableBlockB* source) => *target = *source;

    internal static unsafe void euf(std.NativeCopyableBlockB* target)
    {
    }

    internal static unsafe void ewd(std.NativeCopyableBlockC* target, std.NativeCopyableBlockC* source) => *target = *source;

    internal static unsafe void ewf(std.NativeCopyableBlockC* target)
    {
    }

    internal static unsafe void ezc(std.NativeCopyableBlockD* target, std.NativeCopyableBlockD* source) => *target = *source;

    internal static unsafe void ezs(std.NativeCopyableBlockD* target)
    {
    }

    internal static unsafe void etb(std.kf* target)
    {
    }

    // std::vector move-assign and destroy.
    internal static unsafe void vix(StdLib.VectorStorage* target, StdLib.VectorStorage* source)
    {
        *target = *source;
        *source = default;
    }

    internal static unsafe void vje(StdLib.VectorStorage* target)
    {
        *target = default;
    }

    internal static unsafe void wfj(Djinni.pi.NativeJournal* journal)
    {
        *journal = default;
    }

    internal static unsafe void uwx(Djinni.NativeHandleBase* handle)
    {
        *handle = default;
    }

    // The core's objects, wrapped for the managed side: the stand-in never hands out a native object.
    internal static unsafe ralveria.Journal vxo(StdLib.CppJournal* cpp) => throw NativeCore.NoNativeObject();

    internal static unsafe ralveria.NodeTransaction ygt(StdLib.CppNodeTransaction* cpp) => throw NativeCore.NoNativeObject();

    internal static unsafe ralveria.SearchResultTransaction zdo(StdLib.CppSearchResultTransaction* cpp) => throw NativeCore.NoNativeObject();

    internal static unsafe ralveria.ThumbnailsTransaction aavy(StdLib.CppThumbnailsTransaction* cpp) => throw NativeCore.NoNativeObject();

    internal static unsafe ralveria.TracedBackMarkedNodeTransaction abim(StdLib.CppTracedBackMarkedNodeTransaction* cpp) => throw NativeCore.NoNativeObject();

    internal static unsafe ralveria.TracedNodeTransaction abou(StdLib.CppTracedNodeTransaction* cpp) => throw NativeCore.NoNativeObject();
}

namespace ralveria
{
    internal static class NativeMethods
    {
        internal static unsafe ralveria.ShareLinkCreationTransaction ShareLinkCreationTransactionFromCpp(StdLib.NativeShareLinkCreationTransactionRef* cpp) => throw NativeCore.NoNativeObject();

        internal static unsafe ralveria.ShareLinkInfoTransaction ShareLinkInfoTransactionFromCpp(StdLib.InfoTransactionPointer* cpp) => throw NativeCore.NoNativeObject();

        internal static unsafe ralveria.ShareLink ShareLinkFromCpp(StdLib.NativeShareLinkRef* cpp) => throw NativeCore.NoNativeObject();

        internal static unsafe ralveria.Utils UtilsFromCpp(StdLib.NativeUtilsRef* cpp) => throw NativeCore.NoNativeObject();
    }

    public abstract partial class EventReceiver
    {
        internal static unsafe EventReceiver FromCppOpt(StdLib.CppEventReceiver* cpp) =>
            *(long*)cpp != 0L ? throw NativeCore.NoNativeObject() : null;
    }
}

internal static class NativeCore
{
    internal const string NotPresent = "The native core (ralveria) is not part of this build.";

    private static readonly object LoggerLock = new();

    internal static Exception NoNativeObject() => new PlatformNotSupportedException(NotPresent);

    internal static ralveria.Result<T> Fail<T>() =>
        ralveria.Result<T>.FromError(new ralveria.Error(NotPresent, ralveria.ErrorCode.PlatformError));

    internal static Task<ralveria.Result<T>> FailAsync<T>() => Task.FromResult(Fail<T>());

    /// <summary>The sink that the core logs through, set by Logger.Initialize and cleared by Shutdown.</summary>
    internal static ralveria.LoggerSink LoggerSink { get; private set; }

    internal static ralveria.Result<object> InitializeLogger(ralveria.LoggerSink sink, ralveria.LoggerLevel minLevel)
    {
        lock (LoggerLock)
        {
            LoggerSink = sink ?? throw new ArgumentNullException(nameof(sink));
        }
        return ralveria.Result<object>.FromValue(null);
    }

    internal static ralveria.Result<object> ShutdownLogger()
    {
        lock (LoggerLock)
        {
            LoggerSink = null;
        }
        return ralveria.Result<object>.FromValue(null);
    }

    internal sealed class UnavailableNodeTransaction : ralveria.NodeTransaction
    {
        public override Task<ralveria.Result<ralveria.Node>> Result() => FailAsync<ralveria.Node>();

        public override void Cancel()
        {
        }

        public override void AttachProgressListener(ralveria.ProgressListener listener)
        {
        }
    }

    internal sealed class UnavailableTransaction : ralveria.Transaction
    {
        public override Task<ralveria.Result<object>> Result() => FailAsync<object>();

        public override void Cancel()
        {
        }

        public override void AttachProgressListener(ralveria.ProgressListener listener)
        {
        }

        public override void Dispose()
        {
        }
    }

    internal sealed class UnavailableThumbnailsTransaction : ralveria.ThumbnailsTransaction
    {
        public override Task<ralveria.Result<List<Task<ralveria.Result<ralveria.Thumbnail>>>>> Result() => FailAsync<List<Task<ralveria.Result<ralveria.Thumbnail>>>>();

        public override void Cancel()
        {
        }

        public override void AttachProgressListener(ralveria.ProgressListener listener)
        {
        }
    }

    internal sealed class UnavailableTracedNodeTransaction : ralveria.TracedNodeTransaction
    {
        public override Task<ralveria.Result<ralveria.TracedNode>> Result() => FailAsync<ralveria.TracedNode>();

        public override void Cancel()
        {
        }

        public override void AttachProgressListener(ralveria.ProgressListener listener)
        {
        }
    }

    internal sealed class UnavailableShareLinkCreationTransaction : ralveria.ShareLinkCreationTransaction
    {
        public override Task<ralveria.Result<ralveria.ShareLinkCreationResult>> Result() => FailAsync<ralveria.ShareLinkCreationResult>();

        public override void Cancel()
        {
        }

        public override void AttachProgressListener(ralveria.ProgressListener listener)
        {
        }
    }

    internal sealed class UnavailableShareLinkInfoTransaction : ralveria.ShareLinkInfoTransaction
    {
        public override Task<ralveria.Result<ralveria.ShareLinkInfo>> Result() => FailAsync<ralveria.ShareLinkInfo>();

        public override void Cancel()
        {
        }

        public override void AttachProgressListener(ralveria.ProgressListener listener)
        {
        }
    }

    internal sealed class UnavailableProtectionTransaction : ralveria.ProtectionTransaction
    {
        public override Task<ralveria.Result<ralveria.Protection>> Result() => FailAsync<ralveria.Protection>();

        public override void Cancel()
        {
        }

        public override void AttachProgressListener(ralveria.ProgressListener listener)
        {
        }
    }

    internal sealed class UnavailableDeviceRegistrationTransaction : ralveria.DeviceRegistrationTransaction
    {
        public override Task<ralveria.Result<ralveria.DeviceRegistrationResult>> Result() => FailAsync<ralveria.DeviceRegistrationResult>();

        public override void Cancel()
        {
        }

        public override void AttachProgressListener(ralveria.ProgressListener listener)
        {
        }
    }

    internal sealed class UnavailableQuotaTransaction : ralveria.QuotaTransaction
    {
        public override Task<ralveria.Result<ralveria.Quota>> Result() => FailAsync<ralveria.Quota>();

        public override void Cancel()
        {
        }

        public override void AttachProgressListener(ralveria.ProgressListener listener)
        {
        }
    }

    internal sealed class UnavailableMigrationStateTransaction : ralveria.MigrationStateTransaction
    {
        public override Task<ralveria.Result<ralveria.MigrationState>> Result() => FailAsync<ralveria.MigrationState>();

        public override void Cancel()
        {
        }

        public override void AttachProgressListener(ralveria.ProgressListener listener)
        {
        }
    }
}
