namespace EvriLix.ForceUpdate.Views
{
    public partial class ForceUpdatingView
    {
        /// <summary>
        /// Only loads the XAML; the screen's actions are its view model's.
        /// </summary>
        public ForceUpdatingView()
        {
            InitializeComponent();
        }
    }
}
