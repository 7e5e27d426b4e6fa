using System.Threading.Tasks;

namespace ralveria
{
/// <summary>
/// The core's unlock of a share link, resolving to the journal it opens.
/// </summary>
public abstract class ShareLinkUnlockTransaction
{
    public abstract Task<Result<ShareLinkUnlockResult>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
}
}
