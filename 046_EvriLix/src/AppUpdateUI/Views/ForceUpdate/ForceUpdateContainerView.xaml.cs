namespace EvriLix.AppUpdateUI.Views.ForceUpdate
{
    public partial class ForceUpdateContainerView
    {
        /// <summary>
        /// Only loads the XAML; the container shows its view model's active screen.
        /// </summary>
        public ForceUpdateContainerView()
        {
            InitializeComponent();
        }
    }
}
