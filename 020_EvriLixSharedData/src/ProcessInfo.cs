/*
 * Identifies a process by ID, session, package name and image path.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record ProcessInfo {
  public required uint ProcessId;
  public required uint SessionId;
  public required string PackageName;
  public required string ImagePath;
}
