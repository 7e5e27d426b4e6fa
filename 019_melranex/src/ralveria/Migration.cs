using System.Threading.Tasks;

namespace ralveria
{
/// <summary>
/// The core's migration of a user's data from the older storage: its state, skipping it, running it, and finding
/// where an item of the old tree went.
/// </summary>
public abstract class Migration
{
    public static MigrationStateTransaction GetState(UserSettings settings) => new NativeCore.UnavailableMigrationStateTransaction();
    public static Transaction Skip(Environment environment) => new NativeCore.UnavailableTransaction();
    public static Transaction Run(byte[] userSignatureKey) => new NativeCore.UnavailableTransaction();
    public static Task<Result<Node>> FindMigratedNode(Uuid itemId, long treeIndex) => NativeCore.FailAsync<Node>();
}
}
