using System;

namespace EvriLix.Data.Config
{
    /// <summary>
    /// A user that a locker is shared with, as its config lists it: the share's mapping id, the share info
    /// sealed to the locker, and the user config sealed to the receiver.
    /// </summary>
    public class ConfigUser
    {
        public Guid MappingId { get; set; }
        public byte[] ShareInfo { get; set; }
        public byte[] UserConfig { get; set; }

        public ConfigUser() { }

        public ConfigUser(Guid mappingId, byte[] shareInfo, byte[] userConfig)
        {
            MappingId = mappingId;
            ShareInfo = shareInfo;
            UserConfig = userConfig;
        }
    }
}
