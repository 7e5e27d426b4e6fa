/*
 * Turns an operation that reports a Result through a callback into an awaitable Task. RunAsAsync
 * starts a Waiter and passes ProcessResult as the callback. It awaits the operation's own Task,
 * then the Waiter, which ProcessResult completes or fails depending on Result.Success.
 */
using EvriLix.Core.Functional;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using System;
using System.Threading.Tasks;

namespace EvriLix.Core.Helpers
{
    public class AsyncOperationFromCallback<T> where T : Result
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        private readonly Func<Action<T>, Task> _operationWithCallback;
        private readonly string _errorMessage;

        private Waiter _waiter;

        //This wrapper runs a callback based operation and waits for the result as an async/await operation
        public AsyncOperationFromCallback(Func<Action<T>, Task> operationWithCallback, string errorMessage)
        {
            _operationWithCallback = operationWithCallback;
            _errorMessage = errorMessage;
        }

        //without error message callback
        public AsyncOperationFromCallback(Func<Action<T>, Task> operationWithCallback)
        {
            _operationWithCallback = operationWithCallback;
        }

        public async Task RunAsAsync()
        {
            // The Waiter has to exist before the operation starts, because the callback may fire
            // while the operation's Task is still pending. Each call replaces the stored Waiter.
            _waiter = Waiter.Start();
            await _operationWithCallback(ProcessResult);
            await _waiter.Task;
        }

        private void ProcessResult(T result)
        {
            if (!result.Success)
            {
                if (_errorMessage != null)
                {
                    _logger.Error(_errorMessage, null);
                }

                // A failed result faults the awaited Task with an Exception carrying result.Error,
                // after the optional message is logged.
                _waiter.Fail(new System.Exception(result.Error));
            }
            else
            {
                _waiter.Complete();
            }
        }
    }
}
