using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{

	/// <summary>
	/// Renderer for test purposes
	/// 
	/// !!! Attention: Only temporarily implemented !!!
	/// 
	/// TestRenderer could be used as a skeleton for additional renderers.
	/// </summary>
	public sealed class TestRenderer : AbstractRenderer
	{
	
		public TestRenderer() : this (false) {}

		public TestRenderer (bool enableCache) : base (enableCache) {}


        #region Methods
		
		// do not render, just copy
		protected override bool Render()
		{
			// The output is created at the input size, so the copy length equals both buffers
			// unless their element counts differ.
			CreateOut (In, ((IGrid)In).Size, true);

			Array srcPixMap = In.Pixels;
			Array dstPixMap = Out.Pixels;
			int length		= Math.Min (srcPixMap.Length, dstPixMap.Length);

			// Copies in reverse order; length is bounded by the shorter buffer to stay inside both
			// arrays.
			SpanCopy.CopyReverse(srcPixMap, dstPixMap, 0, length, length);
		
			return true;
		}
		
        #endregion Methods

	}
}
