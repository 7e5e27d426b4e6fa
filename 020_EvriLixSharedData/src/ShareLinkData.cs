/*
 * Share link identity, secret, expiry and secure code, all required at construction.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record ShareLinkData {
  public required Guid ShareLinkId;
  public required string LinkSecret;
  public required DateTimeOffset ExpirationDate;
  public required string SecureCode;
}
