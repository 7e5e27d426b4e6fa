/*
 * Converts an Availability to and from one JSON string of the form "min-max", so a minimum of 2
 * and a maximum of 5 become "2-5".
 */
using System;
using EvriLix.FeatureToggle.Models;
using Newtonsoft.Json;

namespace EvriLix.FeatureToggle.Converters
{
    public class AvailabilityConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            Availability availability = (Availability) value;
            // Minimum goes first so that ReadJson gets it back from the first part of the split.
            writer.WriteValue($"{availability.Minimum}-{availability.Maximum}");
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue,
            JsonSerializer serializer)
        {
            // Parse the availability range (X-Y)
            string[]? availabilityRange = ((string?) reader.Value)?.Split('-');
            // A null token value gives null instead of an Availability.
            if (availabilityRange is null) return null;
            int min = Int32.Parse(availabilityRange[0]);
            int max = Int32.Parse(availabilityRange[1]);
            return new Availability(min, max);
        }

        public override bool CanConvert(Type objectType)
        {
            // Only the exact Availability type matches, not types derived from it.
            return objectType == typeof(Availability);
        }
    }
}
