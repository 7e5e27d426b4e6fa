using ralveria;
using static EvriLix.V4.Mapping;

namespace EvriLix.V4;

public static class ResultExtensions
{
    /// <summary>
    /// Turns a failed Result into the matching RalveRiaException. A successful result is left alone
    /// and its value is not read.
    /// </summary>
    public static void EnsureSuccess<T>(this Result<T> result)
    {
        if (!result.IsSuccessful)
        {
            throw RalveRiaExceptionFactory.CreateException(result.GetError());
        }
    }
}
