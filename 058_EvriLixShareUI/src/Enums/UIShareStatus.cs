using System.ComponentModel;
using EvriLix.Data.Attributes;
using EvriLix.ShareUI.Properties;

namespace EvriLix.ShareUI.Enums
{
	public enum UIShareStatus
	{
		/// <summary>
		/// Empty descriptions keep these statuses from adding text under the receiver name.
		/// </summary>
		[Description("")]
		NotSet,

		[Description("")]
		AcceptedUser,

		[LocalizedDescription(nameof(Resources.InvitedToJoin), typeof(Resources))]
		InvitedUserToNL,

		[LocalizedDescription(nameof(Resources.WaitingForResponse), typeof(Resources))]
		WaitingForUserResponse
	}
}
