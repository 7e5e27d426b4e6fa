/*
 * Parameterless exception carrying no message; callers catch it by type.
 */
using System;

namespace EvriLix.Shared.Data;

public class UserIsNotSetException : Exception
{
    public UserIsNotSetException() { }
}
