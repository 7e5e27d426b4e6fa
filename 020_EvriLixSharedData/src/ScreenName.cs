namespace EvriLix.Shared.Data;

/// <summary>
/// Values run from 0 in declaration order; CloudStorageSetup is the default.
/// </summary>
public enum ScreenName
{
  CloudStorageSetup,
  Unlock,
  ActivityScreen,

  // The same screens under the names that other versions' callers read.
  SetUp = CloudStorageSetup, CloudSync = ActivityScreen
}
