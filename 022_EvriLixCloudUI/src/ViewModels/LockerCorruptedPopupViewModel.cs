using Caliburn.Micro;

namespace EvriLix.CloudUI.ViewModels
{
    /// <summary>
    /// The popup that tells of a corrupted locker. The cloud module shares one instance; nothing in
    /// this version shows it yet.
    /// </summary>
    public class LockerCorruptedPopupViewModel : Screen
    {
    }
}
