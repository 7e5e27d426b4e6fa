namespace EvriLix.ForceUpdate.Views
{
    public partial class ForceUpdateRestartToUpdateView
    {
        /// <summary>
        /// Only loads the XAML; the screen's actions are its view model's.
        /// </summary>
        public ForceUpdateRestartToUpdateView()
        {
            InitializeComponent();
        }
    }
}
