/*
 * Classifies and reshapes exceptions: it walks an exception's inner chain, recognises unauthorized
 * HTTP responses, Win32 sharing or lock violations and several forms of cancellation, and unwraps
 * single-item aggregates. Two helpers reset stack traces, one by throwing and catching, the other
 * by recording the current stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Net.Http;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Core.Extensions.Exceptions;

public static class ExceptionHelper
{
    // Win32 error codes
    private const int ERROR_SHARING_VIOLATION = 32;
    private const int ERROR_LOCK_VIOLATION = 33;
    /// <summary>
    /// Win32 ERROR_CLOUD_FILE_REQUEST_CANCELED (398) wrapped as an HRESULT.
    /// </summary>
    private const int HRESULT_OPERATION_CANCELLED_BY_THE_USER = unchecked((int)0x8007018E); // -2147024498

    /// <summary>
    /// Yields the exception itself first, then each InnerException in turn; a null argument yields
    /// nothing.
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
        return ex is HttpRequestException { StatusCode: HttpStatusCode.Unauthorized };
    }

    public static bool IsSharingViolation(this Win32Exception ex)
    {
        return ex.NativeErrorCode is ERROR_SHARING_VIOLATION or ERROR_LOCK_VIOLATION;
    }

    /// <summary>
    /// Only an aggregate with exactly one inner exception is unwrapped; everything else is returned
    /// as is.
    /// </summary>
    public static Exception UnwrapAggregateException(Exception ex) =>
        ex is AggregateException { InnerExceptions.Count: 1 } ae ? ProcessAggregateException(ae) : ex;

    private static Exception ProcessAggregateException(AggregateException ae)
    {
        var flattenedException = ae.Flatten();

        // A single inner aggregate of several exceptions flattens to more than one, so the
        // flattened aggregate is returned instead.
        if (flattenedException.InnerExceptions.Count <= 1)
            return flattenedException.InnerException!;

        return flattenedException;
    }

    public static bool IsCancellationException(this Exception ex, CancellationToken cancellationToken)
    {
        // An OperationCanceledException counts only when it carries the given token; the other
        // forms count regardless of token.
        if (ex is RalveRiaOperationCanceledException or PlatformException { IsCancellation: true }
            || ex?.HResult == HRESULT_OPERATION_CANCELLED_BY_THE_USER
            || ex is OperationCanceledException oce && oce.CancellationToken == cancellationToken)
        {
            return true;
        }

        return false;
    }

    public static bool IsCancellationException(this Exception ex)
    {
        if (ex is RalveRiaOperationCanceledException or PlatformException { IsCancellation: true }
            || ex is OperationCanceledException
            || ex?.HResult == HRESULT_OPERATION_CANCELLED_BY_THE_USER)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Throwing and catching resets the stack trace to this throw site, and the same instance comes
    /// back for the caller to throw.
    /// </summary>
    public static Exception RethrowWithEmptyCallstack(this Exception exception)
    {
        try
        {
            throw exception;
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    /// <summary>
    /// SetCurrentStackTrace rejects exceptions that have already been thrown, so this suits only
    /// freshly created ones.
    /// </summary>
    public static Exception RethrowWithFullCallstack(this Exception exception)
    {
        ExceptionDispatchInfo.SetCurrentStackTrace(exception);
        return exception;
    }
}
