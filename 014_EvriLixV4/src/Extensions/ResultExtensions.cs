/*
 * Throws an exception built from a failed Result's error, and does nothing on success.
 */
using ralveria;

namespace EvriLix.V4.Extensions;

public static class ResultExtensions {
    public static void EnsureSuccess<T>(this Result<T> result) {
        if (!result.IsSuccessful) {
            throw RalveRiaExceptionFactory.CreateException(result.GetError()!);
        }
    }
}
