/*
 * Describes a 2D pixel buffer that combines grid geometry, consolidation and disposal with raw
 * pixel and texture forms and a sample layout.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IPixMap.
	/// </summary>
	public interface IPixMap : Zentevik.EvvaVex.Private.Interfaces.Viewing.Display.IAccess, IGrid, IConsolidate, IDisposable
	{
		Array		Pixels			{get;}
		object		Texture			{get;}
		Array		GrabPixels		{get;}
		object		GrabTexture		{get;}

		/// <summary>
		/// The indexer takes the row (y) first and the column (x) second.
		/// </summary>
		Pixel		this[int y, int x]	{set;get;}

		int			BitsStored		{get;}
		int			BitsAllocated	{get;}
		int			SampleDepth		{get;}
		int			NrOfSamples		{get;}
		SampleMode	SampleMode		{get;}

		/// <summary>
		/// Sets size, bit depths, sample count and mode, cell geometry and the pixel array together
		/// in one call.
		/// </summary>
		void		Init	(int width, int height, int bitsStored, int bitsAllocated, int nrOfSamples, SampleMode sampleMode, float cellWidth, float cellSizeRatio, Array pixels);
	}
}
