/*
 * Time window of a reconciliation; running means now falls inclusively between Start and End.
 */
namespace EvriLix.Shared.Data;

public struct ReconciliationPeriod {
  public DateTimeOffset Start;
  public DateTimeOffset End;
  public bool IsSuccessful;

  public readonly bool IsRunning => DateTimeOffset.UtcNow is var now && now >= Start && now <= End;
}
