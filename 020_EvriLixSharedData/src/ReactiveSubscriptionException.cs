/*
 * Wraps a cause under the fixed message "Subscription exception".
 */
using System;

namespace EvriLix.Shared.Data;

public class ReactiveSubscriptionException : Exception
{
    public ReactiveSubscriptionException(Exception innerException)
        : base("Subscription exception", innerException)
    {
    }
}
