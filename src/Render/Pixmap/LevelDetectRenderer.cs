using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
	/// <summary>
	/// Special implementation for LookUpTable's that display its domain (0..65535)
	/// on a display surface with Rows colums.
	/// </summary>
	public sealed class LevelDetectRenderer : AbstractRenderer
	{
		ColorScale level;

		/// <summary>
		/// Sets level detect render specific parameters
		/// </summary>
		///<param name="parm">The parameter to set</param>
		///<returns> True if the kind of parameter is supported. False if no
		/// action was done.</returns>
		public override bool SetParameter(object parm)
		{
			if (parm is ColorScale)
			{
				ColorScale level =(ColorScale)parm;
				if (!Compare.Equals(this.level, level))
				{
					this.level = level;
					Valid = false;
				}
				return true;
			}
			return base.SetParameter(parm);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public LevelDetectRenderer() : this(false) 
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public LevelDetectRenderer(bool enableCache) : base(enableCache) 
		{
			// The default is a scale from gray to gray, and Render uses it only if it is not
			// empty.
			level = new ColorScale(Color.Gray,Color.Gray);
		}

		protected override bool Render()
		{
			IPixMap pixmapIn = In;
			if (!level.IsEmpty)
			{
				CreateOut(pixmapIn, pixmapIn.Size, true);
				IPixMap pixmapOut = Out;
				Array pin = pixmapIn.Pixels;
				Array pout = pixmapOut.Pixels;
				int nMat = pin.Length;
				// Copies the whole input, then writes the first half of the input again over the
				// second half of the output, so the lower half repeats the upper half.
				Array.Copy(pin, 0, pout, 0, nMat);
				// This assumes the output array holds at least as many elements as the input.
				Array.Copy(pin, 0, pout, nMat/2, nMat/2);
				Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log.JLog.Info = "processed";
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
