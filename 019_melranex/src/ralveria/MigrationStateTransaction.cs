/*
 * Abstract migration transaction whose result can be awaited, cancelled, or observed.
 */
namespace ralveria
{
	public abstract class MigrationStateTransaction
	{
		public abstract System.Threading.Tasks.Task<Result<MigrationState>> Result();
		public abstract void Cancel();
		public abstract void AttachProgressListener(ProgressListener listener);
	}
}
