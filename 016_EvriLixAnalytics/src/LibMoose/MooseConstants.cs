/*
 * Holds a shared constant: -1 marks an event with no duration.
 */
namespace EvriLix.Analytics.LibMoose
{
    public class MooseConstants
    {
        public const int NO_DURATION = -1;
    }
}
