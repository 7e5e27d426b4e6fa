/*
 * Tells whether a mouse event is an invalid drag origin: true whenever the left button is up, and
 * with it pressed, true only for the borderCard border, a ScrollViewer, Grid or Thumb.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.Helpers
{
    public static class ExplorerUIOperationsHelper
    {
        public static bool IsInValidDragOrigin(MouseEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed){
                return (e.OriginalSource is Border origBorder && origBorder.Name== "borderCard")||(e.OriginalSource is ScrollViewer) || (e.OriginalSource is Grid) || (e.OriginalSource is Thumb);
            }
            return true;
        }
    }
}
