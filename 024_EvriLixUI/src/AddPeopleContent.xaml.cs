/*
 * Code-behind that, whenever its data context changes to an AddPeopleViewModel, gives that view
 * model the avatar brushes from resources.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvriLix.UI;

public partial class AddPeopleContent
{
    public AddPeopleContent() => InitializeComponent();

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.Property.Name == "DataContext")
        {
            if (DataContext is AddPeopleViewModel viewModel)
            {
                // FindResource throws if any of the 21 brush keys is missing.
                viewModel.AvatarBrushes = Enumerable.Range(1, 21)
                    .Select(i => (Brush)FindResource($"Avatar{i}Brush"))
                    .ToArray();
            }
        }

        base.OnPropertyChanged(e);
    }
}
