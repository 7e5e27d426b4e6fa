namespace EvriLix.ForceUpdate.Views
{
    public partial class ForceUpdateRestartDeviceView
    {
        /// <summary>
        /// Only loads the XAML; the screen's actions are its view model's.
        /// </summary>
        public ForceUpdateRestartDeviceView()
        {
            InitializeComponent();
        }
    }
}
