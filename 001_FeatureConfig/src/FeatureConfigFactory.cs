/*
 * Holds the shared dependencies and creates one FeatureConfig per config name. Each instance
 * builds its own cache provider, while the JSON provider, repository, validator, logger,
 * environment and settings are the same objects for every instance.
 */
using FeatureConfig.Abstractions;
using FeatureConfig.Core.Interfaces;
using FeatureConfig.Core.Interfaces.Internal;
using FeatureConfig.Core.Model;
using NLog;

namespace FeatureConfig
{
    public class FeatureConfigFactory : IFeatureConfigFactory
    {
        private readonly IJsonProvider _jsonProvider;
        private readonly IJsonRepository _repository;
        private readonly ICustomValidator _customValidator;
        private readonly ILogger _logger;
        private readonly AppEnvironment _environment;
        private readonly ConfigSettings _settings;
        public FeatureConfigFactory(
            IJsonProvider jsonProvider,
            IJsonRepository repository,
            ICustomValidator customValidator,
            ILogger logger,
            AppEnvironment environment,
            ConfigSettings settings)
        {
            _jsonProvider = jsonProvider;
            _repository = repository;
            _customValidator = customValidator;
            _logger = logger;
            _environment = environment;
            _settings = settings;
        }

        /// <summary>
        /// No instance is cached, so two calls with the same name give two independent objects,
        /// each with its own cache provider. configName becomes the jsonId.
        /// </summary>
        public IFeatureConfig Create(string configName)
        {
            return new FeatureConfig(_jsonProvider, _repository, _logger, _customValidator, _environment, _settings, configName);
        }
    }
}
