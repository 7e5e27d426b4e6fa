/*
 * Supplies the current UTC time behind IDateTimeProvider, reading DateTimeOffset.UtcNow on each
 * access.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared.Services;

internal class DateTimeProvider : IDateTimeProvider
{
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}
