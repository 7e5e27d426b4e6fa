using EvriLix.Data.Enums;

namespace EvriLix.Data.Models
{
    /// <summary>
    /// A tip of the onboarding tour: its text, the view and the element it points at, the app
    /// version it belongs to, where its popup opens, its place in the tour and who sees it.
    /// </summary>
    public class OnboardingItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string ViewName { get; set; }
        public string ElementName { get; set; }
        public string AppVersion { get; set; }
        public PlacementEnum PopupPlacement { get; set; }
        public string PopupName { get; set; }
        public int Sort { get; set; }
        public OnboardingItemVisibilityEnum Visibility { get; set; }
        public double CustomHorizontalOffset { get; set; }
        public double CustomVerticalOffset { get; set; }

        /// <summary>
        /// The element of the open view that the tip points at, once it is found.
        /// </summary>
        public object Element { get; set; }
    }
}
