/*
 * Classifies and reshapes exceptions. It walks the chain of inner exceptions, and it tests for
 * unauthorized HTTP responses, sharing or lock violations and cancellation. It unwraps
 * single-exception aggregates and controls which stack trace an exception carries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Core;

public static class ExceptionHelper
{
    private const int ERROR_SHARING_VIOLATION = 0x20;
    private const int ERROR_LOCK_VIOLATION = 0x21;
    private const int HRESULT_OPERATION_CANCELLED_BY_THE_USER = unchecked((int)0x800704C7);

    /// <summary>
    /// Yields lazily: first the exception itself, then each InnerException in turn. A null start
    /// yields nothing.
    /// </summary>
    public static IEnumerable<Exception> GetInnerExceptions(this Exception? exception)
    {
        var ex = exception;
        while (ex != null)
        {
            yield return ex;
            ex = ex.InnerException;
        }
    }

    public static bool IsUnauthorizedException(this Exception ex)
    {
        return ex is HttpRequestException { StatusCode: System.Net.HttpStatusCode.Unauthorized };
    }

    /// <summary>
    /// Only an aggregate with exactly one inner exception is unwrapped; any other exception,
    /// including an aggregate of several, is returned unchanged.
    /// </summary>
    public static Exception UnwrapAggregateException(Exception ex)
    {
        return ex is AggregateException ae && ae.InnerExceptions?.Count == 1 ? ProcessAggregateException(ae) : ex;
    }

    private static Exception ProcessAggregateException(AggregateException ae)
    {
        var flattenedException = ae.Flatten();
        // Flattening can expose several exceptions, for example when the single inner is an
        // aggregate of two; in that case the flattened aggregate is returned.
        return flattenedException.InnerExceptions.Count > 1 ? flattenedException : flattenedException.InnerException!;
    }

    public static bool IsSharingViolation(this Win32Exception ex)
    {
        var code = ex.NativeErrorCode;
        return code is ERROR_SHARING_VIOLATION or ERROR_LOCK_VIOLATION;
    }

    public static bool IsCancellationException(this Exception ex, CancellationToken cancellationToken)
    {
        bool isHResult = ex is RalveRiaOperationCanceledException
                         || ex is PlatformException { IsCancellation: true }
                         || ex?.HResult == HRESULT_OPERATION_CANCELLED_BY_THE_USER;
        if (isHResult)
        {
            return true;
        }

        // When no custom type, platform flag or HResult matches, an OperationCanceledException
        // counts only if it carries this same token, so cancellation from another source is not
        // treated as cancellation here.
        return ex is OperationCanceledException oce
               && oce.CancellationToken == cancellationToken;
    }

    /// <summary>
    /// Unlike the overload above, any OperationCanceledException counts, whatever its token.
    /// </summary>
    public static bool IsCancellationException(this Exception ex)
    {
        return ex is RalveRiaOperationCanceledException
               || ex is PlatformException { IsCancellation: true }
               || ex is OperationCanceledException
               || ex?.HResult == HRESULT_OPERATION_CANCELLED_BY_THE_USER;
    }

    /// <summary>
    /// Creates the exception from the given constructor arguments (none, or the message or path and the inner exception)
    /// with the stack trace of a throw here in place of an empty one.
    /// </summary>
    public static T CreateWithEmptyStackTrace<T>(string? path = null, Exception? inner = null) where T : Exception
    {
        // With both arguments null the parameterless constructor is used; otherwise T needs a
        // constructor taking a string and an Exception.
        var exception = path is null && inner is null
            ? Activator.CreateInstance<T>()
            : (T)Activator.CreateInstance(typeof(T), path, inner)!;
        return (T)exception.RethrowWithEmptyCallstack();
    }

    public static Exception RethrowWithEmptyCallstack(this Exception exception)
    {
        try
        {
            // Throwing and catching gives the exception a stack trace holding just this one frame
            // in place of none.
            throw exception;
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    public static Exception RethrowWithFullCallstack(this Exception exception)
    {
        // Records the caller's current stack without throwing; an exception that was already
        // thrown makes this call throw.
        ExceptionDispatchInfo.SetCurrentStackTrace(exception);
        return exception;
    }
}
