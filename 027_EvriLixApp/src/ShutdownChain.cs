/*
 * Tears the sync stack down in a fixed order: sync engine, pending jobs, event receiver
 * subscription, the session when the journal is unlocked, and finally the sync root connection.
 * Each step is awaited before the next begins.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;

namespace EvriLix.App;

internal class ShutdownChain
{
    private readonly IRalveRiaSessionManager _sessionManager;
    private readonly ISyncProviderStateService _syncProviderStateService;
    private readonly ISyncEngineManager _syncEngineManager;
    private readonly IRalveRiaJournalInfo _journalInfo;
    private readonly ISyncRootManager _syncRootManager;
    private readonly ILogger<ShutdownChain> _logger;
    private readonly IExceptionHandler<ShutdownChain> _exceptionHandler;

    public ShutdownChain(
        IRalveRiaSessionManager sessionManager,
        ISyncProviderStateService syncProviderStateService,
        ISyncEngineManager syncEngineManager,
        IRalveRiaJournalInfo journalInfo,
        ISyncRootManager syncRootManager,
        ILogger<ShutdownChain> logger,
        IExceptionHandler<ShutdownChain> exceptionHandler)
    {
        _sessionManager = sessionManager;
        _syncProviderStateService = syncProviderStateService;
        _syncEngineManager = syncEngineManager;
        _journalInfo = journalInfo;
        _syncRootManager = syncRootManager;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
    }

    /// <summary>
    /// The first exception aborts every later step, including the sync root disconnect, and is
    /// reported as an error instead of being rethrown from here.
    /// </summary>
    public async Task RunAsync()
    {
        try
        {
            // Log exit
            _logger.LogInformation("Starting shutdown chain");

            // Stop sync engine
            _logger.LogInformation("Stopping the sync engine");
            _syncEngineManager.Shutdown();

            // Stop pending jobs
            _logger.LogInformation("Stopping pending jobs");
            // ConfigureAwait(false) lets the later steps continue on a thread-pool thread rather
            // than returning to the caller's context.
            await _syncProviderStateService.Stop().ConfigureAwait(false);

            // Unsubscribe from event receiver
            _logger.LogInformation("Unsubscribing ralveria from event receiver");
            await _sessionManager.UnsubscribeFromEventReceiver().ConfigureAwait(false);

            // Session operations
            if (_journalInfo.IsUnlocked)
            {
                // Disable observing remote
                _logger.LogInformation("Stopping ralveria observing remote");
                // Remote observing is stopped before Close, and both are skipped while the journal
                // is locked; the disconnect below runs either way.
                await _sessionManager.StopObservingRemote().ConfigureAwait(false);

                // Close session
                _logger.LogInformation("Closing ralveria session");
                await _sessionManager.Close().ConfigureAwait(false);
            }

            // Disconnect file sync
            await _syncRootManager.Disconnect().ConfigureAwait(false);

            // Done
            _logger.LogInformation("Shutdown chain finished");
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Failed shutdown chain");
        }
    }
}
