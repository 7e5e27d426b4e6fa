/*
 * Exposes static wrappers that forward their arguments to native moose worker functions and return
 * the native uint result unchanged. Start takes an event path, intervals in milliseconds and a
 * callback, and stop needs no arguments.
 */
using System.Runtime.InteropServices;

public class mooseworkercsharp {
  /// <summary>
  /// Native code invokes this callback to send an event, with each string marshaled by the UTF-8
  /// custom marshaler. Managed code must keep the delegate referenced while native code may call
  /// it, or the garbage collector can free it.
  /// </summary>
  public delegate int SendEventDelegate([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="WorkerUTF8Marshaler")]string content_type, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="WorkerUTF8Marshaler")]string user_agent, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="WorkerUTF8Marshaler")]string body);

  public static uint moose_start(string event_path, string exp_worker_ver, uint single_interval_ms, uint seq_interval_ms, SendEventDelegate callback) {
    uint ret = mooseworkercsharpPINVOKE.moose_start(event_path, exp_worker_ver, single_interval_ms, seq_interval_ms, callback);
    return ret;
  }

  /// <summary>
  /// Same as moose_start, plus an owner group for the event database.
  /// </summary>
  public static uint moose_start_secure(string event_path, string event_db_owner_grp, string exp_worker_ver, uint single_interval_ms, uint seq_interval_ms, SendEventDelegate callback) {
    uint ret = mooseworkercsharpPINVOKE.moose_start_secure(event_path, event_db_owner_grp, exp_worker_ver, single_interval_ms, seq_interval_ms, callback);
    return ret;
  }

  public static uint moose_stop() {
    uint ret = mooseworkercsharpPINVOKE.moose_stop();
    return ret;
  }

}
