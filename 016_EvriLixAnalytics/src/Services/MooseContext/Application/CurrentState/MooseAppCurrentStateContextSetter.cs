/*
 * Keeps the analytics library's current-state context (B2B account flag, cloud storage quota and
 * usage, account migration flag) in step with the signed-in user. Callers set values through the
 * public setters and SetQuotaContext. Each of these hands one value and a native setter function
 * to SetContext in the base class, with LogSettingContextFailure as the failure action. As a
 * MediatR notification handler, the class also receives UserUnauthenticatedMessage and clears the
 * four values when it arrives.
 */
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.LibMoose;
using EvriLix.Analytics.Interfaces.MooseContext.Application.CurrentState;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events;

namespace EvriLix.Analytics.Services.MooseContext.Application.CurrentState
{
    public class MooseAppCurrentStateContextSetter :
        MooseContextSetterService,
        IMooseAppCurrentStateContextSetter,
        INotificationHandler<UserUnauthenticatedMessage>
    {
        /// <summary>
        /// Unsets the four values in turn and ignores each AnalyticsAppResult, so this method
        /// reports nothing about success.
        /// </summary>
        private void UnSetCurrentState()
        {
            UnSetIsB2BAccountValue();
            UnSetCloudStorageQuotaValue();
            UnSetCloudStorageStorageUsedValue();
            UnSetAccountMigrationDoneValue();
        }

        /// <summary>
        /// Runs when MediatR publishes UserUnauthenticatedMessage. The work is synchronous, so it
        /// returns an already completed task and never looks at the cancellation token.
        /// </summary>
        public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
        {
            UnSetCurrentState();
            return Task.CompletedTask;
        }

        /// <summary>
        /// A null quota is logged as a warning and leaves the existing context untouched. Otherwise
        /// Quota is passed as is, and Used is cast explicitly to long for the long setter. Both
        /// results are ignored, so a caller cannot tell whether either value was stored.
        /// </summary>
        public void SetQuotaContext(RalveRiaUserCloudQuota quota)
        {
            if (quota == null)
            {
                Logger.Warning("Couldn't set quota analytics context, because the object is null");
                return;
            }

            // Quota is set before Used, each with its own native call, so the two values are not
            // updated as a single step.
            SetCloudStorageQuotaValue(quota.Quota);
            SetCloudStorageStorageUsedValue((long) quota.Used);
        }

        /// <summary>
        /// Public so that callers can set the flag directly; unlike the quota values, it has no
        /// composite setter.
        /// </summary>
        public AnalyticsAppResult SetIsB2BAccountValue(bool value)
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_set_context_application_config_currentState_isB2bAccount_value,
                value,
                LogSettingContextFailure);
        }

        /// <summary>
        /// Private: reached only through SetQuotaContext, which supplies the null check on the
        /// quota object.
        /// </summary>
        private AnalyticsAppResult SetCloudStorageQuotaValue(long value)
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_set_context_application_config_currentState_cloudStorageQuota_value,
                value,
                LogSettingContextFailure);
        }

        private AnalyticsAppResult SetCloudStorageStorageUsedValue(long value)
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_set_context_application_config_currentState_cloudStorageUsed_value,
                value,
                LogSettingContextFailure);
        }

        /// <summary>
        /// Returns the SetContext result to the caller, unlike the quota path.
        /// </summary>
        public AnalyticsAppResult SetAccountMigrationDoneValue(bool value)
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_set_context_application_config_currentState_accountMigrationDone_value,
                value,
                LogSettingContextFailure);
        }

        private AnalyticsAppResult SetCloudStorageQuotaMeta(string meta)
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_set_context_application_config_currentState_cloudStorageQuota_meta,
                meta,
                LogSettingContextFailure);
        }

        private AnalyticsAppResult SetCloudStorageStorageUsedMeta(string meta)
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_set_context_application_config_currentState_cloudStorageUsed_meta,
                meta,
                LogSettingContextFailure);
        }

        private AnalyticsAppResult SetAccountMigrationDoneMeta(string meta)
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_set_context_application_config_currentState_accountMigrationDone_meta,
                meta,
                LogSettingContextFailure);
        }

        private AnalyticsAppResult SetIsB2BAccountMeta(string meta)
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_set_context_application_config_currentState_isB2bAccount_meta,
                meta,
                LogSettingContextFailure);
        }

        /// <summary>
        /// Uses the value-less SetContext overload, passing only the native unset function and the
        /// failure action.
        /// </summary>
        private AnalyticsAppResult UnSetCloudStorageQuotaValue()
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_unset_context_application_config_currentState_cloudStorageQuota_value,
                LogSettingContextFailure);
        }

        /// <summary>
        /// Called from UnSetCurrentState along with the three other value unsets.
        /// </summary>
        private AnalyticsAppResult UnSetCloudStorageStorageUsedValue()
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_unset_context_application_config_currentState_cloudStorageUsed_value,
                LogSettingContextFailure);
        }

        private AnalyticsAppResult UnSetAccountMigrationDoneValue()
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_unset_context_application_config_currentState_accountMigrationDone_value,
                LogSettingContextFailure);
        }

        private AnalyticsAppResult UnSetIsB2BAccountValue()
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_unset_context_application_config_currentState_isB2bAccount_value,
                LogSettingContextFailure);
        }

        private AnalyticsAppResult UnSetCloudStorageQuotaMeta()
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_unset_context_application_config_currentState_cloudStorageQuota_value,
                LogSettingContextFailure);
        }

        private AnalyticsAppResult UnSetCloudStorageStorageUsedMeta()
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_unset_context_application_config_currentState_cloudStorageUsed_meta,
                LogSettingContextFailure);
        }

        private AnalyticsAppResult UnSetAccountMigrationDoneMeta()
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_unset_context_application_config_currentState_accountMigrationDone_meta,
                LogSettingContextFailure);
        }

        private AnalyticsAppResult UnSetIsB2BAccountMeta()
        {
            return SetContext(
                moosedalneriocsharp.dalnerio_unset_context_application_config_currentState_isB2bAccount_meta,
                LogSettingContextFailure);
        }
    }
}
