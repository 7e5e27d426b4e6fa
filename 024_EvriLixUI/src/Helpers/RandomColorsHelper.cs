/*
 * Picks a random brush colour that stands apart from a set of existing colours. It builds eight
 * HSV candidates, some of them near the complementary hue of existing colours, and converts them
 * to RGB. It then keeps the candidate whose nearest existing colour is farthest away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace EvriLix.UI.Helpers;

public static class RandomColorsHelper
{
	private static readonly Random _colorRandom = new Random();

	public static SolidColorBrush CreateDistinctBrush(Color[] existingColors)
	{
		var randomColors = new List<Color>();
		if (existingColors.Length == 0)
		{
			// With no existing colours, every candidate scores double.MaxValue in MinDistance, so
			// the stable sort keeps this first candidate.
			randomColors.Add(FromHsv(_colorRandom.NextDouble(), 0.7, 0.85));
		}
		else
		{
			// At most four candidates are built this way; base colours are picked at random and
			// may repeat.
			var baseColorsToSelect = Math.Min(existingColors.Length, 4);
			for (var i = 0; i < baseColorsToSelect; i++)
			{
				var baseColor = existingColors[_colorRandom.Next(existingColors.Length)];
				var (hue, saturation, value) = ToHsv(baseColor);
				// Opposite hue plus up to ±0.125 jitter, then wrapped; for example, hue 0.9 gives
				// 1.4 plus jitter, which wraps to about 0.4.
				var newHue = NormalizeHue(hue + 0.5 + ((_colorRandom.NextDouble() - 0.5) * 0.25));
				var newSaturation = Math.Clamp(saturation + ((_colorRandom.NextDouble() - 0.5) * 0.2), 0.45, 0.95);
				var newValue = Math.Clamp(value + ((_colorRandom.NextDouble() - 0.5) * 0.2), 0.55, 0.95);
				randomColors.Add(FromHsv(newHue, newSaturation, newValue));
			}
		}

		// The remaining slots, up to eight, get random hues with saturation 0.6–0.9 and value
		// 0.65–0.95.
		while (randomColors.Count < 8)
		{
			var hue = _colorRandom.NextDouble();
			var saturation = 0.6 + (_colorRandom.NextDouble() * 0.3);
			var value = 0.65 + (_colorRandom.NextDouble() * 0.3);
			randomColors.Add(FromHsv(hue, saturation, value));
		}

		var color = randomColors
		            .OrderByDescending(candidate => MinDistance(candidate, existingColors))
		            .First();

		var brush = new SolidColorBrush(color);
		// Freezing makes the brush read-only and usable from threads other than the one that
		// created it.
		brush.Freeze();
		return brush;
	}

	private static double MinDistance(Color candidate, IReadOnlyList<Color> others)
	{
		if (others.Count == 0)
		{
			return double.MaxValue;
		}

		var minDistance = double.MaxValue;
		foreach (var existingColor in others)
		{
			var deltaRed = candidate.R - existingColor.R;
			var deltaGreen = candidate.G - existingColor.G;
			var deltaBlue = candidate.B - existingColor.B;
			// Squared RGB distance; the square root is skipped because only the ordering matters.
			// The maximum is 3 × 255² = 195075.
			var distance = (deltaRed * deltaRed) + (deltaGreen * deltaGreen) + (deltaBlue * deltaBlue);
			if (distance < minDistance)
			{
				minDistance = distance;
			}
		}

		return minDistance;
	}

	private static double NormalizeHue(double value)
	{
		// C# % keeps the sign of the dividend, so -0.2 stays -0.2 here and becomes 0.8 below.
		value %= 1;
		if (value < 0)
		{
			value += 1;
		}
		return value;
	}

	private static Color FromHsv(double hue, double saturation, double value)
	{
		hue = NormalizeHue(hue);
		var chroma = value * saturation;
		var secondary = chroma * (1 - Math.Abs((((hue * 6) % 2) - 1)));
		var match = value - chroma;
		// The sector 0–5 picks the channel order. For example, hue 0.4 at full saturation and
		// value gives 2.4, which is sector 2 with secondary 0.4, so RGB is (0, 255, 102).
		var (red, green, blue) = (int)(hue * 6) switch
		                         {
			                         0 => (chroma, secondary, 0.0),
			                         1 => (secondary, chroma, 0.0),
			                         2 => (0.0, chroma, secondary),
			                         3 => (0.0, secondary, chroma),
			                         4 => (secondary, 0.0, chroma),
			                         _ => (chroma, 0.0, secondary)
		                         };

		return Color.FromRgb(
			(byte)Math.Clamp((red + match) * 255, 0, 255),
			(byte)Math.Clamp((green + match) * 255, 0, 255),
			(byte)Math.Clamp((blue + match) * 255, 0, 255));
	}

	private static (double hue, double saturation, double value) ToHsv(Color color)
	{
		var red = color.R / 255.0;
		var green = color.G / 255.0;
		var blue = color.B / 255.0;

		var max = Math.Max(red, Math.Max(green, blue));
		var min = Math.Min(red, Math.Min(green, blue));
		var delta = max - min;

		double hue;
		// Grey colours have no hue, so zero is used.
		if (delta == 0)
		{
			hue = 0;
		}
		else if (max == red)
		{
			hue = ((green - blue) / delta + (green < blue ? 6 : 0)) / 6;
		}
		else if (max == green)
		{
			hue = (((blue - red) / delta) + 2) / 6;
		}
		else
		{
			hue = (((red - green) / delta) + 4) / 6;
		}

		var saturation = max.Equals(0) ? 0 : delta / max;
		return (NormalizeHue(hue), saturation, max);
	}
}
