using System;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.GlobalMessengerService;

#pragma warning disable CS0618 // the deprecated messenger that its callers still take
/// <summary>
/// Hands each posted message to the subscribers of GlobalMessagePosted (the shell republishes it
/// on the event aggregator).
/// </summary>
[AppScope(Scope.Singleton, true, AppUsing.Service)]
public class GlobalMessengerService : IGlobalMessengerService
{
  public event EventHandler<GlobalMessageEventArgs> GlobalMessagePosted;

  public void PostGlobalMessage(object message) => PostGlobalMessage(this, message);

  public void PostGlobalMessage(object sender, object message)
    => GlobalMessagePosted?.Invoke(sender, new GlobalMessageEventArgs(message));
}
#pragma warning restore CS0618
