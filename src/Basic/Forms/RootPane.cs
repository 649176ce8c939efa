using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
	/// <summary>Manages depth.</summary>
	#region
	
	public class RootPane
		: LayeredPane
	{
		private Control contentPane;
		private GlassPane glassPane;

		#endregion

		#region Properties

		//
		// Properties
		//

		/// <summary>
		/// The main pane - assume same size as the root pane.
		/// </summary>
		public Control ContentPane
		{
			set
			{
				if (contentPane != null)
				{
					Controls.Remove(contentPane);
				}
				contentPane	= value;
				if (contentPane != null)
				{
					// Tag holds the depth, presumably used by LayeredPane; short.MinValue puts the
					// content below every other layer.
					contentPane.Tag = (int) short.MinValue;
					Controls.Add(contentPane);
				}
			}
			get { return contentPane; }
		}

		/// <summary>The overlaid pane, ideally an almost transparent panel working on the main pane.</summary>
		public GlassPane GlassPane
		{
			set
			{
				if (glassPane != null)
				{
					Controls.Remove(glassPane);
				}
				glassPane	= value;
				if (glassPane != null)
				{
					// short.MaxValue puts the glass pane above every other layer, including the
					// content pane at short.MinValue.
					glassPane.Tag = (int) short.MaxValue;
					Controls.Add(glassPane);
				}
			}
			get { return glassPane; }
		}

		#endregion
	}
}
