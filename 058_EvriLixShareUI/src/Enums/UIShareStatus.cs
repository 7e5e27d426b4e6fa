/*
 * Share states shown beside a receiver; NotSet and AcceptedUser carry empty descriptions, while
 * the two pending states use localized resource text.
 */
using System.ComponentModel;
using EvriLix.Data.Attributes;

namespace EvriLix.ShareUI.Enums
{
	using EvriLix.ShareUI.Properties;

	public enum UIShareStatus
	{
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
