/*
 * Builds a rented handle holder for a path. Each holder gets the shared file wrapper, sync root
 * provider and logger, plus the caller's dispose callback.
 */
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Utility.Handles;

namespace EvriLix.JobsModule.Services
{
    internal class HandleHolderFactory : IHandleHolderFactory
    {
        private readonly IFileOperationWrapper _fileOperationWrapper;
        private readonly ISyncRootPathProvider _syncRootPathProvider;
        private readonly ILogger<RentedHandleHolderImpl> _logger;

        public HandleHolderFactory(
            IFileOperationWrapper fileOperationWrapper,
            ISyncRootPathProvider syncRootPathProvider,
            ILogger<RentedHandleHolderImpl> logger)
        {
            _fileOperationWrapper = fileOperationWrapper;
            _syncRootPathProvider = syncRootPathProvider;
            _logger = logger;
        }

        /// <summary>
        /// A new holder is created on every call. The logger is typed to the implementation class,
        /// so the holders log under that category.
        /// </summary>
        public RentedHandleHolder CreateHandleHolder(string path, Action<RentedHandleHolder> disposeAction)
        {
            return new RentedHandleHolderImpl(_fileOperationWrapper, _syncRootPathProvider, _logger, disposeAction, path);
        }
    }
}
