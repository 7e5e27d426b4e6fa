/*
 * A drop-down button that holds a sync status and turns menu clicks into calls on one bound
 * command. The RelayCommand generator turns each private click handler into a command property,
 * such as RefreshClickCommand, which passes the matching SyncCommandType to SyncChangeCommand. The
 * static constructor keys the default style to this type, and a nested automation peer names the
 * button from a localized label and its content.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources;

namespace EvriLix.UI.Core;

public partial class SyncDropDownButton : ContextMenuButton
{
    /// <summary>
    /// Empty metadata leaves the default at null, so clicks do nothing until a command is bound.
    /// </summary>
    public static readonly DependencyProperty SyncChangeCommandProperty = DependencyProperty.Register(
        nameof(SyncChangeCommand),
        typeof(ICommand),
        typeof(SyncDropDownButton),
        new PropertyMetadata()
    );

    /// <summary>
    /// Registered as attached, although it is read and written only through the instance wrapper
    /// here. The UIPropertyMetadata is given the enum type's default value.
    /// </summary>
    public static readonly DependencyProperty StatusProperty = DependencyProperty.RegisterAttached(
        nameof(Status),
        typeof(DropDownStatus),
        typeof(SyncDropDownButton),
        new UIPropertyMetadata(default(DropDownStatus))
    );

    public ICommand SyncChangeCommand
    {
        get => (ICommand)GetValue(SyncChangeCommandProperty);
        set => SetValue(SyncChangeCommandProperty, value);
    }

    public DropDownStatus Status
    {
        get => (DropDownStatus)GetValue(StatusProperty);
        set => SetValue(StatusProperty, value);
    }

    [RelayCommand]
    private void RefreshClick()
    {
        // A null SyncChangeCommand makes the ?? yield false, so the click is ignored instead of
        // throwing, and Execute runs only after CanExecute agrees.
        if (SyncChangeCommand?.CanExecute(SyncCommandType.Refresh) ?? false)
        {
            SyncChangeCommand.Execute(SyncCommandType.Refresh);
        }
    }

    [RelayCommand]
    private void ResumeClick()
    {
        if (SyncChangeCommand?.CanExecute(SyncCommandType.Resume) ?? false)
        {
            SyncChangeCommand.Execute(SyncCommandType.Resume);
        }
    }

    [RelayCommand]
    private void PauseClick()
    {
        if (SyncChangeCommand?.CanExecute(SyncCommandType.Pause) ?? false)
        {
            SyncChangeCommand.Execute(SyncCommandType.Pause);
        }
    }

    /// <summary>
    /// Makes WPF look up a theme style keyed by this type instead of the base class's key.
    /// </summary>
    static SyncDropDownButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(SyncDropDownButton),
            new FrameworkPropertyMetadata(typeof(SyncDropDownButton))
        );
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new SyncStatusAutomationPeer(this);
    }

    // Only the name is overridden to carry the current sync status.
    private sealed class SyncStatusAutomationPeer : ExpandableButtonPeer
    {
        public SyncStatusAutomationPeer(SyncDropDownButton owner)
            : base(owner) { }

        protected override string GetNameCore()
        {
            // With content "Syncing" the name is the label, a dash, then "Syncing"; null content
            // leaves the name ending in the dash and a space.
            return $"{Translations.StatusButtonLabel} - {((ContentControl)Owner).Content}";
        }
    }
}
