using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Drawings
{
	/// <summary>Plugin graphic that display to a text grid</summary>
	#region

	public abstract class AbstractTextGridPlugin
		: AbstractGfxPlugin
	{
		private	static Color textColor = Color.LightGreen;
		private	static Color backColor = Color.Empty;
		/// <summary>
		/// Computed once from the initial text color; changing TextColor later does not recompute
		/// the shadow.
		/// </summary>
		private static Color textShadowColor = ColorUtils.CreateShadowColor(textColor);
		private static Font textFont;
		private readonly object	gridLock = new object();
		private	TextArea [,] grid;
		private int minimumFontSize = 9;

		#endregion

		#region Properties

		//
		// Properties
		//

		/// <summary>All the text is drawn in view space</summary>
		public static bool ViewerBased
		{
			get { return false; }
		}

		/// <summary>Tint for the default text color.</summary>
		public static Color TextColor
		{
			get { return textColor; }
			set
			{
				if (!textColor.Equals(value)) {
					textColor = value;
					// Static setters notify all plugins of this class; ClassChanged discards each
					// grid so new cells pick up the new color or font.
					ClassChanged(typeof(AbstractTextGridPlugin), textColor);
				}
			}
		}

		/// <summary>Background color for the text.</summary>
		public static Color TextBackColor
		{
			get { return backColor; }
			set
			{
				if (!backColor.Equals(value)) {
					backColor = value;
					ClassChanged(typeof(AbstractTextGridPlugin), backColor);
				}
			}
		}

		/// <summary>Text shadow for the text.</summary>
		public static Color TextShadowColor
		{
			get { return textShadowColor; }
			set
			{
				if (!textShadowColor.Equals(value)) {
					textShadowColor = value;
					ClassChanged(typeof(AbstractTextGridPlugin), textShadowColor);
				}
			}
		}

		/// <summary>Text font for the text</summary>
		public static Font TextFont
		{
			get
			{
				if (textFont == null) {
					// Made lazily on first use and shared by all instances; the default font is
					// never disposed when replaced.
					textFont = new Font("Arial Unicode MS", 7);
				}
				return textFont;
			}
			set
			{
				if (!object.Equals(textFont, value)) {
					textFont = value;
					ClassChanged(typeof(AbstractTextGridPlugin), textFont);
				}
			}
		}

		/// <summary>Minimum font size for the text</summary>
		protected int MinimumFontSize
		{
			get { return minimumFontSize; }
			set { minimumFontSize = value; }
		}

		/// <summary>Property Rows </summary>
		protected int Rows { get; set; }

		/// <summary>Property Columns </summary>
		protected int Columns { get; set; }

		#endregion

		#region constructor

		//
		// Constructors
		//

		/// <summary>Simple constructor for class</summary>
		protected AbstractTextGridPlugin() {
			// Drawing level of the text grid; the constructor also sets a default layout of 10
			// rows by 2 columns.
			Level	= 24576;
			Rows	= 10;
			Columns	= 2;
		}

		#endregion

		#region methods

		//
		// Public Methods
		//

		/// <summary>Initialize the text grid</summary>
		/// <seealso cref="Print"/>
		protected virtual void Initialize() {
			for (int r = 0 ; r < Rows ; r++) {
				for (int c = 0 ; c < Columns ; c++) {
					// The indexer creates the cell when needed; Initialize runs inside the
					// indexer's lock while the grid is being built, and the lock is re-entrant so
					// the nested call does not deadlock.
					TextArea ta	= this[c,r];	// create cell on demand
					// The last column is right aligned and all others left aligned, so with 2
					// columns labels sit at the left and values at the right.
					if (c == (Columns - 1)) {
						ta.StringAlignment = StringAlignment.Far;
					}
					else {
						ta.StringAlignment = StringAlignment.Near;
					}
				}
			}
		}

		/// <summary>Clear the grid prior to drawing</summary>
		protected virtual void Clear() {
			lock (gridLock) {
				TextArea [,] grid = this.grid;

				if (grid != null) {
					TextArea ta;
					// The grid is allocated [Columns, Rows], so r here walks columns and c walks
					// rows; all cells are still visited.
					int ub1 = grid.GetUpperBound(0);
					int ub2 = grid.GetUpperBound(1);
					for (int r = grid.GetLowerBound(0) ; r <= ub1 ; r++) {
						for (int c = grid.GetLowerBound(1) ; c <= ub2 ; c++) {
							ta = grid[r,c];
							if (ta != null) {
								ta.Text = null;
							}
						}
					}
				}
			}
		}
		#endregion



		#region TextGrid

		/// <summary>Get the text area for the given row and column</summary>
		protected TextArea this[int column, int row]
		{
			get
			{
				// Double-checked creation: the grid is read without the lock and rebuilt under it
				// only when a class change cleared it.
				TextArea [,] grid = this.grid;
				if (grid == null) {
					lock (gridLock) {
						if (this.grid == null) {
							// Dimensions are fixed at creation, so a later change to Rows or
							// Columns takes effect only after the grid is cleared; a larger index
							// than the grid holds throws.
							this.grid	= new TextArea[Columns, Rows];
							Initialize();
						}
						grid = this.grid;
					}
				}

				TextArea result = grid[column, row];
				if (result == null) {
					result			= new TextArea();
					// New cells copy the current static styles; existing cells keep the styles
					// they had until the grid is rebuilt.
					result.MinimumFontSize	= MinimumFontSize;
					result.ForeColor		= TextColor;
					result.ShadowColor		= TextShadowColor;
					result.BackColor		= TextBackColor;
					result.Font				= TextFont;
					grid[column, row] = result;
				}

				// Bounds are recomputed on every access, so cells follow size changes without a
				// rebuild. For width 200 and 2 columns, column 1 spans x 100 to 200.
				float width			= Width / (float) Columns;
				float height		= Height / (float) Rows;

				result.Bounds		= new RectangleF((column * width), (row * height), width, height);

				return result;
			}
		}

		/// <summary>Update the text at the given location</summary>
		/// <remarks>Plugins should override this to update their text and colors</remarks>
		protected virtual void UpdateText(int column, int row) {
			// boiler code that does nothing
		}

		#endregion

		#region AbstractPrinter

		/// <summary>Paint text plugin - same code should work for all these vanilla plugins</summary>
		public override void Print(RenderEventArgs ev, Color background)
		{
			Rectangle clip		= ev.ClipRectangle;
			// An empty clip means nothing needs repainting, so the grid is not even created.
			if (clip.Size.IsEmpty) {
				return;
			}

			for (int r = 0 ; r < Rows ; r++) {
				for (int c = 0 ; c < Columns ; c++) {
					TextArea	ta	= this[c,r];
					if (ev.ClipRectangle.IntersectsWith(ta.IntBounds)) {
						// Text is refreshed only for cells in the clip, so cells outside keep
						// stale text until they are repainted.
						UpdateText(c,r);
						if (!string.IsNullOrEmpty(ta.Text)) {
							ta.Draw(ev);
						}
					}
				}
			}
		}

		#endregion

		#region events

		/// <summary>Things changed, repaint everything</summary>
		protected override void ClassChanged(object sender, System.EventArgs ev) {
			lock (gridLock) {
				// The grid is dropped, not cleared, so the next access rebuilds every cell with
				// the new class styles.
				grid = null;	// clear the grid
			}

			base.ClassChanged(sender, ev);
		}

		#endregion



		#region class Example

		/// <summary>Implementation that tells the test panel to display it</summary>
		public class Example
			: AbstractTextGridPlugin
		{
			private readonly Clock clock;

			#region Properties

			//
			// Properties
			//

			/// <summary>Force display in the Viewport in order for clock to work</summary>
			public static new bool ViewerBased
			{
				// Hides the base static property, so only code that names Example sees true.
				get { return true; }
			}

			#endregion

			#region constructors

			//
			// Constructors
			//

			/// <summary>Initializing constructor for the default test panel.</summary>
			public Example() {
				Rows	= 32;
				Columns	= 2;
				clock = new Clock(this, 0.2f, new PointF(0.5f, 0.5f)) {
					BackColor = Color.FromArgb(51, Color.Blue)
				};
				// Each clock tick repaints only the clock's bounds, not the whole grid.
				clock.Tick += RefreshHandler;
			}
			#endregion



			#region AbstractTextGridPlugin
			/// <summary>Show the column and row of the cell as its text</summary>
			protected override void UpdateText(int column, int row) {
				TextArea ta = this[column, row];
				ta.Text		= "[" + column + "/" + row + "]";
			}

			#endregion

			#region AbstractPrinter

			/// <summary>Paint text plugin - same code should work for all these vanilla plugins</summary>
			public override void Print(RenderEventArgs ev, Color background)
			{
				// print the grid
				base.Print(ev, background);

				// print the clock if it is in the clip
				if(ev.ClipRectangle.IntersectsWith(clock.Bounds)) {
					clock.Draw(ev);
				}
			}

			#endregion

			#region events

			private void RefreshHandler(object sender, System.EventArgs e) {
				RequestRepaint(clock.Bounds);
			}

			#endregion

			//
			// IDisposable Methods
			//
			#region IDisposable Methods
			/// <summary>
			/// IDisposable implementation
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				// The clock is disposed on both dispose paths before the base dispose runs.
				clock.Dispose();
				// always call parent dispose function
				base.Dispose(disposing);
			}
			#endregion
		}
		#endregion
	}
}
