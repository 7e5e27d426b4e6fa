/*
 * Records feedback prompt activity as Feedback events and passes the launch count as the label
 * text. Showing and closing the form each come in automatic and manual versions. Each pair shares
 * an action and differs only in value, so the two can be told apart in the data.
 */
using Autofac;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.AutoFac;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.Feedback;
using System.Threading.Tasks;

#pragma warning disable CS1591

namespace EvriLix.Analytics.Services.Topics.Feedback
{
	public class FeedbackEventsService :
		IGrpcService<IFeedbackEventsService>,
		IGrpcServiceBuilder,
		IFeedbackEventsService
	{
		/// <summary>
		/// These event values mark how the form was opened: 0 for manual and 1 for automatic.
		/// </summary>
		private const ulong MANUAL_SHOW = 0;
		private const ulong AUTO_SHOW   = 1;

		public Task SupportButtonClick()
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.Feedback,
				AnalyticsAction.SupportButtonClick);

			return Task.CompletedTask;
		}

		public Task ShowFeedbackFormAutomatic(int launchCount)
		{
			// For example, an automatic show on the fifth launch sends label "5" with value 1, and
			// a manual show sends "5" with value 0.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.Feedback,
				AnalyticsAction.FeedbackScreen,
				launchCount.ToString(),
				AUTO_SHOW);

			return Task.CompletedTask;
		}

		public Task ShowFeedbackFormManual(int launchCount)
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.Feedback,
				AnalyticsAction.FeedbackScreen,
				launchCount.ToString(),
				MANUAL_SHOW);

			return Task.CompletedTask;
		}

		public Task FeedbackScreenCloseAutomatic(int launchCount)
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.Feedback,
				AnalyticsAction.FeedbackScreenClose,
				launchCount.ToString(),
				AUTO_SHOW);

			return Task.CompletedTask;
		}

		public Task FeedbackScreenCloseManual(int launchCount)
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.Feedback,
				AnalyticsAction.FeedbackScreenClose,
				launchCount.ToString(),
				MANUAL_SHOW);

			return Task.CompletedTask;
		}

		public Task SendFeedbackSuccess(int launchCount, int rating)
		{
			// Here the rating takes the place of the show mode as the event value, so a rating of
			// 4 is sent as 4UL.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.Feedback,
				AnalyticsAction.SendFeedbackSuccess,
				launchCount.ToString(),
				(ulong)rating);

			return Task.CompletedTask;
		}

		public Task AskMeLater(int launchCount)
		{
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.Feedback,
				AnalyticsAction.AskMeLater,
				launchCount.ToString());

			return Task.CompletedTask;
		}

		public Task SendFeedbackFail(string label)
		{
			// Unlike the other methods, this one takes the label from the caller as given, not
			// from a launch count.
			AnalyticsTriggers.FireEvent(
				AnalyticsCategory.Feedback,
				AnalyticsAction.SendFeedbackFail,
				label);

			return Task.CompletedTask;
		}
	}
}
