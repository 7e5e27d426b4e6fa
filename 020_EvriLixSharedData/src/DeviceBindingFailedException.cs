/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class DeviceBindingFailedException : Exception
{
    public DeviceBindingFailedException(string message) : base(message)
    {
    }
}
