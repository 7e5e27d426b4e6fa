using System;
using System.Collections.Generic;
using EvriLix.Data.Enums;

namespace UIComponents.Windows.Models
{
    /// <summary>
    /// The tray menu as the tray builds it: a header (sync status and quota) when allowed, whether
    /// the key chain is unlocked, and the menu items.
    /// </summary>
    public class MainMenuInfo
    {
        public List<MenuItem> MenuItems { get; } = new List<MenuItem>();

        public bool IsHeaderInformationAllowed { get; set; }

        public bool IsKeyChainUnlocked { get; set; }

        public string QuotaText { get; set; }

        public LockerStatus SyncStatus { get; private set; }

        public string SyncStatusText { get; private set; }

        /// <summary>
        /// An item without an action is a label, or the parent of the items added to it.
        /// </summary>
        public MenuItem AddMenuItem(string title, Action action = null)
        {
            var menuItem = new MenuItem(title, action);
            MenuItems.Add(menuItem);
            return menuItem;
        }

        public void AddSeparator()
        {
            MenuItems.Add(new MenuItem(null, null));
        }

        public void AddMenuStatus(LockerStatus status, string statusText)
        {
            SyncStatus = status;
            SyncStatusText = statusText;
        }
    }
}
