/*
 * Guards background gRPC work in the tray so that it is started only while the main app's named
 * mutex exists, as reported by IMainAppInfoService.IsAppMutexLocked. When the mutex is absent, the
 * task delegate is never invoked and nothing signals that it was skipped. Otherwise the task, its
 * parameter and the token go to IGrpcRequestUtilityService.RunInBackground.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using EvriLix.Data.Contracts.Grpc;
using EvriLix.Data.Tray.Contracts.Communication;
using EvriLix.Data.Tray.Contracts.Grpc;

namespace EvriLix.SysTray.Services.IPC {
    public class GrpcRequestTrayWrapper : IGrpcRequestTrayWrapper {
        private readonly IGrpcRequestUtilityService _grpcRequestUtilityService;
        private readonly IMainAppInfoService _mainAppInfoService;

        public GrpcRequestTrayWrapper(IGrpcRequestUtilityService grpcRequestUtilityService,
                                      IMainAppInfoService mainAppInfoService) {
            _grpcRequestUtilityService = grpcRequestUtilityService;
            _mainAppInfoService = mainAppInfoService;
        }

        public void RunInBackground(Func<Task> task, CancellationToken token = new CancellationToken()) {
            if (!_mainAppInfoService.IsAppMutexLocked()) {
                return;
            }

            _grpcRequestUtilityService.RunInBackground(task, token);
        }

        public void RunInBackground<T1>(Func<T1, Task> task, T1 param1, CancellationToken token = new CancellationToken()) {
            if (!_mainAppInfoService.IsAppMutexLocked()) {
                return;
            }

            _grpcRequestUtilityService.RunInBackground(task, param1, token);
        }
    }
}
