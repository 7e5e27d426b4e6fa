namespace EvriLix.Data.Enums;

/// <summary>
/// Ready is 0 and the default.
/// </summary>
public enum ShareLinkStatus
{
	Ready,
	Pending,
	Success,
	/// <summary>The share-via-link tab's: no link yet (loading or generating one), a link to show, no link to show.</summary>
	NotCreated,
	Valid,
	Invalid
}
