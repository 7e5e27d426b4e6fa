/*
 * Contract for converting a locker from source to destination, with convertToCloud choosing the
 * direction and a callback receiving progress.
 */
using System;
using EvriLix.Core.Communication.Models;

namespace EvriLix.SysTray.Repositories
{
	public interface ILockerConversionRepository
	{
		void ConvertLocker(string source, string destination, bool convertToCloud, Action<ConversionProgressRequest> lockerTypeConversionProgressAction);
	}
}
