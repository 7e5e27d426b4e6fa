/*
 * Code-behind that raises a live-region change on the status announcement text whenever the
 * current UnlockedContainerViewModel reports a new StatusAnnouncement value.
 */
using System.Windows;
using System.Windows.Controls;
using EvriLix.UI.Containers.ViewModels;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.UI.Containers.Views;

public partial class UnlockedContainerView
{
    public UnlockedContainerView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unsubscribing from the old view model stops a replaced one from still triggering
        // announcements and from being kept alive by this view.
        if (e.OldValue is UnlockedContainerViewModel oldViewModel)
            oldViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        if (e.NewValue is UnlockedContainerViewModel newViewModel)
            newViewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(UnlockedContainerViewModel.StatusAnnouncement))
        {
            StatusAnnouncementText.RaiseLiveRegionChanged();
        }
    }
}
