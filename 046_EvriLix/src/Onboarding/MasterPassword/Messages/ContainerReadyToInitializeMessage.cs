/*
 * Empty signal message that a container is ready to be initialized.
 */
namespace EvriLix.Onboarding.MasterPassword.Messages;

public class ContainerReadyToInitializeMessage
{
}
