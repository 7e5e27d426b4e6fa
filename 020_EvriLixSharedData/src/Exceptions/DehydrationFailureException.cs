namespace EvriLix.Shared.Data.Exceptions;

/// <summary>
/// Throws when there's an attempt to dehydrate a placeholder and it's not possible. This typically indicates
/// a serious issue with the state of the user's device, hydration can only be done locally by the filter provider.
/// </summary>
public class DehydrationFailureException : Exception
{
    /// <summary>
    /// Keeps the underlying error for diagnosis of the failed dehydration.
    /// </summary>
    public DehydrationFailureException(string message, Exception ex)
        : base(message, ex) { }

    public DehydrationFailureException(string message)
        : base(message) { }
}
