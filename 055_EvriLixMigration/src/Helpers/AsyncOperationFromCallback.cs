/*
 * Wraps an operation that reports a locker result through a callback so callers can await it.
 * RunAsAsync starts a waiter and hands ProcessResult to the operation as its callback. It then
 * awaits the waiter, which ProcessResult fails on an unsuccessful result and completes otherwise.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Migration.Helpers
{
    internal class AsyncOperationFromCallback
    {
        private readonly Func<Action<Result<Locker>>, Task> _operationWithCallback;
        private readonly string? _errorMessage;
        private Waiter? _waiter;

        public AsyncOperationFromCallback(Func<Action<Result<Locker>>, Task> operationWithCallback, string? errorMessage)
        {
            _operationWithCallback = operationWithCallback;
            _errorMessage = errorMessage;
        }

        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public async Task RunAsAsync()
        {
            _waiter = Waiter.Start();
            await _operationWithCallback(ProcessResult);
            // Awaiting the operation alone is not enough, because the callback can fire later;
            // this await lasts until ProcessResult has run.
            await _waiter.Task;
        }

        private void ProcessResult(Result<Locker> result)
        {
            if (!result.Success)
            {
                if (_errorMessage != null) _logger.Error(_errorMessage);
                _waiter?.Fail(new Exception(result.Error));
                return;
            }

            _waiter?.Complete();
        }
    }
}
