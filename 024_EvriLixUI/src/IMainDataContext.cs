namespace EvriLix.UI;

/// <summary>
/// The view model that the main window shows (ShellViewModel, or MigrationShellViewModel in migration mode); the
/// window shows its WindowContentViewModel.
/// </summary>
public interface IMainDataContext
{
}
