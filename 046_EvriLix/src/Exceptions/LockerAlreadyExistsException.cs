/*
 * Memberless exception signalling that a locker already exists.
 */
using System;

namespace EvriLix.Exceptions
{
    public class LockerAlreadyExistsException : Exception { }
}
