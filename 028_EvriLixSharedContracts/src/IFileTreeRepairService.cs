/*
 * Declares one asynchronous operation that repairs the file tree.
 */
namespace EvriLix.Shared.Contracts;

public interface IFileTreeRepairService
{
    Task RepairFileTree();
}
