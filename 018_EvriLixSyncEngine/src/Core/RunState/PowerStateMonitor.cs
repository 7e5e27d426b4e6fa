/*
 * Reports OS sleep and wake as PowerEvent values on Events. The constructor registers a static
 * native callback with RegisterSuspendResumeNotification, passing a weak GC handle to the monitor
 * as context. The registration therefore does not keep the monitor alive. Each callback maps the
 * suspend and resume broadcast types to PowerEvent values. Dispose unregisters and frees the
 * handle, and a failed registration is only logged, leaving Events silent.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.SyncEngine.Contracts;
using R3;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.Power;
using Windows.Win32.UI.WindowsAndMessaging;

namespace EvriLix.SyncEngine.Core.RunState;

/// <summary>
/// Subscribes to OS suspend/resume via RegisterSuspendResumeNotification and republishes
/// suspend and resume notifications as <see cref="PowerEvent"/> values.
/// </summary>
internal sealed class PowerStateMonitor : IPowerStateMonitor, IDisposable
{
    private const uint PBT_APMSUSPEND = 0x0004;
    private const uint PBT_APMRESUMESUSPEND = 0x0007;
    private const uint PBT_APMRESUMEAUTOMATIC = 0x0012;

    private readonly ILogger<PowerStateMonitor> _logger;
    /// <summary>
    /// The delegate is kept in a field so it stays reachable as long as the monitor while native
    /// code holds its function pointer.
    /// </summary>
    private readonly PDEVICE_NOTIFY_CALLBACK_ROUTINE _callback;
    private readonly Subject<PowerEvent> _events = new();
    private GCHandle _selfHandle;
    private HPOWERNOTIFY _registration;
    private bool _disposed;

    public unsafe PowerStateMonitor(ILogger<PowerStateMonitor> logger)
    {
        _logger = logger;
        _callback = OnPowerNotification;
        _selfHandle = GCHandle.Alloc(this, GCHandleType.Weak);

        // The subscribe parameters are marshalled into unmanaged memory because the API takes them
        // as a raw HANDLE; finally frees the buffer even if registration throws.
        var subscribeBuffer = Marshal.AllocHGlobal(Marshal.SizeOf<DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS>());

        try
        {
            var subscribe = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
            {
                Callback = _callback,
                Context = GCHandle.ToIntPtr(_selfHandle).ToPointer()
            };
            Marshal.StructureToPtr(subscribe, subscribeBuffer, fDeleteOld: false);
            _registration = PInvoke.RegisterSuspendResumeNotification((HANDLE)subscribeBuffer, REGISTER_NOTIFICATION_FLAGS.DEVICE_NOTIFY_CALLBACK);
            Marshal.DestroyStructure<DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS>(subscribeBuffer);
        }
        finally
        {
            Marshal.FreeHGlobal(subscribeBuffer);
        }

        // GetLastPInvokeError reads the error recorded by the registration call; on this path
        // Events never emits and Dispose skips unregistration.
        if (_registration.IsNull)
        {
            var error = Marshal.GetLastPInvokeError();
            _logger.LogError("RegisterSuspendResumeNotification failed (error {Error}); sleep/wake events will not be observed.", error);
            return;
        }

        _logger.LogInformation("Subscribed to OS suspend/resume notifications");
    }

    public Observable<PowerEvent> Events => _events;

    private static unsafe uint OnPowerNotification(void* context, uint type, void* setting)
    {
        // A null context, or a weak handle whose target is gone, makes the callback return without
        // publishing; broadcast types other than the three below are ignored.
        if ((nuint)context == 0) return default;

        var handle = GCHandle.FromIntPtr((IntPtr)context);
        if (handle.Target is not PowerStateMonitor monitor) return default;

        switch (type)
        {
            case PBT_APMSUSPEND:
                monitor._events.OnNext(PowerEvent.Suspending);
                break;
            case PBT_APMRESUMESUSPEND:
                monitor._events.OnNext(PowerEvent.ResumedByUser);
                break;
            case PBT_APMRESUMEAUTOMATIC:
                monitor._events.OnNext(PowerEvent.ResumedAutomatic);
                break;
        }

        return default;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        if (!_registration.IsNull)
        {
            PInvoke.UnregisterSuspendResumeNotification(_registration);
            _registration = default;
        }

        // Release the weak GC handle passed as the native callback's context.
        if (_selfHandle.IsAllocated) _selfHandle.Free();
    }
}
