using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Migration.Helpers
{
    /// <summary>
    /// Helper for synchronizing code that normally deals with callbacks.
    /// e.g. when handling notification messages.
    ///
    /// Used like:
    /// private async Task DownloadLocker(Locker locker)
    /// {
    ///     await new AsyncOperationFromCallback&lt;Result&lt;Locker&gt;&gt;(ProcessCallback, "Downloading locker failed.").RunAsAsync();
    ///     
    ///     async Task ProcessCallback(Action&lt;Result&lt;Locker&gt;&gt; callback) 
    ///     {
    ///         await _mediator.Publish(new QueueSyncLockerWithCallback(locker, callback));
    ///     }
    /// }
    /// </summary>
    internal class AsyncOperationFromCallback<T> where T : Result
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        
        private readonly Func<Action<T>, Task> _operationWithCallback;
        private readonly string _errorMessage;
        
        private Waiter _waiter;

        public AsyncOperationFromCallback(Func<Action<T>, Task> operationWithCallback, string errorMessage)
        {
            _operationWithCallback = operationWithCallback;
            _errorMessage = errorMessage;
        }

        /// <summary>
        /// The waiter is started before the operation is published so a callback that fires during
        /// publish still finds it.
        /// </summary>
        public async Task RunAsAsync()
        {
            _waiter = Waiter.Start();
            await _operationWithCallback(ProcessResult);
            // Completes only when the callback arrives; if it is never invoked this await never
            // returns.
            await _waiter.Task;
        }

        /// <summary>
        /// A failed result faults the awaited task with the result's error text, so RunAsAsync
        /// throws; a null error message only suppresses logging.
        /// </summary>
        private void ProcessResult(T result)
        {
            if (!result.Success)
            {
                if (_errorMessage != null)
                {
                    _logger.Error(_errorMessage);
                }

                _waiter.Fail(new Exception(result.Error));
                return;
            }
            
            _waiter.Complete();
        }
    }
}
