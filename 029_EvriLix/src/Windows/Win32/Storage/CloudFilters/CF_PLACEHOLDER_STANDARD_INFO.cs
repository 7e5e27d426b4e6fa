/*
 * Mirrors a placeholder's standard state: its data sizes, pin and sync state, file ids, and
 * FileIdentity as trailing bytes whose count is held in FileIdentityLength. SizeOf gives the
 * buffer size needed for a given identity length.
 */
namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public struct CF_PLACEHOLDER_STANDARD_INFO
    {
        public long OnDiskDataSize;

        public long ValidatedDataSize;

        public long ModifiedDataSize;

        public long PropertiesSize;

        public CF_PIN_STATE PinState;

        public CF_IN_SYNC_STATE InSyncState;

        public long FileId;

        public long SyncRootFileId;

        public uint FileIdentityLength;

        public VariableLengthInlineArray<byte> FileIdentity;

        public static unsafe int SizeOf(int count)
        {
            // Only count - 1 bytes are added to the struct size, so count 16 adds 15, counts 0 and
            // 1 add nothing, and a negative count throws.
            int size = sizeof(CF_PLACEHOLDER_STANDARD_INFO);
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
