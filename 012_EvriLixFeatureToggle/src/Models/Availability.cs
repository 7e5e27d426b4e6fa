/*
 * An inclusive test-group range. A Minimum above Maximum matches no group.
 */
namespace EvriLix.FeatureToggle.Models
{
    public class Availability
    {
        public int Minimum { get; }
        public int Maximum { get; }

        public Availability(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }
}
