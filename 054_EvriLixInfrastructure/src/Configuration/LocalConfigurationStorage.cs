/*
 * Reads and writes a locker's configuration as JSON in _locker.config inside the given folder.
 * Both methods share one serializer built with ConfigModelResolver, so the file is read with the
 * same mapping it is written with. Errors never escape either method: Read logs and returns a
 * failed result with a read-error message, while Write returns its failure without logging.
 */
using Newtonsoft.Json;
using EvriLix.Core.Functional;
using EvriLix.Core.LockerConfig;
using EvriLix.Data.Config;
using EvriLix.Data.Languages;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using System;

namespace EvriLix.Infrastructure.Configuration
{
    [AppScope(Scope.SingleInstance, true, AppUsing.Infrastructure)]
    public class LocalConfigurationStorage : ILocalConfigurationStorage
    {
        private readonly JsonSerializer _serializer;
        private readonly IMelranexLogger _logger;

        public LocalConfigurationStorage(IMelranexLogger logger)
        {
            _logger = logger;
            _serializer = new JsonSerializer { ContractResolver = new ConfigModelResolver() };
        }

        public Result<Data.Config.Config> Read(string containerPath)
        {
            try
            {
                // FileMode.Open makes a missing file throw, so an absent config comes back as the
                // read-error result.
                using var file = IO.Open(GetPath(containerPath), System.IO.FileMode.Open, System.IO.FileAccess.Read);
                using var stream = new System.IO.StreamReader(file);
                using var reader = new JsonTextReader(stream);
                return Result.Ok(_serializer.Deserialize<Data.Config.Config>(reader));
            }
            catch (Exception ex)
            {
                _logger.Error($"Error while reading locker config for path {containerPath}", ex);
                return Result.Fail<Data.Config.Config>(Strings.LockerConfigReadError);
            }
        }

        public Result Write(string containerPath, Data.Config.Config configuration)
        {
            try
            {
                // The using declarations end with the try block, so flushing and closing the
                // writer, stream and file happen before the catch, and any failure there is still
                // caught.
                using var file = IO.Create(GetPath(containerPath));
                using var stream = new System.IO.StreamWriter(file);
                using var writer = new JsonTextWriter(stream);
                _serializer.Serialize(writer, configuration);
                return Result.Ok();
            }
            catch (Exception e)
            {
                // The exception is carried as the failed result's value rather than logged.
                return Result.Fail<Exception>(Strings.FailedWritingToContainerKeysFile, e);
            }
        }

        private string GetPath(string containerPath)
        {
            return IO.PathCombine(containerPath, "_locker.config");
        }
    }
}
