/*
 * Turns a native ErrorInfo into a Result: a null ErrorInfo or one with Code 0 counts as success,
 * and any other code counts as failure carrying its message and code.
 */
using EvriLix.Core.Functional;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Cloud.RalveRia.Utils
{
    static class ErrorInfoExtensions
    {
        public static bool IsErrorState(this ralveria_bridge.ErrorInfo errorInfo)
        {
            // Every ToResult overload uses this same test to choose failure.
            return errorInfo != null && errorInfo.Code != 0;
        }

        public static Result ToResult(this ralveria_bridge.ErrorInfo errorInfo)
        {
            if (errorInfo != null && errorInfo.Code != 0)
            {
                return Result.Fail(errorInfo.Message, errorInfo.Code);
            }
            else
            {
                return Result.Ok();
            }
        }

        public static Result<T> ToResult<T>(this ralveria_bridge.ErrorInfo errorInfo)
        {
            if (errorInfo != null && errorInfo.Code != 0)
            {
                return Result.Fail<T>(errorInfo.Message, errorInfo.Code);
            }
            else
            {
                // Success here carries no value; use the overload that takes a value to return
                // one.
                return Result.Ok<T>();
            }
        }

        public static Result<T> ToResult<T>(this ralveria_bridge.ErrorInfo errorInfo, T value)
        {
            if (errorInfo != null && errorInfo.Code != 0)
            {
                // The value is handed to Result.Fail as well, not only to Result.Ok.
                return Result.Fail(errorInfo.Message, errorInfo.Code, value);
            }
            else
            {
                return Result.Ok(value);
            }
        }
    }
}
