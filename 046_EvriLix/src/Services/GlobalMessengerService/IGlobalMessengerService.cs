/*
 * Posts messages, optionally with a sender, and exposes GlobalMessagePosted; it is marked obsolete
 * in favor of IEventAggregator.
 */
using System;

namespace EvriLix.Services.GlobalMessengerService;

[Obsolete("Deprecated: use IEventAggregator instead.")]
public interface IGlobalMessengerService
{
  void PostGlobalMessage(object message);

  void PostGlobalMessage(object sender, object message);

  event EventHandler<GlobalMessageEventArgs> GlobalMessagePosted;
}
