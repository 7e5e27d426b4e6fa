/*
 * Fluent builder that collects the dependencies for FeatureConfigFactory. It starts with an
 * in-memory repository, DefaultCustomValidator and a 15-minute refresh; a file provider and an app
 * environment must be supplied before Build. Call order matters. WithFileBackedCache reads the
 * logger at call time. WithLocallyChangeableFileProvider reads the provider, repository and logger
 * at call time, so it should follow WithFileProvider, the cache choice and the logger. A later
 * cache change is not seen by the JSON provider it built.
 */
using FeatureConfig.Abstractions;
using FeatureConfig.Helpers;
using FeatureConfig.Core.Interfaces;
using FeatureConfig.Core.Interfaces.Internal;
using FeatureConfig.Core.Model;
using FeatureConfig.JsonProviders;
using FeatureConfig.Providers;
using FeatureConfig.Repository;
using FeatureConfig.Validators;
using NLog;
using System;

namespace FeatureConfig
{
    public class FeatureConfigFactoryBuilder
    {
        private IFileProvider? _provider;
        private ILogger? _logger;
        /// <summary>
        /// Default cache; any With...Cache call replaces it.
        /// </summary>
        private IJsonRepository? _repository = new InMemoryJsonRepository();
        private ICustomValidator? _customValidator = new DefaultCustomValidator();
        private AppEnvironment? _environment;
        private IJsonProvider? _jsonProvider;

        /// <summary>
        /// WithConfigSettings replaces this whole object, not just single fields.
        /// </summary>
        private ConfigSettings? _settings = new ConfigSettings
        {
            RefreshTimeSpan = TimeSpan.FromMinutes(15)
        };

        public FeatureConfigFactoryBuilder WithFileProvider(IFileProvider provider)
        {
            _provider = provider;
            return this;
        }

        public FeatureConfigFactoryBuilder WithAppEnvironment(string channel, Version appVersion)
        {
            _environment = AppEnvironmentHelper.CreateAppEnvironment(channel, appVersion);
            return this;
        }

        public FeatureConfigFactoryBuilder WithMelranexVpnAppEnvironment(IMelranexVpnAppMetadata metadata)
        {
            return WithAppEnvironment(metadata.ChannelName(), metadata.AppVersion());
        }

        public FeatureConfigFactoryBuilder WithInMemoryCache()
        {
            _repository = new InMemoryJsonRepository();
            return this;
        }

        public FeatureConfigFactoryBuilder WithFileBackedCache(string folder)
        {
            // _logger is read now, so it is null unless a logger was set earlier.
            _repository = new FileSystemJsonRepository(folder, _logger);
            return this;
        }

        public FeatureConfigFactoryBuilder WithCustomCache(IJsonRepository repository)
        {
            _repository = repository;
            return this;
        }

        public FeatureConfigFactoryBuilder WithConfigSettings(ConfigSettings settings)
        {
            _settings = settings;
            return this;
        }

        /// <summary>
        /// Replaces the current validator; only one custom validator is kept.
        /// </summary>
        public FeatureConfigFactoryBuilder WithAdditionalValidator(ICustomValidator customValidator)
        {
            _customValidator = customValidator;
            return this;
        }

        public FeatureConfigFactoryBuilder WithLocallyChangeableFileProvider()
        {
            // Throws at once if WithFileProvider has not been called yet.
            var p = _provider ?? throw new InvalidOperationException("provider must be set before this");
            var r = _repository ?? throw new InvalidOperationException("repository must be set before this");

            // Wraps a plain JsonProvider together with the repository current at this moment.
            _jsonProvider = new LocallyChangeableJsonProvider(new JsonProvider(p, _logger), r);
            return this;
        }

        public FeatureConfigFactoryBuilder WithNLogLogger(ILogger logger)
        {
            _logger = logger;
            return this;
        }

        /// <summary>
        /// Like WithNLogLogger, with a logger that writes to the given factory's loggers.
        /// </summary>
        public FeatureConfigFactoryBuilder WithLogger(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            return WithNLogLogger(LoggerFactoryAdapter.CreateLogger(loggerFactory));
        }

        public IFeatureConfigFactory Build()
        {
            // The logger and the custom validator are not checked; a null logger is allowed, since
            // FeatureConfig guards its log calls with ?.
            if (_provider == null || _repository == null || _environment == null || _settings == null)
            {
                // The message does not say which requirement is missing.
                throw new ArgumentException($"not all requirements are filled");
            }

            // Without WithLocallyChangeableFileProvider, a plain JsonProvider is built with the
            // logger current at Build time.
            var jsonProvider = _jsonProvider ?? new JsonProvider(_provider, _logger);
            return new FeatureConfigFactory(jsonProvider, _repository, _customValidator, _logger, _environment, _settings);
        }
    }
}
