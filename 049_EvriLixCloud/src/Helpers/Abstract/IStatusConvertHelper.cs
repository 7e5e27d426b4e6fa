/*
 * Contract that maps a cloud contents result to a single LockerStatus.
 */
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Helpers.Abstract
{
    public interface IStatusConvertHelper
    {
        LockerStatus GetLockerStatus(RalveRiaCloudContentsResult status);
    }
}
