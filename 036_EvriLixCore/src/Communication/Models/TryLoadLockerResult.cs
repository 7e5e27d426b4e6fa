/*
 * Returns a LockerLoadResult and decrypted path; the code sent to JsonResponse is always NoError
 * whatever errorMessage holds, and omitted strings default to empty rather than null.
 */
namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;
    using EvriLix.Data.Enums;

    public class TryLoadLockerResult : JsonResponse
    {
        [JsonConstructor]
        public TryLoadLockerResult(LockerLoadResult loadResult, string errorMessage = "", string decryptedPath = "") : base(ErrorCode.NoError, errorMessage)
        {
            LoadResult = loadResult;
            DecryptedPath = decryptedPath;
        }

        public LockerLoadResult LoadResult { get; set; }

        public string DecryptedPath { get; set; }
    }
}
