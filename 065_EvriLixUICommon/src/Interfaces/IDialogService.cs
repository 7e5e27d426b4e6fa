namespace EvriLix.UICommon.Interfaces
{
    /// <summary>
    /// The dialog service under the name that the newer view models take; it is the service of
    /// EvriLix.Data.Client.Contracts, which DialogService implements.
    /// </summary>
    public interface IDialogService : EvriLix.Data.Client.Contracts.IDialogService
    {
    }
}
