/*
 * Starts delegates on the thread pool without waiting for them, and logs any exception they throw
 * through the shared logger instead of letting it escape. Only the Action and Func<Task> overloads
 * do the work; every parameterised overload wraps its delegate and arguments in a closure and
 * forwards to one of them. The started task is discarded, so callers cannot observe completion or
 * failure.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Logging.Enums;
using EvriLix.Logging;

namespace EvriLix.Core.Functional
{
    public static class TaskRunner
    {
        public static void Run(Action action, CancellationToken token = default)
        {
            // A null delegate is ignored without logging. The closures built by the overloads
            // below are never null, so this check only covers direct calls.
            if (action == null)
            {
                return;
            }

            // The token only reaches Task.Run, so it can stop the work from starting, but the
            // running delegate never sees it. An already cancelled token means the delegate never
            // runs and nothing is logged.
            _ = Task.Run(()
                =>
            {
                try
                {
                    action();
                }
                catch (System.Exception e)
                {
                    MelranexLoggerInitializer.GetInstance().Error("Failed to run action: ", e, MelranexLoggerScope.NL);
                }
            }, token);
        }

        public static void Run(Func<Task> task, CancellationToken token = default)
        {
            if (task == null)
            {
                return;
            }

            _ = Task.Run(async ()
                =>
            {
                try
                {
                    // Awaiting inside the try sends faults of the returned task to the catch, not
                    // only exceptions thrown synchronously by the call.
                    await task();
                }
                catch (System.Exception e)
                {
                    MelranexLoggerInitializer.GetInstance().Error("Failed to run task: ", e, MelranexLoggerScope.NL);
                }
            }, token);
        }

        public static void Run<T>(Func<T, Task> task, T param, CancellationToken token = default)
        {
            Run(() => task(param), token);
        }

        public static void Run<T1, T2>(Func<T1, T2, Task> task, T1 param1, T2 param2, CancellationToken token = default)
        {
            Run(() => task(param1, param2), token);
        }
        public static void Run<T1, T2, T3>(Func<T1, T2, T3, Task> task, T1 param1, T2 param2, T3 param3, CancellationToken token = default)
        {
            Run(() => task(param1, param2, param3), token);
        }
        public static void Run<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Task> task, T1 param1, T2 param2, T3 param3, T4 param4, CancellationToken token = default)
        {
            Run(() => task(param1, param2, param3, param4), token);
        }

        public static void Run<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, Task> task, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, CancellationToken token = default)
        {
            Run(() => task(param1, param2, param3, param4, param5), token);
        }

        /// <summary>
        /// Declared with this, so it can also be called as action.Run(param).
        /// </summary>
        public static void Run<T>(this Action<T> action, T param, CancellationToken token = default)
        {
            Run(() => action(param), token);
        }

        public static void Run<T1, T2>(Action<T1, T2> action, T1 param1, T2 param2, CancellationToken token = default)
        {
            Run(() => action(param1, param2), token);
        }

        public static void Run<T1, T2, T3>(Action<T1, T2, T3> action, T1 param1, T2 param2, T3 param3, CancellationToken token = default)
        {
            Run(() => action(param1, param2, param3), token);
        }

        public static void Run<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, T1 param1, T2 param2, T3 param3, T4 param4, CancellationToken token = default)
        {
            Run(() => action(param1, param2, param3, param4), token);
        }

        public static void Run<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> action, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, CancellationToken token = default)
        {
            Run(() => action(param1, param2, param3, param4, param5), token);
        }
    }
}
