/*
 * Declares read-only local and UTC current time, so the clock comes through an interface.
 */
using System;

namespace EvriLix.Core.Wrappers.Interface
{
    public interface IDateTimeProvider
    {
        DateTime Now { get; }
        DateTime UtcNow { get; }
    }
}
