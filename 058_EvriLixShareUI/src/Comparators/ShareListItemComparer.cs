/*
 * Sorts share list rows. When two rows are not both ShareListItemViewModel, they compare as equal.
 */
using EvriLix.Core.Comparators;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.ShareUI.Enums;

namespace EvriLix.ShareUI.Comparators;

public class ShareListItemComparer : AlphaNumericComparer
{
    public override int Compare(object? x, object? y)
    {
        if (x is ShareListItemViewModel xShare && y is ShareListItemViewModel yShare)
        {
            return Compare(xShare, yShare);
        }

        return 0;
    }

    /// <summary>
    /// Rules, in order: the Owner permission comes first. For other differing permissions, IsSelf
    /// rows come first, and ties fall back to ShareReceiver. For equal permissions, AcceptedUser
    /// comes before WaitingForUserResponse, which comes before other statuses, and ties fall back
    /// to ShareReceiver. Example: an Editor row that is not self against a Viewer row that is self
    /// returns 1, so the self row sorts first.
    /// </summary>
    private int Compare(ShareListItemViewModel x, ShareListItemViewModel y)
    {
        if (x.CurrentSharePermission != y.CurrentSharePermission)
        {
            if (x.CurrentSharePermission == SharePermission.Owner)
            {
                return -1;
            }

            if (y.CurrentSharePermission == SharePermission.Owner)
            {
                return 1;
            }
            
            // IsSelf is a bool, so this block always returns when permissions differ. Share status
            // is ranked only when permissions are equal.
            if (x.IsSelf == y.IsSelf)
            {
                return base.Compare(x.ShareReceiver, y.ShareReceiver);
            }

            if (x.IsSelf)
            {
                return -1;
            }

            if (y.IsSelf)
            {
                return 1;
            }
        }

        if (x.ShareStatus == y.ShareStatus)
        {
            return base.Compare(x.ShareReceiver, y.ShareReceiver);
        }

        if (x.ShareStatus == UIShareStatus.AcceptedUser)
        {
            return -1;
        }

        if (y.ShareStatus == UIShareStatus.AcceptedUser)
        {
            return 1;
        }

        if (x.ShareStatus == UIShareStatus.WaitingForUserResponse)
        {
            return -1;
        }

        if (y.ShareStatus == UIShareStatus.WaitingForUserResponse)
        {
            return 1;
        }

        return base.Compare(x.ShareReceiver, y.ShareReceiver);
    }
}
