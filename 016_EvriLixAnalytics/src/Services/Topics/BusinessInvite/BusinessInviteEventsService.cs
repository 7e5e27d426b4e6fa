/*
 * Maps business invitation outcomes to BusinessInvite analytics events. Failures and the accept
 * success each have their own action and no label. Screen choices share an action and differ by
 * label: InviteScreen with Accept or Decline, and DeclineInvitation with DeclineInvitation or
 * Cancel. Each call fires synchronously and returns a completed task.
 */
using Autofac;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.AutoFac;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.BusinessInvite;
using System.Threading.Tasks;

#pragma warning disable CS1591

namespace EvriLix.Analytics.Services.Topics.BusinessInvite
{
	public class BusinessInviteEventsService :
		IGrpcService<IBusinessInviteEventsService>,
		IGrpcServiceBuilder,
		IBusinessInviteEventsService
	{
		public Task InvitationAcceptanceFailed()
		{
			// No label or value is passed, so the action alone identifies the outcome.
			AnalyticsTriggers
				.FireEvent(AnalyticsCategory.BusinessInvite, AnalyticsAction.InviteFailed);

			return Task.CompletedTask;
		}

		public Task InvitationAcceptanceSuccess()
		{
			AnalyticsTriggers
				.FireEvent(AnalyticsCategory.BusinessInvite, AnalyticsAction.InviteAcceptSuccess);

			return Task.CompletedTask;
		}

		public Task InvitationScreenAccepted()
		{
			// ShowInviteScreen also uses the InviteScreen action, with a count as its label, so
			// the Accept and Decline labels share this action with numeric ones.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.BusinessInvite,
				AnalyticsAction.InviteScreen,
				AnalyticsLabel.Accept);

			return Task.CompletedTask;
		}

		public Task InvitationScreenDeclined()
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.BusinessInvite,
				AnalyticsAction.InviteScreen,
				AnalyticsLabel.Decline);

			return Task.CompletedTask;
		}

		public Task InvitationDeclineFailed()
		{
			AnalyticsTriggers
				.FireEvent(AnalyticsCategory.BusinessInvite, AnalyticsAction.InviteDeclineFailed);

			return Task.CompletedTask;
		}

		public Task InvitationDeclineScreenAccept()
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.BusinessInvite,
				AnalyticsAction.DeclineInvitation,
				AnalyticsLabel.DeclineInvitation);

			return Task.CompletedTask;
		}

		public Task InvitationDeclineScreenCanceled()
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.BusinessInvite,
				AnalyticsAction.DeclineInvitation,
				AnalyticsLabel.Cancel);

			return Task.CompletedTask;
		}

		public Task ShowInviteScreen(int invitationCount)
		{
			// The count becomes the label text; for example, 3 invitations are reported as label
			// "3" under InviteScreen, and 0 as "0".
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.BusinessInvite,
				AnalyticsAction.InviteScreen,
				invitationCount.ToString());

			return Task.CompletedTask;
		}
	}
}
