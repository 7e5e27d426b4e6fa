using System.Threading.Tasks;

namespace EvriLix.UIControls.Interfaces
{
    /// <summary>
    /// A command bar entry that is drawn without a real button, so the bar itself reads these
    /// values and calls OnClick.
    /// </summary>
    public interface ICommandBarButton
    {
        /// <summary>
        /// Lets us control the order of the buttons within the list of buttons, allows us to insert
        /// a button pretty much anywhere
        /// </summary>
        int OrderNo { get; }

        /// <summary>
        /// Determines if the button is Visible. Collapse isn't great for animation, so we use opacity
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Determines if the button is Enabled.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Determines if the tooltip is open to inform the user that the button is disabled.
        /// </summary>
        bool IsToolTipVisible { get; }

        /// <summary>
        /// Since we aren't using the button, it won't be calling the OnClick on the button component, so we do it manually. 
        /// </summary>
        Task OnClick();
    }
}
