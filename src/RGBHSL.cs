/*
 * Sets a colour's HSL lightness with the standard HSL-to-RGB formula: SetBrightness derives q and
 * p, and Channel turns them into each 0..255 component.
 */
using System;
using System.Drawing;

namespace EnvoyWatch
{
	public class RGBHSL
	{
		/// <summary>
		/// Keeps the colour's hue and saturation and sets its HSL lightness, clamped to 0..1.
		/// </summary>
		public static Color SetBrightness(Color c, double brightness)
		{
			double l = Math.Max(0.0, Math.Min(1.0, brightness));
			double s = c.GetSaturation();
			double h = c.GetHue() / 360.0;
			// For pure red with l=0.5 and s=1, q=1 and p=0, so Channel gives 255, 0 and 0.
			double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
			double p = 2 * l - q;
			return Color.FromArgb(c.A, Channel(p, q, h + 1.0 / 3), Channel(p, q, h), Channel(p, q, h - 1.0 / 3));
		}

		private static int Channel(double p, double q, double t)
		{
			if (t < 0) t += 1;
			if (t > 1) t -= 1;
			double v;
			if (t < 1.0 / 6) v = p + (q - p) * 6 * t;
			else if (t < 0.5) v = q;
			else if (t < 2.0 / 3) v = p + (q - p) * (2.0 / 3 - t) * 6;
			else v = p;
			return (int)Math.Round(v * 255);
		}
	}
}
