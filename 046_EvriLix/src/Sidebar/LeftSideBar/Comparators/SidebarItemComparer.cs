/*
 * Orders sidebar rows by the inherited alphanumeric comparison of a built key. The key is the
 * group number, a hyphen, then the locker's SortName, or the row's Name when there is no locker or
 * SortName is null.
 */
using System;
using EvriLix.Core.Comparators;
using EvriLix.Core.Extensions;
using EvriLix.Sidebar.LeftSideBar.ViewModels;

namespace EvriLix.Sidebar.LeftSideBar.Comparators
{
    public class SidebarItemComparer : AlphaNumericComparer
    {
        private const string GlueBit = "-";

        /// <summary>
        /// Both arguments must be SideBarItemViewModel instances; anything else fails the cast.
        /// </summary>
        public override int Compare(object x, object y)
        {
            return DefaultCompare((SideBarItemViewModel)x, (SideBarItemViewModel)y);
        }

        private int DefaultCompare(SideBarItemViewModel x, SideBarItemViewModel y)
        {
            return Compare(GenerateNameForComparing(x), GenerateNameForComparing(y));
        }

        private string GenerateNameForComparing(SideBarItemViewModel x)
        {
            return Convert.ToInt32(x.Group).ToString() + GlueBit + (x.Item?.SortName() ?? x.Name);
        }
    }
}
