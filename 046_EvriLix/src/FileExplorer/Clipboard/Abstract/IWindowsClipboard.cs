/*
 * Abstracts the Windows clipboard: it checks for and reads the file-drop list, clears the
 * clipboard and reports the preferred copy-or-move effect.
 */
using System.Collections.Specialized;
using EvriLix.Data.Enums;

namespace EvriLix.FileExplorer.Clipboard.Abstract;

public interface IWindowsClipboard
{
  bool ContainsFileDropList();

  StringCollection GetFileDropList();

  void Clear();

  CopyOrMoveEnum GetPreferredCopyMoveEffect();
}
