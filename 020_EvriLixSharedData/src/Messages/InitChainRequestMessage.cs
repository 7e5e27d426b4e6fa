/*
 * Empty MediatR notification; receiving it is the whole signal to handlers.
 */
using MediatR;

namespace EvriLix.Shared.Data.Messages
{
	public class InitChainRequestMessage : INotification;
}
