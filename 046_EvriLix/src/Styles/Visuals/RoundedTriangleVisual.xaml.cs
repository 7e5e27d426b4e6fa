/*
 * Code-behind for the rounded triangle visual, adding a Color brush dependency property with no
 * default, so it reads null until set.
 */
using System.Windows;
using System.Windows.Media;

namespace EvriLix.Styles.Visuals
{
    public partial class RoundedTriangleVisual
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Brush), typeof(RoundedTriangleVisual));

        public Brush Color
        {
            get => (Brush)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }



        public RoundedTriangleVisual()
        {
            InitializeComponent();
        }
    }
}
