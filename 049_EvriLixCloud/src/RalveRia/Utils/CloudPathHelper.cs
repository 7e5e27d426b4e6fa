/*
 * Builds a locker's local path from SettingsManager.CloudLockerPath, then the item id, then the
 * locker name passed through LockerContainerPath.Extended, joined with Alphaleonis Path.Combine.
 */
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Core.Settings;

using ralveria_bridge;

using Alphaleonis.Win32.Filesystem;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace EvriLix.Cloud.RalveRia.Utils
{
    public class CloudPathHelper : ICloudPathHelper
    {
        public string CreateCloudLockerPath(LockerInfo lockerInfo)
        {
            return Path.Combine(SettingsManager.CloudLockerPath, lockerInfo.Properties.ItemId, EvriLix.Data.LockerContainerPath.Extended(lockerInfo.Properties.Name));
        }
    }
}
