/*
 * Share permission levels for display; all but NotSet carry a localized description resource.
 * ConvertToSharePermission in ShareListItemViewModel never yields Manager.
 */
using EvriLix.Data.Attributes;

namespace EvriLix.ShareUI.Enums
{
	using EvriLix.ShareUI.Properties;

	public enum SharePermission
	{
		NotSet,

		[LocalizedDescription(nameof(Resources.SharePermissionsOwner), typeof(Resources))]
		Owner,

		[LocalizedDescription(nameof(Resources.SharePermissionsManager), typeof(Resources))]
		Manager,

		[LocalizedDescription(nameof(Resources.SharePermissionsEditor), typeof(Resources))]
		Editor,

		[LocalizedDescription(nameof(Resources.SharePermissionsViewer), typeof(Resources))]
		Viewer
	}
}
