/*
 * Holds the shared state of the Cloud Filter callback adapter: one R3 subject for each callback
 * kind it publishes, plus the services its handlers need. The handler methods in the other part of
 * this partial class check each native callback and push accepted ones into the matching subject.
 * Each subject is exposed only as an observable. The injected services open file handles, revert
 * placeholders, read the migration lock, log, and report exceptions.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using Windows.Win32.Storage.CloudFilters;

namespace EvriLix.CloudFilter
{
    /// <summary>
    /// Adapter implementing ICallbacksSource for CloudFilter API v4.
    /// Manages callback subjects and provides observables for Cloud Filter callbacks.
    /// </summary>
    internal partial class CallbackAdapter : ICallbacksSource
    {
        /// <summary>
        /// Handlers call OnNext on these subjects from inside the native callback, so subscribers
        /// run before the handler returns.
        /// </summary>
        private readonly Subject<CallbackData<FetchDataCallbackParameters>> _fetchDataSubject = new();
        private readonly Subject<CallbackData> _cancelFetchDataSubject = new();
        private readonly Subject<CallbackData> _dehydrateSubject = new();
        private readonly Subject<CallbackData> _fileOpenSubject = new();
        private readonly Subject<CallbackData<CloseCompletionCallbackParameters>> _fileCloseSubject = new();
        private readonly Subject<CallbackData<DeleteCallbackParameters>> _deleteSubject = new();
        private readonly Subject<CallbackData> _deleteCompletionSubject = new();
        private readonly Subject<CallbackData<RenameCallbackParameters>> _renameSubject = new();
        private readonly Subject<CallbackData<RenameCompletionCallbackParameters>> _renameCompletionSubject = new();
        private readonly Subject<CallbackData<ValidateDataCallbackParameters>> _validateDataSubject = new();

        /// <summary>
        /// Used only when reverting a broken placeholder: the path provider opens the handle and
        /// this API reverts it.
        /// </summary>
        private readonly ICloudFilterApiV4 _cloudFilterApi;
        private readonly ISyncRootPathProvider _pathProvider;
        private readonly IMigrationSyncRootLock _migrationSyncRootLock;
        private readonly Microsoft.Extensions.Logging.ILogger<CallbackAdapter> _logger;
        private readonly IExceptionHandler<CallbackAdapter> _exceptionHandler;

        public CallbackAdapter(
            ICloudFilterApiV4 cloudFilterApi,
            ISyncRootPathProvider pathProvider,
            IMigrationSyncRootLock migrationSyncRootLock,
            Microsoft.Extensions.Logging.ILogger<CallbackAdapter> logger,
            IExceptionHandler<CallbackAdapter> exceptionHandler)
        {
            _cloudFilterApi = cloudFilterApi;
            _pathProvider = pathProvider;
            _migrationSyncRootLock = migrationSyncRootLock;
            _logger = logger;
            _exceptionHandler = exceptionHandler;
        }
    }
}
