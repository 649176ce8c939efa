using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
	/// <remarks>
	/// The biggest problem with this type of lookup is chain coding between this
	/// renderer and the following.
	/// </remarks>
	public class FunctionRenderer : AbstractRenderer
	{
		SampledFunction function;

		/// <summary>
		/// Constructor
		/// </summary>
		public FunctionRenderer() : this(false) 
		{}

		/// <summary>
		/// Constructor
		/// </summary>
		public FunctionRenderer(bool enableCache) : base(enableCache) {}

		/// <summary>
		/// Sets function render specific parameters
		/// </summary>
		///<param name="parm">The parameter to set</param>
		///<returns> True if the kind of parameter is supported. False if no
		/// action was done.</returns>
		public override bool SetParameter(object parm)
		{
			if (parm is SampledFunction)
			{
				SampledFunction lut =(SampledFunction)parm;
				if (!Compare.Equals(function, lut))
				{
					function = lut;
					Valid = false;
				}
				return true;
			}
			return base.SetParameter(parm);
		}

		protected override bool Render()
		{
			// A null function passes the input through.
			if (function == null) 
			{
				return false;
			}
			else
			{
				// Any function that is set makes rendering throw.
				throw new NotImplementedException();
			}
		}

	}
}
