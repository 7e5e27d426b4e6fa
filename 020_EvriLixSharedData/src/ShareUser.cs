/*
 * A user's sharing entry: identity, name, access level and type, plus self, permission-change and
 * acceptance flags.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record ShareUser {
  public required Guid Identity;
  public required string DisplayName;
  public required ShareAccess Access;
  public required AccessType AccessType;
  public required bool IsMe;
  public required bool CanChangePermissions;
  public required bool HasAccepted;
}
