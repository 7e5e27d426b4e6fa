/*
 * Immutable pair of share info and container user config, which ShareContainerResolver's path
 * mappings read.
 */
using EvriLix.Data.Config;

namespace EvriLix.Api.Contracts.Container
{
    public class SharePayload
    {
        public SharePayload(ShareInfo share, ContainerUserConfig userConfig)
        {
            Share = share;
            UserConfig = userConfig;
        }

        public ShareInfo Share { get; }
        public ContainerUserConfig UserConfig { get; }
    }
}
