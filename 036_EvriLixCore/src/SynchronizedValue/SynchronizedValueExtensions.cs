/*
 * Helpers over ISynchronizedValue that read the latest value from Changes.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace EvriLix.Core.SynchronizedValue
{
	public static class SynchronizedValueExtensions
	{
		public static async Task SetValueWithConfirmation<T>(this ISynchronizedValue<T> value, T valueToSet, TimeSpan timeout = default)
		{
			if(timeout == default) timeout = SynchronizedValueConstants.DefaultTimeout;

			// The wait subscribes before SetValue runs, so the echoed value cannot be missed. If
			// nothing equal to valueToSet arrives within the timeout, the Task fails with
			// TimeoutException.
			var confirmation = value.Changes
				.Where(x => Equals(x, valueToSet))
				.FirstAsync()
				.Timeout(timeout)
				.ToTask();

			value.SetValue(valueToSet);
			await confirmation;
		}

		public static async Task<T> GetLast<T>(this ISynchronizedValue<T> value)
			=> await value.Changes.FirstAsync();

		public static async Task Update<T>(this ISynchronizedValue<T> value, Func<T, T> transform)
		{
			var lastValue = await value.GetLast();
			value.SetValue(transform(lastValue));
		}
	}
}
