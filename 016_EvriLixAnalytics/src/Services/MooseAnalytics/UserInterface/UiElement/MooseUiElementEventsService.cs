/*
 * Reports clicks, hovers and shows of user interface elements, each through the base class's
 * four-argument SendAnalytics, which skips the native call when stats sharing is off.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseAnalytics.UserInterface.UiElement;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Contracts;

namespace EvriLix.Analytics.Services.MooseAnalytics.UserInterface.UiElement
{
    public class MooseUiElementEventsService : MooseEventsService, IMooseUiElementEventsService
    {
        public MooseUiElementEventsService(IUserSettingsManager userSettingsManager) : base(userSettingsManager)
        {
        }

        /// <summary>
        /// The method takes itemType first but sends formReference, itemName, itemType, itemValue,
        /// and it is this sent order that reaches the native function. For example,
        /// UiElementClick(type, "form", "name", "value") sends "form", "name", type, "value".
        /// </summary>
        public AnalyticsAppResult UiElementClick(
            DalnerioUserInterfaceItemType itemType,
            string formReference,
            string itemName,
            string itemValue)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_userInterface_uiItems_click,
                formReference,
                itemName,
                itemType,
                itemValue,
                LogSendingAnalyticsFailure);
        }

        /// <summary>
        /// Uses the same reordering as UiElementClick, so a change to one method's argument order
        /// needs the same change in the other two.
        /// </summary>
        public AnalyticsAppResult UiElementHover(
            DalnerioUserInterfaceItemType itemType,
            string formReference,
            string itemName,
            string itemValue)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_userInterface_uiItems_hover,
                formReference,
                itemName,
                itemType,
                itemValue,
                LogSendingAnalyticsFailure);
        }

        public AnalyticsAppResult UiElementShow(
            DalnerioUserInterfaceItemType itemType,
            string formReference,
            string itemName,
            string itemValue)
        {
            return SendAnalytics(
                moosedalneriocsharp.dalnerio_send_userInterface_uiItems_show,
                formReference,
                itemName,
                itemType,
                itemValue,
                LogSendingAnalyticsFailure);
        }
    }
}
