using System.Threading.Tasks;

namespace ralveria
{
/// <summary>
/// The core's fetch of how a share link is protected.
/// </summary>
public abstract class ProtectionTransaction
{
    public abstract Task<Result<Protection>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
}
}
