using System.Threading.Tasks;

namespace ralveria
{
/// <summary>
/// The core's fetch of the user's quota.
/// </summary>
public abstract class QuotaTransaction
{
    public abstract Task<Result<Quota>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
}
}
