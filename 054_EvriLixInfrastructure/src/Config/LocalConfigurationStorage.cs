/*
 * Reads and writes a folder's configuration as JSON in a file named _locker.config inside the
 * given container path, using a Newtonsoft serializer with a custom contract resolver. Both
 * operations report problems through Result values and do not throw.
 */
using EvriLix.Core.Functional;
using EvriLix.Core.LockerConfig;
using EvriLix.Data.Config;
using EvriLix.Data.Languages;
using EvriLix.SharedLib;
using EvriLix.SystemBase.Utils;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace EvriLix.Infrastructure.Config
{
    [AppScope(Scope.SingletonEagerLazy, true)]
    public class LocalConfigurationStorage : ILocalConfigurationStorage
    {
        private readonly JsonSerializer _serializer;

        public LocalConfigurationStorage()
        {
            _serializer = new JsonSerializer { ContractResolver = new ConfigModelResolver() };
        }

        public Result<Data.Config.Config> Read(string containerPath)
        {
            try
            {
                // Any exception, a missing or unreadable file included, is reported as an
                // unsupported format.
                using (var file = IO.Open(GetPath(containerPath), System.IO.FileMode.Open, System.IO.FileAccess.Read))
                using (var sr = new System.IO.StreamReader(file))
                using (JsonTextReader jsonTextReader = new JsonTextReader(sr))
                {
                    return Result.Ok(_serializer.Deserialize<Data.Config.Config>(jsonTextReader));
                }
            }
            catch
            {
                return Result.Fail<Data.Config.Config>(Strings.TheConfigFileFormatIsUnsupported);
            }
        }

        public Result Write(string containerPath, Data.Config.Config configuration)
        {
            try
            {
                using (var file = IO.Create(GetPath(containerPath)))
                using (var sw = new System.IO.StreamWriter(file))
                using (JsonTextWriter jsonTextWriter = new JsonTextWriter(sw))
                {
                    // The writers are disposed before Ok is returned, so the JSON has been flushed
                    // to the file by that point.
                    _serializer.Serialize(jsonTextWriter, configuration);
                }
                return Result.Ok();
            }
            catch (System.Exception e)
            {
                return Result.Fail(Strings.FailedWritingToContainerKeysFile, e);
            }
        }

        private string GetPath(string containerPath)
        {
            // Read and Write both resolve the file through this method, so they always use the
            // same file name.
            return IO.PathCombine(containerPath, "_locker.config");
        }
    }
}
