/*
 * Contract for UI element events: click, hover and show. Each identifies the element by item type,
 * a form reference string, an item name and an item value, and returns an AnalyticsAppResult for
 * the caller to check.
 */
using EvriLix.Analytics.Enums;

namespace EvriLix.Analytics.Interfaces.MooseAnalytics.UserInterface.UiElement
{
    public interface IMooseUiElementEventsService
    {
        AnalyticsAppResult UiElementClick(
            DalnerioUserInterfaceItemType itemType,
            string formReference,
            string itemName,
            string itemValue
        );

        AnalyticsAppResult UiElementHover(
            DalnerioUserInterfaceItemType itemType,
            string formReference,
            string itemName,
            string itemValue
        );

        AnalyticsAppResult UiElementShow(
            DalnerioUserInterfaceItemType itemType,
            string formReference,
            string itemName,
            string itemValue
        );
    }
}
