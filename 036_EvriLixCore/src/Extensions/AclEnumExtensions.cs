using EvriLix.Core.Analytics.Enums;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Extensions
{
    /// <summary>
    /// The label of the permission a locker was shared with (016's LockerShareEventsService).
    /// </summary>
    public static class AclEnumExtensions
    {
        /// <summary>
        /// A share grants editing or viewing; Owner keeps its own label and any other permission reads as viewing.
        /// </summary>
        public static AnalyticsLabel PermissionToAnalyticsLabel(this AclEnum permission) => permission switch
        {
            AclEnum.Owner => AnalyticsLabel.Owner,
            AclEnum.Editor => AnalyticsLabel.Editor,
            _ => AnalyticsLabel.Viewer
        };
    }
}
