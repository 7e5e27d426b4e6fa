/*
 * Adds a readable and writable percentage text to the progress handler contract.
 */
namespace EvriLix.Data.Client.Contracts.Windows
{
    public interface IManualUpdateProgressBarViewModel : IProgressHandlerViewModel
    {
        string Percentage { get; set; }
    }
}
