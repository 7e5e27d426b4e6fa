/*
 * Recognises and raises the out-of-space IOException by a single error code.
 */
using System;
using System.IO;

namespace EvriLix.Core.Helpers
{
	public static class ExceptionHelper
	{
		private const int NOT_ENOUGH_SPACE_EXCEPTION_CODE = 0x70;
		private const string NOT_ENOUGH_SPACE_MESSAGE = "Not enough disc space";

		public static bool IsNotEnoughSpaceException(System.Exception exception)
		{
			// Only the low 16 bits of HResult are compared, so 0x80070070 and the bare 0x70 set by
			// ThrowNotEnoughSpaceException both match.
			return exception is IOException && (exception.HResult & 0xFFFF) == NOT_ENOUGH_SPACE_EXCEPTION_CODE;
		}

		public static void ThrowNotEnoughSpaceException()
		{
			throw new IOException(NOT_ENOUGH_SPACE_MESSAGE, NOT_ENOUGH_SPACE_EXCEPTION_CODE);
		}
	}
}
