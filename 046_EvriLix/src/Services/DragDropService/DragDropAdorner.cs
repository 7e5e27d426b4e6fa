using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace EvriLix.Services.DragDropService;

/// <summary>
/// The ghost of the dragged items over the explorer: the first item's icon and name (with the
/// count when there are more), drawn at the mouse less the offset where the item was grabbed.
/// </summary>
public class DragDropAdorner : Adorner
{
  public static readonly Size GhostSize = new Size(200, 40);

  private readonly IDragItem[] _items;
  private readonly Point _offset;
  private Point _position;

  public DragDropAdorner(UIElement adornedElement, IDragItem[] items, Point offset) : base(adornedElement)
  {
    _items = items;
    _offset = offset;
    IsHitTestVisible = false;
    UpdatePosition();
  }

  public void UpdatePosition()
  {
    _position = Mouse.GetPosition(AdornedElement) - (Vector)_offset;
    InvalidateVisual();
  }

  protected override void OnRender(DrawingContext drawingContext)
  {
    var first = _items?.FirstOrDefault();
    if (first == null)
      return;

    var bounds = new Rect(_position, GhostSize);
    drawingContext.PushOpacity(0.7);
    drawingContext.DrawRectangle(SystemColors.HighlightBrush, null, bounds);

    var iconSize = GhostSize.Height - 8;
    if (first.Icon != null)
      drawingContext.DrawImage(first.Icon, new Rect(_position.X + 4, _position.Y + 4, iconSize, iconSize));

    var text = _items.Length > 1 ? $"{first.Name} (+{_items.Length - 1})" : first.Name;
    var formatted = new FormattedText(text ?? string.Empty, System.Globalization.CultureInfo.CurrentUICulture,
      FlowDirection.LeftToRight, new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
      SystemFonts.MessageFontSize, SystemColors.HighlightTextBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip)
    {
      MaxTextWidth = GhostSize.Width - iconSize - 12,
      MaxLineCount = 1,
      Trimming = TextTrimming.CharacterEllipsis
    };
    drawingContext.DrawText(formatted, new Point(_position.X + iconSize + 8, _position.Y + (GhostSize.Height - formatted.Height) / 2));
    drawingContext.Pop();
  }
}
