/*
 * Immutable bundle of a mapping id, a container config and a user config, which
 * CreateContainerResolver's JsonMapping reads by path.
 */
using System;
using EvriLix.Data.Config;

namespace EvriLix.Api.Contracts.Container
{
    public class ContainerPayload
    {
        public ContainerPayload(Guid mappingId, Config config, ContainerUserConfig userConfig)
        {
            MappingId = mappingId;
            Config = config;
            UserConfig = userConfig;
        }

        public Guid MappingId { get; }
        public Config Config { get; }
        public ContainerUserConfig UserConfig { get; }
    }
}
