/*
 * Mirrors a placeholder's basic state, with FileIdentity as trailing bytes whose real count is
 * held in FileIdentityLength. SizeOf gives the buffer size needed for a given identity length.
 */
namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public struct CF_PLACEHOLDER_BASIC_INFO
    {
        public CF_PIN_STATE PinState;

        public CF_IN_SYNC_STATE InSyncState;

        public long FileId;

        public long SyncRootFileId;

        public uint FileIdentityLength;

        public VariableLengthInlineArray<byte> FileIdentity;

        public static unsafe int SizeOf(int count)
        {
            // The code treats sizeof as covering the first identity byte, so count 10 adds 9
            // bytes, counts 0 and 1 return the bare size, and a negative count throws.
            int size = sizeof(CF_PLACEHOLDER_BASIC_INFO);
            if (count > 1)
            {
                size += checked(count - 1);
            }
            else if (count < 0)
            {
                throw new global::System.ArgumentOutOfRangeException();
            }

            return size;
        }
    }
}
