using System;

namespace EvriLix.Services.GlobalMessengerService;

/// <summary>
/// Carries a message posted through IGlobalMessengerService.
/// </summary>
public class GlobalMessageEventArgs : EventArgs
{
  public GlobalMessageEventArgs(object message)
  {
    Message = message;
  }

  public object Message { get; }
}
