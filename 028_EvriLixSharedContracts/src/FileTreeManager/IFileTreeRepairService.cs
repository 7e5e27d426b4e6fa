/*
 * Repairs the file tree asynchronously and takes no arguments.
 */
namespace EvriLix.Shared.Contracts.FileTreeManager;

public interface IFileTreeRepairService
{
    Task RepairFileTree();
}
