using System.Threading.Tasks;

namespace ralveria
{
/// <summary>
/// The app's side of an upload: the core reads the content through it, size bytes at a time.
/// </summary>
public abstract class DataReader
{
    public abstract Task<Result<byte[]>> Read(int size);
    public abstract long Size();
}
}
