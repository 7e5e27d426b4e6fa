/*
 * Holds an encrypted list of container guids as raw bytes.
 */
namespace EvriLix.Api.Contracts.Container
{
    public class EncryptedContainerGuids
    {
        public EncryptedContainerGuids(byte[] guids)
        {
            Guids = guids;
        }

        public byte[] Guids { get; set; }
    }
}
