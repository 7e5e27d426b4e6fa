using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Data.Tray.Contracts.Grpc;

/// <summary>
/// Runs a gRPC request to the main app in the background, only while the main app runs.
/// </summary>
public interface IGrpcRequestTrayWrapper
{
    void RunInBackground(Func<Task> task, CancellationToken token = new CancellationToken());

    void RunInBackground<T1>(Func<T1, Task> task, T1 param1, CancellationToken token = new CancellationToken());
}
