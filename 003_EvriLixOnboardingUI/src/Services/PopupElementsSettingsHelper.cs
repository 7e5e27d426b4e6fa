/*
 * Builds ExpandoObject property bags of WPF popup settings, one for the onboarding popup and one
 * for its marker, each returned as a plain object whose keys match Popup property names.
 */
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls.Primitives;
using EvriLix.OnboardingUI.Models;
using EvriLix.OnboardingUI.ViewModels;

namespace EvriLix.OnboardingUI.Services {
    [ExcludeFromCodeCoverage]
    public static class PopupElementsSettingsHelper {
        /// <summary>
        /// Builds a dynamic object with the onboarding popup's settings.
        /// </summary>
        public static object GetPopupSettings(UIElement placementTarget, PopupViewModel viewModel) {
            dynamic settings = new ExpandoObject();

            // MainWindow is read when the method is called, so a call made before the
            // application's main window is set stores null here.
            settings.Owner = System.Windows.Application.Current.MainWindow;
            // With Custom placement, the popup's position comes from the callback supplied by the
            // view model below.
            settings.Placement = PlacementMode.Custom;
            settings.PlacementTarget = placementTarget;
            settings.StaysOpen = true;
            settings.CustomPopupPlacementCallback = viewModel.PlacementCallback;
            settings.AllowsTransparency = true;

            return settings;
        }

        /// <summary>
        /// Builds a dynamic object with the onboarding marker's settings.
        /// </summary>
        public static object GetMarkerSettings(UIElement placementTarget, OnboardingPopupConfigItem item) {
            dynamic settings = new ExpandoObject();

            settings.Owner = System.Windows.Application.Current.MainWindow;
            // Center placement puts the marker over the middle of its target, and the item's
            // custom offsets then shift it from there.
            settings.Placement = PlacementMode.Center;
            settings.PlacementTarget = placementTarget;
            settings.StaysOpen = true;
            settings.AllowsTransparency = true;
            settings.HorizontalOffset = item.CustomHorizontalOffset;
            settings.VerticalOffset = item.CustomVerticalOffset;

            return settings;
        }
    }
}
