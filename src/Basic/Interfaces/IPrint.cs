using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IPrint.
	/// </summary>
	public interface IPrint
	{
		/// <summary>
		/// The background color is passed so printing can fill areas the content does not cover.
		/// </summary>
		void Print(RenderEventArgs ev, Color background);
	}
}
