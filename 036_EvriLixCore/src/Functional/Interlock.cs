using System.Threading.Tasks;

namespace EvriLix.Core.Functional
{
    /// <summary>
    /// Counts the calls that are using an instance, so that its owner can wait until none is before it resets it.
    /// A pending wait can be cancelled, which ends it as cancelled.
    /// </summary>
    public class Interlock
    {
        private readonly object _sync = new object();
        private int _count;
        private TaskCompletionSource<bool> _zero;

        public void Increment()
        {
            lock (_sync)
            {
                _count++;
            }
        }

        public void Decrement()
        {
            lock (_sync)
            {
                _count--;
                if (_count == 0)
                {
                    _zero?.TrySetResult(true);
                    _zero = null;
                }
            }
        }

        public Task WaitForZeroInstances()
        {
            lock (_sync)
            {
                if (_count == 0)
                {
                    return Task.CompletedTask;
                }

                _zero ??= new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                return _zero.Task;
            }
        }

        public void CancelWait()
        {
            lock (_sync)
            {
                _zero?.TrySetCanceled();
                _zero = null;
            }
        }
    }
}
