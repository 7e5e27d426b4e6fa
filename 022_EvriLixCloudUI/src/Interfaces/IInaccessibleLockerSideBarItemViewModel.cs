namespace EvriLix.CloudUI.Interfaces
{
    /// <summary>
    /// The contract for the sidebar entry of a locker that can't be reached: not accessible, or
    /// being transferred.
    /// </summary>
    public interface IInaccessibleLockerSideBarItemViewModel
    {
    }
}
