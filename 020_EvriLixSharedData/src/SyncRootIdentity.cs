/*
 * Sequential 48-byte layout: 8 + 8 + 16 + 16 bytes for the four fields, and every initializer must
 * set each field because all of them are required.
 */
using System;
using System.Runtime.InteropServices;

namespace EvriLix.Shared.Data;

[StructLayout(LayoutKind.Sequential, Size = 48)]
public struct SyncRootIdentity
{
  public required long LastScannedUsn;

  public required ulong LastScannedJournalId;

  public required Guid RootJournalId;

  public required Guid SharedRootJournalId;
}
