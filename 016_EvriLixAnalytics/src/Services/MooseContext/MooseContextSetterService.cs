/*
 * Base for the context setters. Each SetContext overload takes a native function, with no argument
 * or with one, plus a failure callback, and passes both to CallMooseFunction from the base
 * service.
 */
namespace EvriLix.Analytics.Services.MooseContext
{
	using System;
	using EvriLix.Analytics.Enums;

	public class MooseContextSetterService : MooseAnalyticsServiceBase
	{
		protected void LogSettingContextFailure(Exception ex)
		{
			Logger.Error("Failed setting analytics context", ex);
		}

		protected AnalyticsAppResult SetContext(Func<uint> func, Action<Exception> failureAction)
		{
			return CallMooseFunction(func, failureAction);
		}

		protected AnalyticsAppResult SetContext<T1>(Func<T1, uint> func, T1 param1, Action<Exception> failureAction)
		{
			return CallMooseFunction(func, param1, failureAction);
		}
	}
}
