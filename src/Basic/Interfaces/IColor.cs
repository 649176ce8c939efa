using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IColor.
	/// </summary>
	public interface IColor
	{
		/// <summary>
		/// Both readable and writable, so the color can be changed after construction.
		/// </summary>
		Color	Color {set;get;}
	}
}
