namespace Melranex.Communication.Ipc.Annotations
{
    /// <summary>
    /// A service that a routing server exposes: the server registers it under the full name of
    /// each T it implements this for, and the instance must itself be a T.
    /// </summary>
    public interface IGrpcService<T> : IGrpcServiceBuilder
    {
    }

    /// <summary>
    /// What a routing server is handed: each builder is registered for every
    /// <see cref="IGrpcService{T}"/> it implements.
    /// </summary>
    public interface IGrpcServiceBuilder
    {
    }
}
