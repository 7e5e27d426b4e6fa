using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.V4;

/// <summary>
/// Base for core-calling classes. It picks the core environment and retries once after a token
/// refresh.
/// </summary>
internal abstract class RalveRiaWrapper
{
    protected readonly ITokenRenewService TokenRenewService;

    protected RalveRiaWrapper(ITokenRenewService tokenRenewService)
    {
        TokenRenewService = tokenRenewService;
    }

    protected static ralveria.Environment GetEnvironment()
    {
        // QA (the core's Staging) is used only when IsDebug is set and the override is not "Production". Otherwise it
        // is always Production.
        return EvriLix.Shared.Default.IsDebug &&
                EvriLix.Shared.Default.ConfigOverrides.CoreEnvironment != "Production"
                ? ralveria.Environment.Staging
                : ralveria.Environment.Production;
    }

    /// <summary>
    /// Executes an operation (or a group of operations) that can throw Unauthorized exception.
    /// The operation will be repeated after we try to refresh the token.
    /// </summary>
    protected async Task<T> WithTokenRefresh<T>(Func<Task<T>> action)
    {
        // The action may run twice, so it must be safe to repeat. Renewal ignores cancellation. A
        // second UnauthorizedException from the retry reaches the caller.
        try
        {
            return await action().ConfigureAwait(false);
        }
        catch (UnauthorizedException)
        {
            // In case of unauthorized exception, we try to refresh the token
            // If it fails, we rethrow the exception
            if (!await TokenRenewService.TryRenewToken(CancellationToken.None).ConfigureAwait(false))
                throw;
            
            return await action().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Executes an operation (or a group of operations) that can throw Unauthorized exception.
    /// The operation will be repeated after we try to refresh the token.
    /// </summary>
    protected async Task WithTokenRefresh(Func<Task> action)
    {
        try
        {
            await action().ConfigureAwait(false);
        }
        catch (UnauthorizedException)
        {
            // In case of unauthorized exception, we try to refresh the token
            // If it fails, we rethrow the exception
            if (!await TokenRenewService.TryRenewToken(CancellationToken.None).ConfigureAwait(false))
                throw;
            
            await action().ConfigureAwait(false);
        }
    }
    
    
    /// <summary>
    /// Executes an operation (or a group of operations) that can throw Unauthorized exception.
    /// The operation will be repeated after we try to refresh the token.
    /// </summary>
    protected async Task<T> WithTokenRefresh<T>(Func<T> action)
    {
        // The action runs synchronously on the calling thread. Only renewal awaits anything.
        try
        {
            return action();
        }
        catch (UnauthorizedException)
        {
            // In case of unauthorized exception, we try to refresh the token
            // If it fails, we rethrow the exception
            if (!await TokenRenewService.TryRenewToken(CancellationToken.None).ConfigureAwait(false))
                throw;
            
            return action();
        }
    }
}
