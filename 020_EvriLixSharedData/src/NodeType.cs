namespace EvriLix.Shared.Data;

/// <summary>
/// File is 0, so a default value reads as File.
/// </summary>
public enum NodeType
{
  File,
  Dir
}
