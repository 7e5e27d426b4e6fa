/*
 * Orders access-list entries for display: an Owner comes first, then entries whose ItemType is
 * AcceptedUser, then everyone else, with ties broken by the inherited alphanumeric comparison of
 * the emails. The object overload is the one a custom list sort calls. It passes typed pairs on
 * and reports any other pair as equal (0).
 */
using EvriLix.Core.Comparators;
using EvriLix.ShareUI.Enums;
using EvriLix.UserAccess.Enums;
using EvriLix.UserAccess.ViewModels;
using UIShareItemType = EvriLix.ShareUI.Enums.UIShareStatus;

namespace EvriLix.UserAccess.Comparators
{
    public class AccessListItemComparer : AlphaNumericComparer
    {
        public override int Compare(object x, object y)
        {
            if (x is AccessListItemViewModel itemVmX && y is AccessListItemViewModel itemVmY)
            {
                return Compare(itemVmX, itemVmY);
            }

            return 0;
        }

        private int Compare(AccessListItemViewModel x, AccessListItemViewModel y)
        {
            SharePermission? typeFromX = x.UserPermission;
            SharePermission? typeFromY = y.UserPermission;
            
            if (typeFromX == SharePermission.Owner)
            {
                // Two owners are ordered by email. An owner placed before a non-owner returns -1,
                // and the mirror case below returns 1.
                return typeFromY == SharePermission.Owner ? base.Compare(x.Email, y.Email) : -1;
            }

            if (typeFromY == SharePermission.Owner)
            {
                return 1;
            }
            
            // The AcceptedUser rule only applies when the two types differ, so two entries with
            // the same type fall through to the email comparison.
            if (x.ItemType != y.ItemType)
            {
                if (x.ItemType == UIShareItemType.AcceptedUser)
                {
                    return -1;
                }

                if (y.ItemType == UIShareItemType.AcceptedUser)
                {
                    return 1;
                }
            }
            

            return base.Compare(x.Email, y.Email);
        }
    }
}
