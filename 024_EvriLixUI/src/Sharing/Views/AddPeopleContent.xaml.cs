/*
 * Code-behind for a XAML view that, once an AddPeopleViewModel becomes its data context, fills
 * that view model with avatar brushes taken from resources.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvriLix.UI.Sharing.ViewModels;

namespace EvriLix.UI.Sharing.Views;

public partial class AddPeopleContent
{
    public AddPeopleContent()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.Property.Name == nameof(DataContext) && DataContext is AddPeopleViewModel viewModel)
        {
            // This looks up Avatar1Brush through Avatar21Brush. FindResource throws if any of
            // these keys is missing.
            viewModel.AvatarBrushes = Enumerable
                .Range(1, 21)
                .Select(i => (Brush)FindResource($"Avatar{i}Brush"))
                .ToArray();
        }

        base.OnPropertyChanged(e);
    }
}
