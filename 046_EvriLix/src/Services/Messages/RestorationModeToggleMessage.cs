/*
 * Message whose settable ToggledOn flag tells whether restoration mode was switched on or off.
 */
namespace EvriLix.Services.Messages {
    public class RestorationModeToggleMessage
    {
        public bool ToggledOn { get; set; }

        public RestorationModeToggleMessage(bool toggledOn)
        {
            ToggledOn = toggledOn;
        }
    }
}
