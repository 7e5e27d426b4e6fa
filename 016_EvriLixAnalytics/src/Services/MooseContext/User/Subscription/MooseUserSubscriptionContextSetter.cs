/*
 * Binds each field of the user subscription analytics context to a pair of private helpers, one
 * that sets the field and one that clears it. Each helper passes a native function from
 * moosedalneriocsharp to the base class SetContext overloads, along with LogSettingContextFailure,
 * so every reported failure is logged the same way. Setters take one typed argument, which picks
 * the generic overload with T1 inferred from the parameter type. Clearers take no argument and use
 * the parameterless overload. Every helper returns the AnalyticsAppResult of its call to the
 * caller unchanged.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseContext.User.Subscription;
using EvriLix.Analytics.Services.MooseContext;

namespace EvriLix.Analytics.Services.MooseContext.User.Subscription
{
	using EvriLix.Core.Topics.Subscription;

	public class MooseUserSubscriptionContextSetter :
		MooseContextSetterService,
		IMooseUserSubscriptionContextSetter
	{
		/// <summary>
		/// The activation date is passed as a string, so its format is whatever the caller
		/// supplies; nothing here parses or checks it.
		/// </summary>
		private AnalyticsAppResult SetActivationDateValue(string value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_activationDate, value, LogSettingContextFailure);
		}

		/// <summary>
		/// Interval and unit are separate fields, so a frequency such as every 3 months takes two
		/// calls: interval 3 here and a unit string through SetFrequencyUnitValue.
		/// </summary>
		private AnalyticsAppResult SetFrequencyIntervalValue(int value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_frequencyInterval, value, LogSettingContextFailure);
		}

		private AnalyticsAppResult SetFrequencyUnitValue(string value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_frequencyUnit, value, LogSettingContextFailure);
		}

		/// <summary>
		/// Boolean flags go through SetContext&lt;bool&gt;, so the native function has to accept a
		/// bool and return uint for the method group to bind.
		/// </summary>
		private AnalyticsAppResult SetIsActiveValue(bool value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_isActive, value, LogSettingContextFailure);
		}

		private AnalyticsAppResult SetIsNewCustomerValue(bool value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_isNewCustomer, value, LogSettingContextFailure);
		}

		private AnalyticsAppResult SetMerchantIdValue(int value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_merchantId, value, LogSettingContextFailure);
		}

		/// <summary>
		/// The amount is a float and the currency is a separate string field, and nothing here
		/// links the two, so a caller sets each one on its own.
		/// </summary>
		private AnalyticsAppResult SetPaymentAmountValue(float value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_paymentAmount, value, LogSettingContextFailure);
		}

		private AnalyticsAppResult SetPaymentCurrencyValue(string value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_paymentCurrency, value, LogSettingContextFailure);
		}

		private AnalyticsAppResult SetPaymentProviderValue(string value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_paymentProvider, value, LogSettingContextFailure);
		}

		private AnalyticsAppResult SetPaymentStatusValue(string value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_paymentStatus, value, LogSettingContextFailure);
		}

		private AnalyticsAppResult SetPlanIdValue(int value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_planId, value, LogSettingContextFailure);
		}

		private AnalyticsAppResult SetPlanTypeValue(string value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_planType, value, LogSettingContextFailure);
		}

		private AnalyticsAppResult SetSubscriptionStatusValue(string value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_currentState_subscriptionStatus, value, LogSettingContextFailure);
		}

		/// <summary>
		/// Unlike the other setters, this one targets the history function rather than a
		/// currentState one, and it takes a single string.
		/// </summary>
		private AnalyticsAppResult SetSubscriptionHistoryValue(string value)
		{
			return SetContext(moosedalneriocsharp.dalnerio_set_context_user_subscription_history, value, LogSettingContextFailure);
		}

		/// <summary>
		/// Each clearer mirrors a setter and binds to the parameterless SetContext, so the native
		/// unset function has to take no arguments and return uint.
		/// </summary>
		private AnalyticsAppResult UnSetActivationDateValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_activationDate, LogSettingContextFailure);
		}

		private AnalyticsAppResult UnSetFrequencyIntervalValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_frequencyInterval, LogSettingContextFailure);
		}

		/// <summary>
		/// UnFrequencyUnitValue clears the frequency unit field, in the same way as the UnSet
		/// helpers.
		/// </summary>
		private AnalyticsAppResult UnFrequencyUnitValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_frequencyUnit, LogSettingContextFailure);
		}

		private AnalyticsAppResult UnSetIsActiveValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_isActive, LogSettingContextFailure);
		}

		private AnalyticsAppResult UnSetIsNewCustomerValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_isNewCustomer, LogSettingContextFailure);
		}

		private AnalyticsAppResult UnSetMerchantIdValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_merchantId, LogSettingContextFailure);
		}

		private AnalyticsAppResult UnSetPaymentAmountValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_paymentAmount, LogSettingContextFailure);
		}

		private AnalyticsAppResult UnSetPaymentCurrencyValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_paymentCurrency, LogSettingContextFailure);
		}

		private AnalyticsAppResult UnSetPaymentProviderValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_paymentProvider, LogSettingContextFailure);
		}

		/// <summary>
		/// UnPaymentStatusValue clears the payment status field in the same way.
		/// </summary>
		private AnalyticsAppResult UnPaymentStatusValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_paymentStatus, LogSettingContextFailure);
		}

		private AnalyticsAppResult UnSetPlanIdValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_planId, LogSettingContextFailure);
		}

		private AnalyticsAppResult UnSetPlanTypeValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_planType, LogSettingContextFailure);
		}

		private AnalyticsAppResult UnSubscriptionStatusValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_currentState_subscriptionStatus, LogSettingContextFailure);
		}

		/// <summary>
		/// Clearing history is separate from clearing the currentState fields. No helper here
		/// clears more than one field, so each call returns its own result.
		/// </summary>
		private AnalyticsAppResult UnSetSubscriptionHistoryValue()
		{
			return SetContext(moosedalneriocsharp.dalnerio_unset_context_user_subscription_history, LogSettingContextFailure);
		}
	}
}
