using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IGrid.
	/// </summary>
	public interface IGrid
	{
		Size	Size			{set;get;}
		/// <summary>
		/// CellHeight has no setter; it is tied to CellWidth through CellSizeRatio.
		/// </summary>
		float 	CellWidth		{set;get;}
		float 	CellHeight		{get;}
		float	CellSizeRatio	{set;get;}
	}
}
