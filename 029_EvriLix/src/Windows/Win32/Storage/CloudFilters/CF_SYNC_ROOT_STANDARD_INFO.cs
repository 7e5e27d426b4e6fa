/*
 * Mirrors a sync root's standard info: its policies, provider status, provider name and version in
 * fixed 256-char inline buffers, and SyncRootIdentity as trailing bytes whose count is held in
 * SyncRootIdentityLength. SizeOf gives the buffer size needed for a given identity length.
 */
namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public struct CF_SYNC_ROOT_STANDARD_INFO
    {
        public long SyncRootFileId;

        public CF_HYDRATION_POLICY HydrationPolicy;

        public CF_POPULATION_POLICY PopulationPolicy;

        public CF_INSYNC_POLICY InSyncPolicy;

        public CF_HARDLINK_POLICY HardLinkPolicy;

        public CF_SYNC_PROVIDER_STATUS ProviderStatus;

        public __char_256 ProviderName;

        public __char_256 ProviderVersion;

        public uint SyncRootIdentityLength;

        public VariableLengthInlineArray<byte> SyncRootIdentity;

        public static unsafe int SizeOf(int count)
        {
            // One identity byte is counted in the struct size, so count 100 adds 99 bytes, counts
            // 0 and 1 return the bare size, and a negative count throws.
            int size = sizeof(CF_SYNC_ROOT_STANDARD_INFO);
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
