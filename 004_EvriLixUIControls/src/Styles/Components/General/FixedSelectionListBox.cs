using System.Windows.Controls;

namespace EvriLix.UIControls.Styles.Components.General
{
    /// <summary>
    /// A list box whose picked items stay selected side by side: each one is unselected on its own,
    /// by a click or by its owner.
    /// </summary>
    public class FixedSelectionListBox : ListBox
    {
        public FixedSelectionListBox()
        {
            SelectionMode = SelectionMode.Multiple;
        }
    }
}
