using System.Threading.Tasks;

namespace ralveria
{
/// <summary>
/// The app's side of a download: the core writes the content through it.
/// </summary>
public abstract class DataWriter
{
    public abstract Task<Result<object>> Write(byte[] bytes);
}
}
