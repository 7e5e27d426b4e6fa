/*
 * Defines an attribute with two boolean flags, both required by the constructor and still settable
 * afterwards through their public properties.
 */
using System;

namespace EvriLix.Cloud.Attributes
{
    public class CloudEventAttribute : Attribute
    {
        public bool DuplicateInQueue { get; set; }
        public bool UseSettingsLocker { get; set; }

        public CloudEventAttribute(bool duplicateInQueue, bool useSettingsLocker)
        {
            DuplicateInQueue = duplicateInQueue;
            UseSettingsLocker = useSettingsLocker;
        }
    }
}
