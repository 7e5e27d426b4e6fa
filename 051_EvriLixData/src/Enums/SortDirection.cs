/*
 * Sort order choices; None is zero, so an unset SortDirection reads as None.
 */
namespace EvriLix.Data.Enums
{
	public enum SortDirection
	{
		None,
		Ascending,
		Descending
	}
}
