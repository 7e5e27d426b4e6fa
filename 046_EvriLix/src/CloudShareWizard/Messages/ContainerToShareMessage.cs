/*
 * Holds the ILockerContainer to be shared; the settable Container property starts out as the
 * constructor argument.
 */
using EvriLix.Core.Contracts;
using EvriLix.Data.Contracts;

namespace EvriLix.CloudShareWizard.Messages
{
    public class ContainerToShareMessage
    {
        public ILockerContainer Container { get; set; }

        public ContainerToShareMessage(ILockerContainer container)
        {
            Container = container;
        }
    }
}
