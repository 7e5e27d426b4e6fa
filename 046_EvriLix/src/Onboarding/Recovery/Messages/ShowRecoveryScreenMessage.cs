/*
 * Empty signal message requesting that the recovery screen be shown.
 */
namespace EvriLix.Onboarding.Recovery.Messages;

public class ShowRecoveryScreenMessage {

}
