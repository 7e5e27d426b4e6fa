/*
 * Keeps the user fingerprint field of the analytics context in line with the user's state.
 * SetUserFingerprint reads an app id from the data generator and sets the field to it, or to "N/A"
 * when no id is available. A UserUnauthenticatedMessage notification and Unset both clear the same
 * field through one private helper.
 */
using MediatR;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.AnalyticsUtility;
using EvriLix.Analytics.Interfaces.MooseContext.User;
using EvriLix.Core.Analytics.Moose;
using EvriLix.Data.Tray.Events;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Analytics.Services.MooseContext.User
{
	public class MooseUserContextSetter :
		MooseContextSetterService,
		IMooseUserContextSetter,
		IMooseContextUnsetter,
		INotificationHandler<UserUnauthenticatedMessage>
	{
		private readonly IAnalyticsDataGenerator _analyticsDataGenerator;

		public MooseUserContextSetter(IAnalyticsDataGenerator analyticsDataGenerator)
		{
			_analyticsDataGenerator = analyticsDataGenerator;
		}

		public void SetUserFingerprint()
		{
			if(!_analyticsDataGenerator.TryGetAppId(out var fp))
			{
				Logger.Warning($"{nameof(MooseUserContextSetter)} - failed getting applicationId for analytics");

				// The placeholder gives the field a value even when the lookup fails, and the
				// return stops fp from being sent after it.
				SetUserFpValue("N/A");
				return;
			}

			SetUserFpValue(fp);
		}

		public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
		{
			// Logging out clears the fingerprint. The result of the native call is dropped, and
			// the handler finishes before returning an already completed task.
			UnSetUserFpValue();
			return Task.CompletedTask;
		}

		private AnalyticsAppResult SetUserFpValue(string value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_fp, value, LogSettingContextFailure);
		}

		private AnalyticsAppResult UnSetUserFpValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_fp, LogSettingContextFailure);
		}

		public void Unset()
		{
			UnSetUserFpValue();
		}
	}
}
