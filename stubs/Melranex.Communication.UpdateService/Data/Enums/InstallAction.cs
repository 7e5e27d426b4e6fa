// Stand-in for the maker's update-service library (Melranex.Communication.UpdateService), which is not in this
// repository: the install choices a product registers with, written from its callers (the update clients of 025, 046 and 059) over
// the chained IPC of 043/044. Compiled into EvriLix.Library (build/parts/043_MelranexCommunicationIpc.props).
namespace Melranex.Communication.UpdateService.Data.Enums
{
    /// <summary>
    /// What the product tells the update service to do with an update it downloaded.
    /// </summary>
    public enum InstallAction
    {
        Install,
        Cancel,

        // The tray's choice: an install with no window.
        Silent,
    }
}
