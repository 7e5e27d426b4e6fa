/*
 * Contract for starting an asynchronous task without awaiting it. An overload passes one typed
 * argument to the task, and either form can take a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts.Grpc
{
    public interface IGrpcRequestUtilityService
    {
        void RunInBackground(Func<Task> task, CancellationToken token = default);
        void RunInBackground<T1>(Func<T1, Task> task, T1 param1, CancellationToken token = default);
    }
}
