/*
 * Pairs a sidebar icon refresh type with the explorer items it covers; both fields are readonly
 * and are set once in the constructor.
 */
using System;

using EvriLix.FileExplorer.ViewModels;
using EvriLix.Sidebar.SelectedItemInfo.Enums;

namespace EvriLix.Sidebar.SelectedItemInfo.Models
{
    public class SidebarIconRefreshItem
    {
        public readonly SidebarIconRefreshType Type;
        public readonly FileExplorerItem[] Items;

        public SidebarIconRefreshItem(SidebarIconRefreshType type, FileExplorerItem[] items)
        {
            this.Type = type;
            this.Items = items;
        }
    }
}
