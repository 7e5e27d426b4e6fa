using System;
using System.Threading.Tasks;

namespace EvriLix.Core.Functional.Helpers
{
    /// <summary>
    /// Runs a call and hands an exception to the failure action instead of throwing it; a call with a
    /// result then gives back the failure result.
    /// </summary>
    public static class MethodHelper
    {
        public static async Task Execute(Func<Task> func, Action<System.Exception> failureAction)
        {
            try
            {
                await func();
            }
            catch (System.Exception ex)
            {
                failureAction(ex);
            }
        }

        public static TResult Execute<TResult>(Func<TResult> func, TResult failureResult, Action<System.Exception> failureAction)
        {
            try
            {
                return func();
            }
            catch (System.Exception ex)
            {
                failureAction(ex);
                return failureResult;
            }
        }

        public static TResult Execute<T1, TResult>(Func<T1, TResult> func, T1 param1, TResult failureResult, Action<System.Exception> failureAction)
            => Execute(() => func(param1), failureResult, failureAction);

        public static TResult Execute<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> func, T1 param1, T2 param2, T3 param3, TResult failureResult, Action<System.Exception> failureAction)
            => Execute(() => func(param1, param2, param3), failureResult, failureAction);

        public static TResult Execute<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> func, T1 param1, T2 param2, T3 param3, T4 param4, TResult failureResult, Action<System.Exception> failureAction)
            => Execute(() => func(param1, param2, param3, param4), failureResult, failureAction);

        public static TResult Execute<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, TResult> func, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, TResult failureResult, Action<System.Exception> failureAction)
            => Execute(() => func(param1, param2, param3, param4, param5), failureResult, failureAction);

        public static TResult Execute<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, TResult> func, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, TResult failureResult, Action<System.Exception> failureAction)
            => Execute(() => func(param1, param2, param3, param4, param5, param6, param7, param8), failureResult, failureAction);

        public static TResult Execute<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResult> func, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, TResult failureResult, Action<System.Exception> failureAction)
            => Execute(() => func(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11), failureResult, failureAction);
    }
}
