/*
 * Lists the three actions a caller can request on the update service.
 */
namespace EvriLix.SysTray.Services.Update.Enums
{
	public enum UpdateServiceAction
	{
		Start,
		Stop,
		Restart
	}
}
