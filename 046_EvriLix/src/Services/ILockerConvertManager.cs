/*
 * Starts converting a source folder into a locker at a new container path.
 */
using System.Threading.Tasks;

namespace EvriLix.Services;

public interface ILockerConvertManager
{
  Task InitFolderToLockerConversion(string sourcePath, string newContainerPath);
}
