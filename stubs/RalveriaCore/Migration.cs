// Stand-in for the native core (ralveria): the core's migration of a user's data from the older storage (its state,
// skipping it, running it, finding a migrated item); the core is not in this repository, so each call ends at once
// through NativeCore (Module1.cs beside this file) with a failed result or an unavailable transaction.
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
