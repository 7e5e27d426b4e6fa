/*
 * Declares asynchronous feature-flag queries for the app. Sixteen of them return a bool for a
 * single switch, covering update, conversion, sharing, sign-in, feedback, trash and locker
 * options. ExtensionCategories returns a string value instead. Callers must await each query
 * separately, because none of them takes arguments or returns more than one flag.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface IFeatureToggleService
    {
        Task<bool> IsForceUpdateEnabled();
        Task<bool> IsCloudToLocalConvertEnabled();
        Task<bool> IsLocalToCloudConvertEnabled();
        Task<bool> IsCloudShareEnabled();
        Task<bool> IsB2BToB2CShareEnabled();
        Task<bool> IsWindowsHelloEnabled();
        Task<bool> IsShareForGroupsEnabled();
        Task<bool> IsShareViaLinkEnabled();
        Task<bool> IsShareFaceliftEnabled();
        Task<bool> IsLockerVersionMigration();
        Task<bool> IsNpsFormEnabled();
        Task<bool> IsTrashBinEnabled();
        Task<string> ExtensionCategories();
        Task<bool> IsNotificationsFaceliftEnabled();
        Task<bool> IsAutomaticFeedbackEnabled();
        Task<bool> IsRoleChangeEnabled();
        Task<bool> IsRemoveLocalLockersEnabled();
    }
}
