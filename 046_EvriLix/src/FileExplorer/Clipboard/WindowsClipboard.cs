/*
 * Wraps the WPF clipboard for file drop lists. It also reads the shell's Preferred DropEffect
 * format to tell whether pasted files should be copied or moved.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using EvriLix.Data.Enums;
using EvriLix.FileExplorer.Clipboard.Abstract;
using EvriLix.SystemBase.Utils;
using WPFClipboard = System.Windows.Clipboard;

namespace EvriLix.FileExplorer.Clipboard
{
    [AppScope(typeof(IWindowsClipboard))]
    [ExcludeFromCodeCoverage]
    public class WindowsClipboard : IWindowsClipboard
    {
        private const string PREFERRED_DROP_EFFECT_FIELD = "Preferred DropEffect";

        public bool ContainsFileDropList()
        {
            return WPFClipboard.ContainsFileDropList();
        }

        public StringCollection GetFileDropList()
        {
            return WPFClipboard.GetFileDropList();
        }

        public void Clear()
        {
            WPFClipboard.Clear();
        }

        public CopyOrMoveEnum GetPreferredCopyMoveEffect()
        {
            // The format is read only as a MemoryStream; missing data, or data of any other type,
            // yields None.
            MemoryStream stream = WPFClipboard.GetData(PREFERRED_DROP_EFFECT_FIELD) as MemoryStream;

            if (stream == null)
            {
                return CopyOrMoveEnum.None;
            }

            byte[] buffer = new byte[4];
            // The effect is stored as a four-byte integer; a stream with fewer bytes yields None.
            if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                return CopyOrMoveEnum.None;
            }

            DragDropEffects dragDropEffect = (DragDropEffects)BitConverter.ToInt32(buffer, 0);

            // Move is checked first, so a value with both Copy (1) and Move (2) set, that is 3,
            // maps to Move.
            if (dragDropEffect.HasFlag(DragDropEffects.Move))
            {
                return CopyOrMoveEnum.Move;
            }

            if (dragDropEffect.HasFlag(DragDropEffects.Copy))
            {
                return CopyOrMoveEnum.Copy;
            }

            return CopyOrMoveEnum.None;
        }
    }
}
