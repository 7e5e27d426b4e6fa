namespace EvriLix.Data.Enums {

    /// <summary>
    /// Values are explicit from 0 to 3; Default is 0, separate from Freemium.
    /// </summary>
    public enum UserPlan {
        Default = 0,
        Freemium = 1,
        Premium = 2,
        Business = 3,
        /// <summary>The share-via-link tab's name for a business (organization) plan.</summary>
        Organization = Business
    }
}
