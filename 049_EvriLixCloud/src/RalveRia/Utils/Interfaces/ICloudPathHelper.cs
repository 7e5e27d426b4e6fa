/*
 * Contract that builds a cloud locker path string from bridge LockerInfo.
 */
using EvriLix.Analytics;
using EvriLix.Data.Lockers;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Utils.Interfaces
{
    public interface ICloudPathHelper
    {
        string CreateCloudLockerPath(LockerInfo lockerInfo);
    }
}
