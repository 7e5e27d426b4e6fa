/*
 * Small helpers: one runs a callback on a WPF dispatcher's thread and is synchronous either way;
 * the other wraps any value in a task that is already completed.
 */
using System.Threading.Tasks;
using System.Windows.Threading;

namespace EvriLix.Application.Utils
{
    internal static class Extensions
    {
        public static void InvokeIfNeeded(this Dispatcher dispatcher, System.Action callback)
        {
            // Off the dispatcher thread, Invoke blocks the caller until the callback has run.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(callback);
                return;
            }

            callback.Invoke();
        }

        public static Task<T> AsTask<T>(this T o)
        {
            return Task.FromResult(o);
        }
    }
}
