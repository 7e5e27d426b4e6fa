/*
 * Push stacks an async job and starts a drain loop unless one is already active. The loop pops the
 * newest job, discards everything older, awaits it, and repeats until the stack is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace EvriLix.Core.TaskRunner
{
    /// <summary>
    /// Run only last posted task.
    /// </summary>
    public class LastTaskRunner
    {
        private readonly ConcurrentStack<Func<Task>> _queue = new ConcurrentStack<Func<Task>>();
        private bool _isQueueRunning;

        public void Push(Func<Task> task)
        {
            _queue.Push(task);

            // The returned task is not awaited, so Push returns once the job first yields.
            RunSwitchQueue();
        }

        private async Task RunSwitchQueue()
        {
            if (_isQueueRunning)
            {
                return;
            }

            try
            {
                _isQueueRunning = true;

                while (_queue.TryPop(out Func<Task> task))
                {
                    // For example, pushes B and C while A runs leave only C to run next.
                    _queue.Clear();

                    if (task != null)
                    {
                        await task();
                    }
                }
            }
            catch (System.Exception)
            {
                // Any unhandled error may occur and asserts debugger, so simply ignore it.
            }
            finally
            {
                // Resetting in finally lets the next Push start a new loop after a job throws.
                // Jobs stacked at that moment wait for that Push, which runs only the newest.
                _isQueueRunning = false;
            }
        }

        public void Clear() => _queue?.Clear();
    }
}
