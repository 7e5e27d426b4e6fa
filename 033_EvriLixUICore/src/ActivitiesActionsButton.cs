/*
 * A context-menu button whose menu item invokes the generated command for ClearActivitiesClicked.
 * That command forwards the click to whatever ICommand is bound to ClearActivitiesCommand, so the
 * button stays independent of the view model that clears the list.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace EvriLix.UI.Core;

/// <summary>
///     Context Menu button for Activities Actions.
/// </summary>
public partial class ActivitiesActionsButton : ContextMenuButton
{
    public static readonly DependencyProperty ClearActivitiesCommandProperty =
        DependencyProperty.Register(
            nameof(ClearActivitiesCommand),
            typeof(ICommand),
            typeof(ActivitiesActionsButton),
            new PropertyMetadata()
        );

    public ICommand ClearActivitiesCommand
    {
        get => (ICommand)GetValue(ClearActivitiesCommandProperty);
        set => SetValue(ClearActivitiesCommandProperty, value);
    }

    #region Commands

    /// <summary>
    /// RelayCommand generates a ClearActivitiesClickedCommand property from this method, which
    /// needs the class to be partial. When that command runs, the bound command receives a null
    /// parameter. If nothing is bound, the call is skipped.
    /// </summary>
    [RelayCommand]
    private void ClearActivitiesClicked()
    {
        ClearActivitiesCommand?.Execute(null);
    }

    #endregion
}
