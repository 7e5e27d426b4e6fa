/*
 * Forwards the view model's StatusAnnouncement changes to the StatusAnnouncementText element as
 * live region changes, and moves that PropertyChanged subscription whenever the DataContext is
 * swapped. It also runs the view model's LoadedCommand when the view loads.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using EvriLix.UI.Core;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.UI;

/// <summary>
/// Interaction logic for UnlockedContainerView.xaml
/// </summary>
public partial class UnlockedContainerView : UserControl
{
    public UnlockedContainerView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    /// <summary>
    /// Unhooking the old view model stops a replaced instance from still raising announcements on
    /// this view.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is UnlockedContainerViewModel oldVm)
            oldVm.PropertyChanged -= OnViewModelPropertyChanged;
        if (e.NewValue is UnlockedContainerViewModel newVm)
            newVm.PropertyChanged += OnViewModelPropertyChanged;
    }

    /// <summary>
    /// Assumes the DataContext is an UnlockedContainerViewModel; any other value throws on the
    /// cast.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ((UnlockedContainerViewModel)DataContext).LoadedCommand.Execute(null);
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(UnlockedContainerViewModel.StatusAnnouncement))
            StatusAnnouncementText.RaiseLiveRegionChanged();
    }
}
