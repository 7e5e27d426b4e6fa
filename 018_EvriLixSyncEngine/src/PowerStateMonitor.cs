using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.Power;
using Windows.Win32.UI.WindowsAndMessaging;
using R3;

namespace EvriLix.SyncEngine;

// Reports host suspend and resume as events. It registers a callback instead of listening
// for WM_POWERBROADCAST, since that would need a window message loop. Windows-only.
//
// Event mapping:
//   PBT_APMSUSPEND         -> PowerEvent.Suspending
//   PBT_APMRESUMESUSPEND   -> PowerEvent.ResumedByUser
//   PBT_APMRESUMEAUTOMATIC -> PowerEvent.ResumedAutomatic
internal sealed class PowerStateMonitor : IPowerStateMonitor, IDisposable
{
    // Power broadcast event codes, restated here.
    private const uint PBT_APMSUSPEND = 4;
    /// <summary>
    /// Values restated here; they must match the OS power broadcast codes or events are missed or
    /// misread.
    /// </summary>
    private const uint PBT_APMRESUMESUSPEND = 7;
    private const uint PBT_APMRESUMEAUTOMATIC = 18;

    private readonly ILogger<PowerStateMonitor> _logger;

    // Held in a field so the delegate is not collected while it is registered.
    private readonly PDEVICE_NOTIFY_CALLBACK_ROUTINE _callback;

    // Weak, so the registration does not keep the monitor alive; the callback ignores a
    // collected target. Freed in Dispose.
    private GCHandle _selfHandle;
    private HPOWERNOTIFY _registration;
    private bool _disposed;

    public unsafe PowerStateMonitor(ILogger<PowerStateMonitor> logger)
    {
        _logger = logger;
        // The delegate must stay alive for as long as the registration, since the OS calls through
        // a pointer to it.
        _callback = OnPowerNotification;
        // Passed to the OS as the callback context, and must stay allocated until unregistration
        // finishes.
        _selfHandle = GCHandle.Alloc(this, GCHandleType.Weak);

        // The subscribe parameters are marshaled to unmanaged memory only for the call.
        var paramsPtr = Marshal.AllocHGlobal(
            Marshal.SizeOf<DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS>()
        );
        try
        {
            var subscribeParams = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
            {
                Callback = _callback,
                Context = (void*)GCHandle.ToIntPtr(_selfHandle),
            };
            // fDeleteOld is false because the fresh allocation holds no earlier structure to
            // release.
            Marshal.StructureToPtr(subscribeParams, paramsPtr, fDeleteOld: false);

            // DEVICE_NOTIFY_CALLBACK: the callback runs on an OS thread.
            _registration = PInvoke.RegisterSuspendResumeNotification(
                (HANDLE)paramsPtr,
                REGISTER_NOTIFICATION_FLAGS.DEVICE_NOTIFY_CALLBACK
            );

            // Release the marshaled contents of the scratch allocation.
            Marshal.DestroyStructure<DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS>(paramsPtr);
        }
        finally
        {
            Marshal.FreeHGlobal(paramsPtr);
        }

        // On failure the handle and delegate stay set, and Events never emits, so the monitor
        // treats power as always awake.
        if (_registration.IsNull)
        {
            // A failed registration is logged and tolerated; the agent keeps running
            // without sleep/wake events.
            var error = Marshal.GetLastPInvokeError();
            _logger.LogError(
                "RegisterSuspendResumeNotification failed (error {Error}); sleep/wake " +
                "events will not be observed.",
                error
            );
            return;
        }

        _logger.LogInformation("Subscribed to OS suspend/resume notifications");
    }

    public Observable<PowerEvent> Events => _events;
    private readonly Subject<PowerEvent> _events = new();

    private static unsafe uint OnPowerNotification(void* context, uint type, void* setting)
    {
        // A null context or a collected target returns zero without emitting, instead of throwing
        // on an OS thread.
        if (context == null)
            return 0;

        var target = GCHandle.FromIntPtr(new IntPtr(context)).Target as PowerStateMonitor;
        if (target == null)
            return 0;

        // Other notification types are ignored.
        switch (type)
        {
            case PBT_APMSUSPEND:
                // OnNext runs on the OS callback thread, so subscribers are called there.
                target._events.OnNext(PowerEvent.Suspending);
                break;

            case PBT_APMRESUMESUSPEND:
                target._events.OnNext(PowerEvent.ResumedByUser);
                break;

            case PBT_APMRESUMEAUTOMATIC:
                target._events.OnNext(PowerEvent.ResumedAutomatic);
                break;
        }

        return 0;
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        // Dispose is not locked; the flag only guards against a second call on the same thread.
        // The subject is never completed or disposed.
        _disposed = true;

        if (!_registration.IsNull)
        {
            // Unregister first, then free the handle the callback reads.
            PInvoke.UnregisterSuspendResumeNotification(_registration);
            // Cleared so a repeated unregister cannot happen, in addition to the _disposed guard.
            _registration = default;
        }

        // Freed only after unregistration, so a late callback never reads a freed handle.
        if (_selfHandle.IsAllocated)
            _selfHandle.Free();
    }
}
