/*
 * Exception without a message or data; only its type distinguishes it.
 */
using System;

namespace EvriLix.Shared.Data;

public class UserKeyPairLockedException : Exception
{
    public UserKeyPairLockedException() { }
}
