/*
 * Exception for update failures that carries a message and, optionally, an inner cause; the
 * protected constructor lets serialization rebuild it.
 */
using System;
using System.Runtime.Serialization;

namespace EvriLix.SysTray.Exceptions
{
	public class UpdateFailureException : Exception
	{
		public UpdateFailureException(string message) : base(message)
		{
		}

		public UpdateFailureException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected UpdateFailureException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
