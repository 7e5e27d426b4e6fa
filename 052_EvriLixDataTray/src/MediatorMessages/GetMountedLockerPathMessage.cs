using MediatR;

namespace EvriLix.Data.Tray.MediatorMessages
{
    /// <summary>
    /// Asks for the decrypted folder of the locker container at <see cref="Path"/>: empty when it is not mounted.
    /// </summary>
    public class GetMountedLockerPathMessage : IRequest<string>
    {
        public string Path { get; }

        public GetMountedLockerPathMessage(string path)
        {
            Path = path;
        }
    }
}
