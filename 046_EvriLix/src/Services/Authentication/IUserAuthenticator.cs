/*
 * Exposes an Unauthenticated event that carries UserEventArgs to subscribers.
 */
using System;
using EvriLix.Core.UserSession;

namespace EvriLix.Services.Authentication;

public interface IUserAuthenticator
{
  event EventHandler<UserEventArgs> Unauthenticated;
}
