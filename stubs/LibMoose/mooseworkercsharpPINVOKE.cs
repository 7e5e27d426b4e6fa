// Stand-in for mooseworkercsharpPINVOKE, the P/Invoke layer of the native Moose worker (mooseworker.dll,
// mooseworkercsharp.dll), which is not here; 016's mooseworkercsharp calls it. It keeps whether the worker runs
// (0 Success, 9 WorkerAlreadyStarted, 10 WorkerNotStarted, the codes that 016's WorkerResult reads). The stand-in
// library queues no events, so the worker never calls its send callback.
using System;

public static class mooseworkercsharpPINVOKE {
  private const uint SUCCESS = 0;
  private const uint WORKER_ALREADY_STARTED = 9;
  private const uint WORKER_NOT_STARTED = 10;

  private static readonly object Lock = new();
  private static bool _started;

  public static uint moose_start(string event_path, string exp_worker_ver, uint single_interval_ms, uint seq_interval_ms, Delegate callback) => Start();

  public static uint moose_start_secure(string event_path, string event_db_owner_grp, string exp_worker_ver, uint single_interval_ms, uint seq_interval_ms, Delegate callback) => Start();

  public static uint moose_stop() {
    lock (Lock) {
      if (!_started) {
        return WORKER_NOT_STARTED;
      }
      _started = false;
      return SUCCESS;
    }
  }

  private static uint Start() {
    lock (Lock) {
      if (_started) {
        return WORKER_ALREADY_STARTED;
      }
      _started = true;
      return SUCCESS;
    }
  }
}
