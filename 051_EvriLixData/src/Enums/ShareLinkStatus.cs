namespace EvriLix.Data.Enums;

/// <summary>
/// Ready is 0 and the default.
/// </summary>
public enum ShareLinkStatus
{
	Ready,
	Pending,
	Success
}
