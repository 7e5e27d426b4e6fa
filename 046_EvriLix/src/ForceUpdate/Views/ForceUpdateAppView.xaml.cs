namespace EvriLix.ForceUpdate.Views
{
    public partial class ForceUpdateAppView
    {
        /// <summary>
        /// Only loads the XAML; the screen's actions are its view model's.
        /// </summary>
        public ForceUpdateAppView()
        {
            InitializeComponent();
        }
    }
}
