using System;
using System.Collections.Generic;

namespace UIComponents.Windows.Models
{
    /// <summary>
    /// One item of the tray menu: a title with the action it runs, or, without a title, a separator.
    /// </summary>
    public class MenuItem
    {
        public MenuItem(string title, Action action)
        {
            Title = title;
            Action = action;
        }

        public string Title { get; }

        public Action Action { get; }

        public bool IsSeparator => Title == null;

        public List<MenuItem> MenuItems { get; } = new List<MenuItem>();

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
    }
}
