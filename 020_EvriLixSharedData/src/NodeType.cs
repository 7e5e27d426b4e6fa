namespace EvriLix.Shared.Data;

/// <summary>
/// File is 0, so a default value reads as File.
/// </summary>
public enum NodeType
{
  File,
  Dir,
  None,

  // The folder kind under the names that other versions' callers read.
  Directory = Dir,
  Folder = Dir
}
