/*
 * Abstracts an awaitable wait of a given duration, used as a retry delay.
 */
namespace EvriLix.Shared.Services;

internal interface IRetryDelay
{
    Task Wait(TimeSpan duration);
}
