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
		// Access that ended by itself (046's NotificationViewModelFactory shows it as expired access).
		[EnumMember(Value = "expired")] Expired,

		// Another version's names (the share list).
		unconfirmed = Pending,
		confirmed = Accepted
	}
}
