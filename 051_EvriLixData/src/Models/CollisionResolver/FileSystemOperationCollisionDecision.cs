using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.CollisionResolver
{
    /// <summary>
    /// The answer to a name conflict; with RememberSelection it stands for every later conflict of
    /// the same level in the operation.
    /// </summary>
    public class FileSystemOperationCollisionDecision
    {
        public FileSystemOperationCollisionDecisionAction Action { get; set; }
        public bool RememberSelection { get; set; }
    }

}
