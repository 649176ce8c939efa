using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
	/// <summary>Quick and nasty implementation.</summary>
	#region
	
	public class ScaleBar
		: BasicUIPanel
	{
		private Range range;
		private int tickCount;

		#endregion

		#region constants
		const int BORDER	= 12;
		#endregion

		#region Properties

		//
		// Properties
		//

		/// <summary>
		/// Default size of the scale bar.
		/// </summary>
		protected override Size DefaultSize
		{
			get { return new Size(100, 16); }
		}

		#endregion

		#region Constructors
		//
		// constructors
		//

		/// <summary>
		/// Create a scale bar.
		/// </summary>
		/// <param name="aRange">The range of the slider</param>
		/// <param name="ticks">Number of ticks on the scale</param>
		public ScaleBar(Range aRange, int ticks)
		{
			range = aRange;
			tickCount = ticks;
			SetStyle(ControlStyles.ResizeRedraw, true);
			BackColor = MIPColors.BUTTON_SELECTED_BACKGROUND;
		}

		#endregion

		#region methods

		//
		// Methods
		//

		/// <summary>Paint the scale - keeping simple and straight forward</summary>
		protected override void OnPaint(PaintEventArgs ev) {
			base.OnPaint(ev);

			// we have some leeway, so ignore ClipRectangle
			int	span	= Size.Width - (2 * BORDER);

			// The font is sized from the client height in pixels, so a 16 pixel bar gets 14 pixel
			// text; a client height of 2 or less gives a non-positive size.
			using (Font	font = new Font(FontFactory.PreferredFontName, ClientSize.Height - 2, FontStyle.Bold, GraphicsUnit.Pixel))
			for (int i = 0 ; i < tickCount ; i++) {
				// Labels are spread evenly from Low to High; tickCount must be at least 2, since 1
				// divides by zero. With 0..100 and 5 ticks the labels are 0, 25, 50, 75, 100.
				string text = (range.Low + i * (range.High - range.Low) / (tickCount - 1)).ToString();
				// Integer division of span truncates, so with width 100 (span 76) and 5 ticks the
				// x positions are 12, 31, 50, 69, 88 and the last tick can fall short of the right
				// border.
				GdiGraphicsUtil.DrawString(ev.Graphics, Brushes.Black, font, ContentAlignment.TopCenter, 
					text, BORDER + i * (span / (tickCount - 1)), 0, Color.White);
			}
		}
		#endregion
	}
}
