/*
 * Draws a click ripple. When the PART_Canvas part exists, each left press adds an ellipse to it,
 * grows that ellipse outward from the press point while fading it, and removes it when the
 * animation ends. The canvas is clipped to the control's rounded bounds, and the clip is refreshed
 * on template apply, on resize and on a CornerRadius change. The control takes no keyboard focus
 * and exposes a trimmed automation peer.
 */
using R3;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace EvriLix.UI.Core {
	[TemplatePart(Name = TemplatePartName, Type = typeof(Canvas))]
	public class Ripple : ContentControl {
		/// <summary>
		/// Reports the ripple as a non-control element. Its children are dropped when the templated
		/// parent is a ContentControl whose Content is a string; otherwise the base children are
		/// returned.
		/// </summary>
		private sealed class RippleAutomationPeer : FrameworkElementAutomationPeer {
			public RippleAutomationPeer(Ripple owner) : base(owner) { }

			protected override bool IsControlElementCore() => false;

			protected override List<AutomationPeer> GetChildrenCore() {
				bool isLabelAttachmentHost = (Owner as FrameworkElement)?.TemplatedParent is ContentControl cc
				                          && cc.Content is string;

				return isLabelAttachmentHost
					? new List<AutomationPeer>()
					: base.GetChildrenCore() ?? new List<AutomationPeer>();
			}
		}

		private const string TemplatePartName = "PART_Canvas";

		/// <summary>
		/// Overriding these defaults keeps the ripple out of focus and tab order, so Tab skips it.
		/// </summary>
		static Ripple() {
			FocusableProperty.OverrideMetadata(typeof(Ripple), new FrameworkPropertyMetadata(false));
			IsTabStopProperty.OverrideMetadata(typeof(Ripple), new FrameworkPropertyMetadata(false));
		}

		public static readonly DependencyProperty RippleColorProperty = DependencyProperty.Register(
			"RippleColor",
			typeof(Brush),
			typeof(Ripple),
			new PropertyMetadata(Brushes.White)
		);

		public Brush RippleColor {
			get => (Brush)GetValue(RippleColorProperty);
			set => SetValue(RippleColorProperty, value);
		}

		public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
			"Duration",
			typeof(TimeSpan),
			typeof(Ripple),
			new PropertyMetadata(TimeSpan.FromMilliseconds(600))
		);

		public TimeSpan Duration {
			get => (TimeSpan)GetValue(DurationProperty);
			set => SetValue(DurationProperty, value);
		}

		public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
			"CornerRadius",
			typeof(CornerRadius),
			typeof(Ripple),
			new PropertyMetadata(default(CornerRadius), CornerRadiusChanged)
		);

		public CornerRadius CornerRadius {
			get => (CornerRadius)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}

		protected override AutomationPeer OnCreateAutomationPeer() {
			return new RippleAutomationPeer(this);
		}

		/// <summary>
		/// Both fields are set in OnApplyTemplate. Until then, presses draw nothing and clip
		/// updates are skipped.
		/// </summary>
		private Canvas? _canvas;
		private RectangleGeometry? _clip;

		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			_canvas = GetTemplateChild(TemplatePartName) as Canvas;
			// A fresh clip is created on each template application and attached only if the canvas
			// part exists.
			_clip   = new RectangleGeometry();
			if (_canvas is not null) _canvas.Clip = _clip;
			UpdateClipGeometry(RenderSize);
		}

		/// <summary>
		/// Because this is the tunnelling preview event, the ripple starts before child elements
		/// handle the press.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
			base.OnPreviewMouseLeftButtonDown(e);
			if (_canvas is null) return;

			var point = e.GetPosition(this);

			// The ellipse starts at zero size at the press point and ignores hit testing, so it
			// never intercepts later clicks.
			var ellipse = new Ellipse {
				Fill               = RippleColor,
				Width              = 0,
				Height             = 0,
				Opacity            = .5,
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment   = VerticalAlignment.Top,
				IsHitTestVisible    = false,
			};

			_canvas.Children.Add(ellipse);

			double width  = ActualWidth;
			double height = ActualHeight;

			// The diameter is twice the distance to the farthest corner, so the circle covers the
			// whole control at full size. Example: in a 100×40 control pressed at (10,10), the
			// farthest corner (100,40) is about 94.9 away, so maxEnd is about 189.7.
			double maxEnd = Math.Max(
				Math.Max(Dist(point, new Point(0,     0)),      Dist(point, new Point(width, 0))),
				Math.Max(Dist(point, new Point(0,     height)), Dist(point, new Point(width, height)))
			) * 2;

			Canvas.SetLeft(ellipse, point.X);
			Canvas.SetTop(ellipse,  point.Y);

			var storyboard = new Storyboard();

			var widthAnim = new DoubleAnimation(0, maxEnd, Duration);
			Storyboard.SetTarget(widthAnim, ellipse);
			Storyboard.SetTargetProperty(widthAnim, new PropertyPath("Width"));

			var heightAnim = new DoubleAnimation(0, maxEnd, Duration);
			Storyboard.SetTarget(heightAnim, ellipse);
			Storyboard.SetTargetProperty(heightAnim, new PropertyPath("Height"));

			// Moving Left and Top by half the growth keeps the circle centred on the press point.
			// In the example, Left goes from 10 to about -84.9.
			var leftAnim = new DoubleAnimation(point.X, point.X - maxEnd / 2, Duration);
			Storyboard.SetTarget(leftAnim, ellipse);
			Storyboard.SetTargetProperty(leftAnim, new PropertyPath("(Canvas.Left)"));

			var topAnim = new DoubleAnimation(point.Y, point.Y - maxEnd / 2, Duration);
			Storyboard.SetTarget(topAnim, ellipse);
			Storyboard.SetTargetProperty(topAnim, new PropertyPath("(Canvas.Top)"));

			var opacityAnim = new DoubleAnimation(0.5, 0, Duration);
			Storyboard.SetTarget(opacityAnim, ellipse);
			Storyboard.SetTargetProperty(opacityAnim, new PropertyPath("Opacity"));

			storyboard.Children.Add(widthAnim);
			storyboard.Children.Add(heightAnim);
			storyboard.Children.Add(leftAnim);
			storyboard.Children.Add(topAnim);
			storyboard.Children.Add(opacityAnim);
			// Each press owns its own ellipse and storyboard, so overlapping ripples are each
			// removed when their own animation completes.
			storyboard.Completed += (_, _) => _canvas.Children.Remove(ellipse);
			storyboard.Begin();
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
			base.OnRenderSizeChanged(sizeInfo);
			UpdateClipGeometry(sizeInfo.NewSize);
		}

		private static double Dist(Point p1, Point p2) =>
			Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));

		private void UpdateClipGeometry(Size size) {
			if (_clip is null) return;
			_clip.Rect    = new Rect(0, 0, size.Width, size.Height);
			// Only the top-left radius is used, for both X and Y, so all four clip corners share
			// it.
			var radius    = CornerRadius.TopLeft;
			_clip.RadiusX = radius;
			_clip.RadiusY = radius;
		}

		private static void CornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d is Ripple ripple) ripple.UpdateClipGeometry(ripple.RenderSize);
		}

	}

}
