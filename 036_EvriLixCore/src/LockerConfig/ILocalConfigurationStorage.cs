using EvriLix.Core.Functional;
using EvriLix.Data.Config;

namespace EvriLix.Core.LockerConfig
{
    /// <summary>
    /// Reads and writes a locker's config file in its encrypted folder.
    /// </summary>
    public interface ILocalConfigurationStorage
    {
        Result<Config> Read(string containerPath);

        Result Write(string containerPath, Config configuration);
    }
}
