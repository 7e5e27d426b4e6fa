/*
 * Timeout that SetValueWithConfirmation uses when it is called with the default timeout.
 */
using System;

namespace EvriLix.Core.SynchronizedValue
{
	public static class SynchronizedValueConstants
	{
		public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(5);
	}
}
