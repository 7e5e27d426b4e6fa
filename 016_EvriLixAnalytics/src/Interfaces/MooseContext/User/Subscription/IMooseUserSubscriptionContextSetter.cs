namespace EvriLix.Analytics.Interfaces.MooseContext.User.Subscription
{
    /// <summary>
    /// Sets the user's subscription part of the analytics context.
    /// </summary>
    public interface IMooseUserSubscriptionContextSetter
    {
    }
}
