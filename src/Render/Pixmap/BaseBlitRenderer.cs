using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using System;
using RectangleF=System.Drawing.RectangleF;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
	/// <summary>
	/// Superclass of renderers that paints data inside an Image object such as a bitmap.
	/// 
	/// Overrides OnRender for easy blit-based rendering.
	/// 
	/// Manages:
	/// * Source data clipping and padding against borders: implements clipping and padding
	///   in OnRender, subclasses implement OnBlit
	/// - The background level
	/// 
	/// </summary>
	public abstract class BaseBlitRenderer : RasterRenderer, IBlit
	{
		// IBlit
		/// <summary>
		/// See IBlit.Blitable
		/// </summary>
		public bool Blitable { get { return true; } }

		/// <summary>
		/// The output pixmap
		/// </summary>
		///<remarks>
		/// Blit renderers have no Output pixmap, so the Out must be null.
		///</remarks>
		public override IPixMap Out { get { return null; }
			// Assigning a non-null pixmap fails at once, so callers cannot attach an output that
			// would never be filled; assigning null is accepted and ignored.
			set { if (value!=null) 
					throw new System.InvalidOperationException("This renderer has no ouput pixmap"); } }

		/// <summary>
		/// The size in pixels of the ROI
		/// </summary>
		public override System.Drawing.Size Size
		{
			// Rounds each ROI side to the nearest pixel, so a width of 99.5 gives 100 and 99.4
			// gives 99.
			get { RectangleF roi = ROI; return new Size((int)Math.Round(roi.Width), (int)Math.Round(roi.Height)); }
		}
		/// <summary>
		/// See Renderer.CellWidth. Transformed for Blit
		/// </summary>
		public override float CellWidth	{ get{return In.CellWidth/AppliedMatrix.ScaleX;} }
		/// <summary>
		/// See Renderer.CellHeight. Transformed for Blit
		/// </summary>
		public override float CellHeight
		{ get{return In.CellHeight/AppliedMatrix.ScaleY;} }
		/// <summary>
		/// See Renderer.CellSizeRatio. Transformed for Blit
		/// </summary>
		public override float CellSizeRatio
		{ get{return In.CellSizeRatio*AppliedMatrix.ScaleX/AppliedMatrix.ScaleY;} }

		InterpolationMethod interpolationMethod;
		protected virtual InterpolationMethod InterpolationMethod
		{
			get { return interpolationMethod; } 
			set { interpolationMethod = value; }
		}

		float backgroundLevel;
		protected float BackgroundLevel
		{
			get { return backgroundLevel; }
			set { 
				// The level is a fraction of full white, checked inclusively; 0 is black and 1 is
				// white.
				if (!Utils.IsBounded(0, value, 1)) throw new System.ArgumentException("Background level must be in range [0.0 .. 1.0]");
				// Only a real change invalidates the renderer, so setting the same level again
				// does not force a repaint.
				if (Compare.Doubles(backgroundLevel, value)!=0)		// Check if different
				{
					backgroundLevel = value; 
					Valid = false;
				}
			}

		}

		/// <summary>
		/// Constructor
		/// </summary>
		public BaseBlitRenderer() : this(false)
		{}

		/// <summary>
		/// Constructor
		/// </summary>
		public BaseBlitRenderer(bool enableCache) : base(enableCache)
		{}

		/// <summary>
		/// Sets render specific parameters
		/// </summary>
		public override bool SetParameter(object parm)
		{
			if (parm is Color)
			{
				// Only the brightness of the colour is kept, so a colour and a gray of equal
				// brightness give the same background; the colour is still passed on to the base
				// class.
				BackgroundLevel = ((Color)parm).GetBrightness();
				return base.SetParameter (parm);
			}
			else if (parm is InterpolationMethod)
			{
				InterpolationMethod iMethod = (InterpolationMethod) parm;
				// Setting an equal method leaves Valid untouched and avoids a needless repaint.
				if (!InterpolationMethod.Equals(iMethod))	// Check if different
				{
					InterpolationMethod = iMethod;
					Valid = false;
				}
				return true;
			}
			return base.SetParameter (parm);
		}

		protected override Matrix2D ExtractAppliedMatrix(Matrix2D matrix)
		{
			// Each scale is the larger absolute entry of its row, so a 90 degree rotation of scale
			// 2 still yields 2 and the blit is done axis aligned, without rotation.
			float scaleX = Math.Max( Math.Abs(matrix[0,0]), Math.Abs(matrix[0,1]));
			float scaleY = Math.Max( Math.Abs(matrix[1,0]), Math.Abs(matrix[1,1]));
			// The translation of 0.5*(scale-1) centres the enlarged pixels; for scale 3 the offset
			// is 1, and for scale 1 it is 0.
			Matrix2D result = new Matrix2D(scaleX, 0, 
				0.5F*(scaleX-1), 
				0, scaleY, 0.5F*(scaleY-1));
			return result;
		}

		///<remarks>
		/// Returns false since rendering is done in Render(RenderEventArgs)
		///</remarks>
		public override bool IsComposed()
		{
			return false;
		}

		/// <summary>
		/// Dummy method since IBlit renderers do not render.</summary>
		protected override bool Render()
		{
			// Returns true without producing pixels; the painting happens in
			// Render(RenderEventArgs).
			return true;
		}

		/// <summary>
		/// Blit rendering, subclasses must implement this method.
		/// </summary>
		///<param name="ev">The render event arguments</param>
		protected override bool Render (RenderEventArgs ev)
		{
			// Subclasses override this, so calling the base version is always an error.
			throw new System.NotImplementedException("Subclass responsibility");
		}

	}
}
