/*
 * Invitation extended with accept and decline callbacks, observable progress and email.
 */
using R3;

namespace EvriLix.Shared.Data;

public record ActionableInvitation : Invitation {
  public required Func<Task> Accept;
  public required Func<Task> Decline;
  public required Observable<double> Progress;
  public required string Email;
}
