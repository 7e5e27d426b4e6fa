namespace EvriLix.ShareUI.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("EvriLix.ShareUI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap LockerNotificationBadge
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("LockerNotificationBadge", resourceCulture))); }
        }

        /// <summary>
        ///   Looks up a localized string similar to You can't share this item..
        /// </summary>
        internal static string CannotShare
        {
            get { return ResourceManager.GetString("CannotShare", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The link could not be deleted. Please try again..
        /// </summary>
        internal static string FailedToDeleteLinkErrorMessage
        {
            get { return ResourceManager.GetString("FailedToDeleteLinkErrorMessage", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The link could not be generated. Please try again..
        /// </summary>
        internal static string FailedToGenerateLink
        {
            get { return ResourceManager.GetString("FailedToGenerateLink", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to From group {0}.
        /// </summary>
        internal static string FromGroup
        {
            get { return ResourceManager.GetString("FromGroup", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Generating link....
        /// </summary>
        internal static string GeneratingLink
        {
            get { return ResourceManager.GetString("GeneratingLink", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invite people.
        /// </summary>
        internal static string InvitePeople
        {
            get { return ResourceManager.GetString("InvitePeople", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invited to join.
        /// </summary>
        internal static string InvitedToJoin
        {
            get { return ResourceManager.GetString("InvitedToJoin", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Leave locker.
        /// </summary>
        internal static string LeaveLocker
        {
            get { return ResourceManager.GetString("LeaveLocker", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Loading link....
        /// </summary>
        internal static string LoadingLink
        {
            get { return ResourceManager.GetString("LoadingLink", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remove from sidebar.
        /// </summary>
        internal static string RemoveFromSidebarButtonText
        {
            get { return ResourceManager.GetString("RemoveFromSidebarButtonText", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Share locker.
        /// </summary>
        internal static string ShareLockerMenu
        {
            get { return ResourceManager.GetString("ShareLockerMenu", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Editor.
        /// </summary>
        internal static string SharePermissionsEditor
        {
            get { return ResourceManager.GetString("SharePermissionsEditor", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Manager.
        /// </summary>
        internal static string SharePermissionsManager
        {
            get { return ResourceManager.GetString("SharePermissionsManager", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Owner.
        /// </summary>
        internal static string SharePermissionsOwner
        {
            get { return ResourceManager.GetString("SharePermissionsOwner", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Viewer.
        /// </summary>
        internal static string SharePermissionsViewer
        {
            get { return ResourceManager.GetString("SharePermissionsViewer", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Share via link.
        /// </summary>
        internal static string ShareViaLink
        {
            get { return ResourceManager.GetString("ShareViaLink", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Waiting for response.
        /// </summary>
        internal static string WaitingForResponse
        {
            get { return ResourceManager.GetString("WaitingForResponse", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to You can now access the group's lockers.
        /// </summary>
        internal static string YouCanAccessGroupLockers
        {
            get { return ResourceManager.GetString("YouCanAccessGroupLockers", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Your access to the group was removed.
        /// </summary>
        internal static string YourAccessToGroupRemoved
        {
            get { return ResourceManager.GetString("YourAccessToGroupRemoved", resourceCulture); }
        }
            /// <summary>
        ///   Looks up a localized string similar to Accept.
        /// </summary>
        internal static string Accept
        {
            get { return ResourceManager.GetString("Accept", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Decline.
        /// </summary>
        internal static string Decline
        {
            get { return ResourceManager.GetString("Decline", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to A locker was shared with you.
        /// </summary>
        internal static string LockerSharedWithYou
        {
            get { return ResourceManager.GetString("LockerSharedWithYou", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Your invitation to a locker was declined.
        /// </summary>
        internal static string LockerShareRejected
        {
            get { return ResourceManager.GetString("LockerShareRejected", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Your access to a shared locker was removed.
        /// </summary>
        internal static string LockerShareRemoved
        {
            get { return ResourceManager.GetString("LockerShareRemoved", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Your access to a locker has expired.
        /// </summary>
        internal static string LockerAccessExpired
        {
            get { return ResourceManager.GetString("LockerAccessExpired", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to A locker was shared with your group.
        /// </summary>
        internal static string LockerSharedWithGroup
        {
            get { return ResourceManager.GetString("LockerSharedWithGroup", resourceCulture); }
        }
    }
}
