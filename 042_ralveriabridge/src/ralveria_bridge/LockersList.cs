using System.Collections.Generic;

namespace ralveria_bridge
{
	/// <summary>
	/// The account's lockers, or the error that stopped the listing.
	/// </summary>
	public class LockersList
	{
		public List<LockerInfo> Lockers { get; }
		public ErrorInfo Error { get; }

		public LockersList(List<LockerInfo> lockers, ErrorInfo error)
		{
			Lockers = lockers;
			Error = error;
		}
	}
}
