namespace ralveria_bridge
{
	/// <summary>
	/// The account's storage: total, used and free bytes.
	/// </summary>
	public class UserQuotas
	{
		public long TotalBytes { get; }
		public long UsedBytes { get; }
		public long FreeBytes { get; }
		public ErrorInfo Error { get; }

		public UserQuotas(long totalBytes, long usedBytes, long freeBytes, ErrorInfo error)
		{
			TotalBytes = totalBytes;
			UsedBytes = usedBytes;
			FreeBytes = freeBytes;
			Error = error;
		}
	}
}
