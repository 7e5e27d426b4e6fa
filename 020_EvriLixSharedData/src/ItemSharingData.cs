/*
 * Sharing state of an item: owner, users with access, and share link details.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record ItemSharingData {
  public required bool IsDirectory;
  public required bool IsShared;
  public required ShareUser Owner;
  public required ShareUser[] UsersWithAccess;
  public required ShareLinkInfo ShareLink;
  public required ShareUser ShareLinkUser;
}
