/*
 * Wraps a single unsigned count, set through the constructor or changed afterwards.
 */
namespace EvriLix.Api.Contracts
{
    public class Counts
    {
        public Counts(uint count)
        {
            Count = count;
        }

        public uint Count { get; set; }
    }
}
