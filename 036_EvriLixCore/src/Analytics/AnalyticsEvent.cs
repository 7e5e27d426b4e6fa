/*
 * Carries one analytics event's category, action, label, numeric value and custom fields. Only
 * Label can change after construction. The constructor stores its arguments as given; when they
 * are omitted, Value and Cm1 stay null and Cd2 and Cd3 are empty.
 */
namespace EvriLix.Core.Analytics
{
    public class AnalyticsEvent
    {
        public string Category { get; }

        public string Action { get; }

        public string Label { get; set; }

        public ulong? Value { get; }

        public int? Cm1 { get; }

        public string Cd2 { get; }

        public string Cd3 { get; }

        public AnalyticsEvent(string category, string action, string label, ulong? value = null, int? cm1 = null, string cd2 = "", string cd3 = "")
        {
            Category = category;
            Action = action;
            Label = label;
            Value = value;
            Cm1 = cm1;
            Cd2 = cd2;
            Cd3 = cd3;
        }
    }
}
