/*
 * Runs gRPC work as fire-and-forget tasks on the thread pool, with no task returned to the caller.
 * Client gRPC exceptions are swallowed silently and any other exception is logged, so failures
 * never reach the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Data.Contracts.Grpc;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Core.gRPC.Services
{
    [AppScope(Scope.Single)]
    public class GrpcRequestUtilityService : IGrpcRequestUtilityService
    {
        private readonly IMelranexLogger _logger;

        public GrpcRequestUtilityService(IMelranexLogger logger)
        {
            _logger = logger;
        }

        public void RunInBackground(Func<Task> task, CancellationToken token = default)
        {
            // The token only stops the task from starting if it is already cancelled; it is not
            // passed into the delegate.
            Task.Run(async () =>
            {
                try
                {
                    await task();
                }
                catch (MelranexClientGrpcException)
                {
                }
                catch (System.Exception e)
                {
                    _logger.Error("Grpc task in background failed.", e);
                }
            }, token);
        }

        public void RunInBackground<T1>(Func<T1, Task> task, T1 param1, CancellationToken token = default)
        {
            RunInBackground(() => task(param1), token);
        }
    }
}
