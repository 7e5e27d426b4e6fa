using System.Threading.Tasks;

namespace ralveria
{
/// <summary>
/// The core's unlock of the user's data with the device secret, resolving to the user's root journals.
/// </summary>
public abstract class UnlockTransaction
{
    public abstract Task<Result<UnlockResult>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
}
}
