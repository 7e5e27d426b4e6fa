/*
 * Empty message; the wizard container handles it by closing the whole wizard.
 */
namespace EvriLix.CloudShareWizard.Messages
{
    public class CloseCloudShareWizardRequestMessage
    {
    }
}
