namespace EvriLix.Data.Enums {

    /// <summary>
    /// Days is explicitly 0 and Months follows as 1.
    /// </summary>
    public enum TimeInterval {
        Days = 0,
        Months,

        // Another version's names (the feedback delays).
        Day = Days,
        Month = Months
    }
}
