/*
 * Describes a named three-dimensional grid of unsigned 16-bit samples with a size on each axis, a
 * cell size and a stored bit count.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IGrid3.
	/// </summary>
	public interface IGrid3
	{
		Size3	Size		{set;get;}
		Size3F	CellSize	{set;get;}
		int		BitsStored	{set;get;}

		/// <summary>
		/// The indexer takes coordinates in x, y, z order.
		/// </summary>
		ushort	this[int x, int y, int z]	{set;get;}

		string	Name						{set;get;}
	}
}
