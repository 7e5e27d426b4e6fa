/*
 * Member-free message; subscribers key on its type only.
 */
namespace EvriLix.Data.Client.Messages;

public class LogoutBeginMessage
{
}
