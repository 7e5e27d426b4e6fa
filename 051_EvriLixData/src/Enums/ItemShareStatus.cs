using System.Runtime.Serialization;

namespace EvriLix.Data.Enums
{
	public enum ItemShareStatus
	{
		None,
		/// <summary>
		/// EnumMember sets the lowercase wire names for serializers that honor it; None has no
		/// explicit name.
		/// </summary>
		[EnumMember(Value = "pending")] Pending,
		[EnumMember(Value = "accepted")] Accepted,
		[EnumMember(Value = "removed")] Removed,

		// Another version's names (the share list).
		unconfirmed = Pending,
		confirmed = Accepted
	}
}
