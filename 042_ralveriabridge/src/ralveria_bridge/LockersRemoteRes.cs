using System.Collections.Generic;

namespace ralveria_bridge
{
	/// <summary>
	/// Whether a locker is stored on the cloud.
	/// </summary>
	public class LockersRemoteRes
	{
		public string LockerId { get; }
		public bool Remote { get; }

		public LockersRemoteRes(string lockerId, bool remote)
		{
			LockerId = lockerId;
			Remote = remote;
		}
	}

	/// <summary>
	/// The remote state of the lockers asked about, or the error that stopped the query.
	/// </summary>
	public class LockersRemoteResList
	{
		public List<LockersRemoteRes> Lockers { get; }
		public ErrorInfo Error { get; }

		public LockersRemoteResList(List<LockersRemoteRes> lockers, ErrorInfo error)
		{
			Lockers = lockers;
			Error = error;
		}
	}
}
