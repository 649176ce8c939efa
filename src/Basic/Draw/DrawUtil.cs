/*
 * Builds brushes and pens and keeps each one in the Memory.Garbage store under a string key made
 * from its kind, settings, ARGB value and the calling thread's hash code, reusing a stored object
 * when the lookup returns one. Every lookup and insertion runs under a lock on the Garbage type.
 * Contrast brushes pair a color with ColorUtils.Contrast of it, and contrasted pens paint through
 * such a brush.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Drawing.Drawing2D;

using Memory = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw
{
    public static class DrawUtil
	{
		#region Publics

		public static SolidBrush CreateBrush(Color color)
		{
			// The thread's hash code in the key keeps one cached instance per thread for the same
			// color.
			string key = "SolidBrush" + color.ToArgb() + ":" + Thread.CurrentThread.GetHashCode();
			lock (typeof(Memory.Garbage))
			{
				// If something other than a SolidBrush sits under this key, the as-cast gives null
				// and a new brush replaces it.
				SolidBrush brush = Memory.Garbage.Get(key) as SolidBrush;

				if (brush == null)
				{
					brush = new SolidBrush(color);
					Memory.Garbage.Put(key, brush);
				}

				return brush;
			}
		}

		public static Brush CreateBrush(Color color, bool contrasted)
		{
			if (contrasted)
				return CreateContrastBrush(color);
			else
				return CreateBrush(color);
		}
		public static Brush CreateBrush(Color color, int brightness)
		{
			// The 0–255 brightness becomes a fraction; for example, 51 passes 0.2 to Brighter.
			color = ColorUtils.Brighter(color, brightness / 255f);
			return CreateBrush(color);
		}

		private static Brush CreateContrastBrush(Color color)
		{
			string key = "ContrastBrush" + color.ToArgb() + ":" + Thread.CurrentThread.GetHashCode();
			lock (typeof(Memory.Garbage))
			{
				Brush brush = (Brush)Memory.Garbage.Get(key);

				if (brush == null)
				{
					// The shown code never sets this flag to true, so the hatch branch runs.
					if (useGradient)
					{
						brush = new LinearGradientBrush(new Point(0, 0), new Point(1, 2), color, ColorUtils.Contrast(color));
						((LinearGradientBrush)brush).GammaCorrection = true;
					}
					else
					{
						brush = new HatchBrush(HatchStyle.Percent50, color, ColorUtils.Contrast(color));
					}
					Memory.Garbage.Put(key, brush);
				}

				return brush;
			}
		}
		#endregion

		#region Pens

		public static Pen CreatePen(Color color)
		{
			return CreatePen(color, DashStyle.Solid, 1f);
		}
		public static Pen CreatePen(Color color, float lineWidth)
		{
			return CreatePen(color, DashStyle.Solid, lineWidth);
		}
		public static Pen CreatePen(Color color, DashStyle lineStyle, float lineWidth)
		{
			return CreatePen(color, lineStyle, lineWidth, false);
		}
		public static Pen CreatePen(Color color, DashStyle lineStyle, float lineWidth, bool contrasted)
		{
			return CreatePen(color, lineStyle, lineWidth, contrasted, true);
		}
		public static Pen CreatePen(Color color, DashStyle lineStyle, float lineWidth, bool contrasted, bool rounded)
		{
			// A contrasted width of 1 becomes 2, and the raised width is what goes into the key.
			if (contrasted)
				lineWidth = Math.Max(lineWidth, 2);

			string key = "Pen" + contrasted + rounded + color.ToArgb() + lineStyle.GetHashCode() + lineWidth + ":" + Thread.CurrentThread.GetHashCode();
			lock (typeof(Memory.Garbage))
			{
				Pen pen = (Pen)Memory.Garbage.Get(key);

				if (pen == null)
				{
					if (contrasted)
					{
						// This re-enters the lock already held here, which a Monitor lock allows
						// on the same thread.
						Brush brush = CreateContrastBrush(color);
						pen = new Pen(brush, lineWidth);
					}
					else
						pen = new Pen(color, lineWidth);

					pen.DashStyle = lineStyle;
					if (rounded)
						pen.LineJoin = LineJoin.Round;

					Memory.Garbage.Put(key, pen);
				}

				return pen;
			}
		}
		#endregion

		/// <summary>
		/// Chooses a gradient over a 50% hatch for contrast brushes.
		/// </summary>
		private static bool useGradient = false;
    }
}
