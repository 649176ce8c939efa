namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
	using System.Drawing;
    using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

	/// <summary>
	/// The Transformation model describes the projection of the images from their own
    /// production space into the space they are going to be viewed in the 2d Imaging 
    /// framework. We have a 2d Viewportforwindows and a 2d viewport for printing,
	/// the Jsa LCD monitors, the Barco monitor, maybe the medcon monitor and
    /// the sharedview monitor.
    /// </summary>
	public class TransformationModel : AbstractModel, Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces.ITransformationModel
	{
		
		#region members

        static TransformationModel defaultTemplate = null;
		// we put them in the first class, because static
        // initialisation is not garanteed
		
        static public TransformationModel Default
        {
            get
            {
                // put them in the first class, because static
                // initialisation is not garanteed
                if (defaultTemplate == null)
                {
                    // The template is built lazily on first use; later calls reuse it. This check
                    // has no lock.
                    defaultTemplate = new TransformationModel();
                }
                // Each call returns a fresh copy, so callers can change their model without
                // altering the shared template.
                return new TransformationModel(defaultTemplate);
            }
        }

		/// <summary>
		/// Smallest accepted value for the extent..
		/// </summary>
        const float MIN_EXTENT = 0.01f;
		
		/// <summary>
		/// Smallest accepted value for the zoomfactor.
		/// </summary>
		/// <remarks> One thousandth.</remarks>
        const float MINIMUM_ZOOMFACTOR = 0.001f;
		
		/// <summary>
		/// The default interpolation method used when the MainViewport is created.
		/// </summary>
        static InterpolationMethod defaultInterpolationMethod;
		
        const float DEFAULT_PIXELSIZE_IN_MM = 1;

        /// <summary>
        /// NaN means "not calibrated"; GetWindowFor then falls back to the grid's cell sizes.
        /// </summary>
        float calibratedSrcPixelWidth = float.NaN;
        float calibratedSrcPixelSizeRatio = float.NaN;

        public float CalibratedSrcPixelWidth
        {
            get
            {
                return this.calibratedSrcPixelWidth;
            }
            set
            {
                this.calibratedSrcPixelWidth = value;
            }
        }

        public float CalibratedSrcPixelSizeRatio
        {
            get
            {
                return this.calibratedSrcPixelSizeRatio;
            }
            set
            {
                this.calibratedSrcPixelSizeRatio = value;
            }
        }

		/// <summary>
		/// Relative magnification of the displayed image.
		/// </summary>
		private float zoomFactor;
		/// <summary>
		/// Relative magnification of the displayed image.
		/// </summary>
		/// <remarks> An error is logged if the new ZoomFactor is negative or
		///  too small.
		/// </remarks>
        public virtual float ZoomFactor
		{
			get
			{
				return zoomFactor;
			}
			set
			{
				// A negative zoom is logged and its sign flipped, so -2 becomes 2 rather than
				// being rejected.
				if (value < 0)
				{
					JLog.Error = "zoomfactor(" + value + ") must be positive.";
					value = -value;
				}
				// The clamp below only runs when the value differs from the current zoom; equal
				// values cause no notify.
				if (!Compare.Equals(zoomFactor, value))
				{
					if (value < MINIMUM_ZOOMFACTOR)
					{
                        JLog.Error = "zoomfactor(" + value + ") must be bigger than " + MINIMUM_ZOOMFACTOR;
						// Values below one thousandth are raised to it, which keeps the divisions
						// by zoom in GetWindowFor away from zero.
						value = MINIMUM_ZOOMFACTOR;
					}
					zoomFactor = value;
					NotifyChange(null);
				}
			}
		} // set ZoomFactor

		/// <summary>
        /// The scaling mode decides how the image is scaled to fit in the viewport.
		/// </summary>
        private TransformationMode scaleMode;
		/// <summary>
		/// The scaling mode decides how the image is scaled to fit in the viewport.
		/// </summary>
        public virtual TransformationMode ScaleMode
		{
			get
			{
				return scaleMode;
			}
			set
			{
				if (scaleMode != value)
				{
					scaleMode = value;
					NotifyChange(null);
				}
			}
		} // set ScaleMode

		/// <summary>
		/// Normalized location of the center of the imagewindow with respect
		/// to the viewport.
		/// </summary>
		/// <remarks>
		/// The value is not clipped!
		/// </remarks>
		private PointF center;
		/// <summary>
		/// Normalized location of the center of the imagewindow with respect
		/// to the viewport.
		/// </summary>
		/// <remarks>
		/// The value is not clipped!
		/// </remarks>
        public virtual PointF Center
		{
			get
			{
				return this.center;
			}
			set
			{
				if (!Compare.Equals(value, this.center))
				{
					this.center = value;
					NotifyChange(null);
				}
			}
		} // set Center

		/// <summary>
		/// Normalized width and height of the imagewindow with respect
		/// to the viewport.
		/// </summary>
		/// <remarks>
		/// The value is not clipped!
		/// </remarks>
        private SizeF fitSize;
		/// <summary>
		/// Normalized width and height of the imagewindow with respect
		/// to the viewport
		/// </summary>
		/// <remarks>
		/// The value is not clipped!
		/// </remarks>
        public virtual SizeF FitSize
        {
			get
            {
				return this.fitSize;
			}
			set
            {
				if (!Compare.Equals(value, this.fitSize))
                {
					this.fitSize = value;
					NotifyChange(null);
				}
			}
		} // set FitSize

		/// <summary>
		/// Orientation of the image in the window relative to the viewport.
		/// </summary>
		private Orientation orientation;
		/// <summary>
		/// Orientation of the image in the window relative to the viewport.
		/// </summary>
        public virtual Orientation Orientation
		{
			get
			{
				// Returns a copy, so rotating the returned object does not change this model; use
				// the Rotate and Mirror methods instead.
				return new Orientation(this.orientation);
			}
			set
			{
				if (!this.orientation.Equals(value))
				{
					this.orientation = value;
					NotifyChange(null);
				}
			}
		} // property Orientation

		/// <summary>
		/// The interpolation method uses this transformation model.
		/// </summary>
		private InterpolationMethod interpolationMethod;
		/// <summary>
		/// The interpolation method uses this transformation model.
		/// </summary>
        public virtual InterpolationMethod InterpolationMethod
        {
            get
            {
                return this.interpolationMethod;
            }
            set
            {
                if (!this.interpolationMethod.Equals(value))
                {
                    this.interpolationMethod = value;
                    NotifyChange(null);
                }
            }
        } // property InterpolationMethod

		#endregion

		/// <summary>
		/// Create a deep copy of this transformation model.
		/// </summary>
		/// <returns>The copy.</returns>
        public override object DeepClone()
        {
            // The zoom factor is not set here and comes from the base clone.
            TransformationModel clone = (TransformationModel) base.DeepClone();
            clone.scaleMode = this.scaleMode;
            clone.center = this.center;
            clone.fitSize = this.fitSize;
            clone.orientation = (Orientation) this.orientation.Clone();
            clone.interpolationMethod = this.interpolationMethod;
            // NaN values are not copied, so the clone keeps its own NaN default for them.
            if (!float.IsNaN(this.calibratedSrcPixelWidth))
            {
                clone.calibratedSrcPixelWidth = this.calibratedSrcPixelWidth;
            }
            if (!float.IsNaN(this.calibratedSrcPixelSizeRatio))
            {
                clone.calibratedSrcPixelSizeRatio = this.calibratedSrcPixelSizeRatio;
            }
            return clone;
        } // method DeepClone

		#region constructors

		/// <summary>
		/// Initialize all values.
		/// </summary>
        public TransformationModel()
        {
            // The static default is reset by every construction, not only the first.
            defaultInterpolationMethod = InterpolationMethod.Default;

            this.zoomFactor = 1.0f;
            this.center = new PointF(0.5f, 0.5f);
            this.fitSize = new SizeF(1.0f, 1.0f);
            this.orientation = new Orientation();
            this.interpolationMethod = defaultInterpolationMethod;
            this.scaleMode = TransformationMode.ScaleToFit;
        } // default constructor

		/// <summary>
		/// Create a new transformation initizalized as a copy of the
		/// the given template transformation.
		/// </summary>
        public TransformationModel(ITransformationModel template)
        {
			this.center = template.Center;
			this.fitSize = template.FitSize;
			// The orientation getter already returns a copy, so this model does not share it with
			// the template.
			this.orientation = template.Orientation;
			this.interpolationMethod = template.InterpolationMethod;
			this.zoomFactor = template.ZoomFactor;
			this.scaleMode = template.ScaleMode;

            if (template is TransformationModel)
            {
                TransformationModel trafo = (TransformationModel) template;

                if (!float.IsNaN(trafo.calibratedSrcPixelWidth))
                {
                    this.calibratedSrcPixelWidth = trafo.calibratedSrcPixelWidth;
                }
                if (!float.IsNaN(trafo.calibratedSrcPixelSizeRatio))
                {
                    this.calibratedSrcPixelSizeRatio = trafo.calibratedSrcPixelSizeRatio;
                }
            }

		} // clone constructor
		#endregion

		#region manipulation

		/// <summary>
		/// Create a mirror image/ in the vertical.
		/// </summary>
		public virtual void MirrorHorizontal()
        {
            this.orientation.MirrorHorizontal();
			NotifyChange(null);
		} // method MirrorHorizontal

		/// <summary>
		/// Create a mirror image/ in the horizontal.
		/// </summary>
		public virtual void MirrorVertical()
        {
            this.orientation.MirrorVertical();
			NotifyChange(null);
		} // method MirrorVertical

		/// <summary>
		/// Rotate the image 90 degrees clockwise.
		/// </summary>
		public virtual void RotateClockwise()
        {
            this.orientation.RotateClockwise();
			NotifyChange(null);
		} // method RotateClockwire

		/// <summary>
		/// Rotate the image 90 degrees counterclockwise.
		/// </summary>
		public virtual void RotateCounterClockwise()
        {
            this.orientation.RotateCounterClockwise();
			NotifyChange(null);
		} // method RotateCounterClockwire

		#endregion

		#region query

		/// <summary>
        /// True if the image is rotated 90 degrees.
		/// </summary>
        public virtual bool Tilted
        {
			get
            {
				return this.orientation.Tilted;
			}
		} // property Tilted

		#endregion

		#region map

		/// <summary>
		/// Initialize a rectangle in a given image space and a given viewport, based on
		/// this transformation.
		/// </summary>
		/// <param name="src">Contains the context of thi rectangle. The source context.
		/// Determines the dimensions (in pixels and extent) of the pysical image.</param>
		/// <param name="dst">The destination space. Contains the information about the
        /// viewport: pixel dimensions and dimensions on the screen( in a LcdMonitor this
        /// means: the dimensions of a LcdMonitor square).</param>
		/// <returns></returns>
		/// <remarks>
		/// <para>
        /// The image will be scaled to fit precisely in the viewport if scaleMode is 
        /// ScaleToFit.  The image can be zoomed and scrolled via zoomFactor and
        /// center.  The image is rotated and/or mirrored as specified by orientation.
		/// </para> 
        /// <para>
        /// How do all these factors interact and what is done first?
        /// </para>
        /// <para>
        /// - First the image will be fit into the viewport according to the T.scaleMode.
        /// </para>
        /// <para>
        /// - Next the center will determine which part of the image ends up in the
        /// center of the viewport. If center = (0.5, 0.5) the image is placed in the
        /// center and usually there will be as much borderfree space at the topside
        /// of the image as on the bottomside and as much borderfree space at the leftside
        /// of the image as there is at the rightside.
        /// </para>
        /// <para>
        /// - Next the zoomfactor will shrink or expand the image relative to the
        /// viewport. A zoomfactor of 1 gives you back the viewport.  A zoomfactor of
        /// 2 will show you only the central fourth part of the image, because the image
        /// is blown up to double the size as it was.  A zoomfactor of 0.5 will show twice
        /// as much of the image, because the image is scaled down to half the size as it was,
        /// showing you more area.
        /// </para>
        /// <para>
        /// - Finally orientation is applied to tilt or mirror the image.
		/// </para>
		/// </remarks>
        public virtual RectangleF GetWindowFor(IGrid src, IGrid dst)
        {

            Size sourceSize = src.Size;
			Size dstPixelSize = dst.Size;
            // Empty or zero sized grids yield an empty window; GetTransformationMatrix makes the
            // same check and then skips scaling.
            if (sourceSize.Width <= 0 || sourceSize.Height <= 0 || dstPixelSize.Width <= 0 || dstPixelSize.Height <= 0)
                return RectangleF.Empty;

            bool dstCalibrated = true;
			// extent = physical dimensions in mm
            SizeF dstExtent;
			// Cell sizes that are zero or negative count as uncalibrated, and a 1 mm pixel scaled
			// by the cell ratio is used instead.
			if (0 < dst.CellWidth && 0 < dst.CellHeight)
            {
                dstExtent = new SizeF(dst.CellWidth, dst.CellHeight);
            }
            else
            {
				dstCalibrated = false;
                dstExtent = new SizeF(DEFAULT_PIXELSIZE_IN_MM, DEFAULT_PIXELSIZE_IN_MM * dst.CellSizeRatio);
            }

            bool sourceCalibrated = true;
            SizeF dataExtent;
			// first try the calibrated cell ratio and cell width
			// then try the calibrated cell extents ( width and height )
			// otherwise use the default ratio and width.

            if (!float.IsNaN(this.calibratedSrcPixelSizeRatio))
            {
                float w;
                if (!float.IsNaN(this.calibratedSrcPixelWidth))
                {
                    w = this.calibratedSrcPixelWidth;
                }
                else
                {
                    w = src.CellWidth;
                }
                // A zero width would collapse the extent, so 1 mm is used and the source is marked
                // uncalibrated.
                if (Compare.Equals(w, 0))
                {
                    sourceCalibrated = false;
    				w = DEFAULT_PIXELSIZE_IN_MM;
                }

                dataExtent = new SizeF(w, this.calibratedSrcPixelSizeRatio * w);
            }
			else
            if (0 < src.CellWidth && 0 < src.CellHeight)
            {
                dataExtent = new SizeF(src.CellWidth, src.CellHeight);
            }
            else
            {
                sourceCalibrated = false;
                dataExtent = new SizeF(DEFAULT_PIXELSIZE_IN_MM, DEFAULT_PIXELSIZE_IN_MM * src.CellSizeRatio);
            }


            RectangleF result;
            switch (scaleMode)
            {
				case TransformationMode.TrueSize:
					// Make window, which just fits in view if there was no cropping.
					// Cropping wil be applied to posibly adjust the visible part
					// to center position, zoomFactor, Fitsize and orientation
                    if (!sourceCalibrated)
                    {
                        JLog.Error = "Image is NOT calibrated. True size not really possible";
                    }
                    if (!dstCalibrated)
                    {
                        JLog.Error = "Destination is NOT calibrated. True size not really possible";
                    }
					// When tilted, the source width lies along the screen height, so the extents
					// are crossed and the result axes are swapped.
					if (this.orientation.Tilted)
                    {
                        float horizontalZoom = this.zoomFactor * (dataExtent.Width / dstExtent.Height);
                        float verticalZoom = this.zoomFactor * (dataExtent.Height / dstExtent.Width);
						result = new RectangleF(0, 0, dstPixelSize.Height / horizontalZoom, dstPixelSize.Width / verticalZoom);
					}
                    else
                    {
                        float horizontalZoom = this.zoomFactor * (dataExtent.Width / dstExtent.Width);
                        float verticalZoom = this.zoomFactor * (dataExtent.Height / dstExtent.Height);
						result = new RectangleF(0, 0, dstPixelSize.Width / horizontalZoom, dstPixelSize.Height / verticalZoom);
					}
					break;
				case TransformationMode.ScaleToFit:
					// The physical aspect of view and image. With a 200x100 view of square cells,
					// square1 is 0.5; a 100x100 image gives square2 = 1.
					float viewwidth = dstPixelSize.Width * dstExtent.Width;
					float viewheight = dstPixelSize.Height * dstExtent.Height;
					float svwidth = sourceSize.Width * dataExtent.Width;
					float svheight = sourceSize.Height * dataExtent.Height;
					float square1 = viewheight / viewwidth;
					if (this.orientation.Tilted)
                    {
						// Tilting swaps the view axes, so the view aspect is inverted.
						square1 = 1.0f / square1;
					}
					float square2 = svheight / svwidth;
					float square3 = dataExtent.Height * fitSize.Height 
						* sourceSize.Height / (dataExtent.Width * fitSize.Width * sourceSize.Width);
                    
					// If the fitted image is taller than the view, its height fills the view and
					// the width grows to keep the view aspect.
					if (square3 > square1)
                    {
						float invWidth = 1.0f / fitSize.Height;
						result = new RectangleF(0, 0, sourceSize.Width * (square2 / square1) / invWidth, sourceSize.Height * fitSize.Height);
					}
					else
                    {
						float invHeight = 1.0f / fitSize.Width;
						result = new RectangleF(0, 0, sourceSize.Width * fitSize.Width, sourceSize.Height * (square1 / square2) / invHeight);
					}
					break;
				case TransformationMode.Magnify:
					// Magnification is maximal if pixels are cooked willfully  
					// in one direction to match the ratio of the monitor dots.
					// This means: one direction minimal zoom and another direction
					// maximal zoom! Width is chosen as the minimal zoom direction,
					// so maximal zoom direction is height.
					if (this.orientation.Tilted)
                    {
						float widthFactor = 1;
						float heightFactor = 1;

						float srcRatio = dataExtent.Height / dataExtent.Width;
						float invSrcRatio = 1 /srcRatio;
						// The stretch goes to one axis only, by the ratio of source cell aspect to
						// screen cell aspect, so the other axis keeps zoom 1.
						if (invSrcRatio > dst.CellSizeRatio)
                        {
							heightFactor = invSrcRatio / dst.CellSizeRatio;
						}
                        else
                        {
							widthFactor = dst.CellSizeRatio/invSrcRatio;
						}
                        result = new RectangleF(0, 0, dstPixelSize.Height / (this.zoomFactor*heightFactor), dstPixelSize.Width / (this.zoomFactor*widthFactor));
					}
                    else
                    {
						float widthFactor = 1;
						float heightFactor = 1;
						float srcRatio = dataExtent.Height/dataExtent.Width;
						if (srcRatio > dst.CellSizeRatio)
                        {
							heightFactor = srcRatio / dst.CellSizeRatio;
						}
                        else
                        {
							widthFactor = dst.CellSizeRatio / srcRatio;
						}
                        result = new RectangleF(0, 0, dstPixelSize.Width / (this.zoomFactor*widthFactor), dstPixelSize.Height / (this.zoomFactor*heightFactor));
					}
					break;
				case TransformationMode.Stretch:
					// Magnification is maximal if pixels are cooked willfully  
					// in one direction to match (not only the monitor ratio) but
					// also the picture ratio. Since the pictures are equal in dimension,
					// the resulting image will also be aquare.
                    result = new RectangleF(0, 0, sourceSize.Width / this.zoomFactor, sourceSize.Height / this.zoomFactor);
					break;
				default:
					throw new System.ArgumentException("Illegal ScaleMode " + this.scaleMode);
            } // switch (scaleMode);

            // The window is centred on center times source size. The 0.5 shift moves from pixel
            // centres to pixel edges, so center 0.5 on a width of 100 centres on 49.5.
            result.X = center.X * src.Size.Width - 0.5f - 0.5f * result.Width;
            result.Y = center.Y * src.Size.Height - 0.5f - 0.5f * result.Height;
            // The size is kept at least MIN_EXTENT after the position is set, so the matrix scale
            // never divides by zero.
            result.Width = System.Math.Max(TransformationModel.MIN_EXTENT, result.Width);
            result.Height = System.Math.Max(TransformationModel.MIN_EXTENT, result.Height);

			return result;
		} // method GetWindowFor

		/// <summary>
        /// Get a transformation matrix that maps a given rectangle in a source image grid
        /// to the destination grid dimension. The matrix is based on this transformation.
		/// </summary>
		/// <param name="src">Describes the context of the source: dimensions in pixels
		/// and physical dimensions in mm. </param>
        /// <param name="dst">Describes the context of the destination.</param>
		/// <returns>A transformation matrix.</returns>
        public virtual Matrix2D GetTransformationMatrix(IGrid src, IGrid dst)
        {
			// Transformation with orientation but no scaling yet.
            Matrix2D m = this.orientation.NormalizedMatrix;

            Size sourceSize = src.Size;
			Size dstPixelSize = dst.Size;
            if (sourceSize.Width > 0 && sourceSize.Height > 0 && dstPixelSize.Width > 0 && dstPixelSize.Height > 0)
            {
				// Calculate the real extent of the source image in the destination units.
                RectangleF window = GetWindowFor(src, dst);
				// calc scale factor
                float scaleX, scaleY;
                if (this.orientation.Tilted)
                {
                    // When tilted, the window height maps to the destination width, and the other
                    // way round.
                    scaleX = (float) dstPixelSize.Width / window.Height;
                    scaleY = (float) dstPixelSize.Height / window.Width;
                }
                else
                {
                    scaleX = (float) dstPixelSize.Width / window.Width;
                    scaleY = (float) dstPixelSize.Height / window.Height;
                }

                // scale the src image
                m[0, 0] *= scaleX; // exx element
                m[0, 1] *= scaleX; // exy element
                m[1, 0] *= scaleY; // eyx element
                m[1, 1] *= scaleY; // eyy element

                // translation to compensate off-centeredness of result.
                m[0, 2] = 0;
                // The translation is cleared first, so only rotation and scale are applied to the
                // window centre below.
                m[1, 2] = 0;
                PointF p = new PointF(window.X + 0.5f * window.Width,
                                      window.Y + 0.5f * window.Height);
                p *= m;
                // The offset moves the window centre to the destination centre, at 0.5*size - 0.5
                // in pixel-centre coordinates.
                m[0, 2] = 0.5f * dst.Size.Width - 0.5f - p.X;
                m[1, 2] = 0.5f * dst.Size.Height - 0.5f - p.Y;
            }

			return m;
		}

		#endregion

		/// <summary>
		/// Check wether the given transformataion model is the same as this.
		/// </summary>
		/// <param name="aWindow">The other window</param>
		/// <returns>True if they are the same, false otherwise.</returns>
		public override bool Equals(object aWindow)
		{
			bool result = false;

            if (object.ReferenceEquals(this, aWindow))
            {
                result = true;
            }
            else
            if (aWindow != null)
			{
                if (aWindow is TransformationModel)
				{
                    TransformationModel trafoModel = (TransformationModel)aWindow;
                    // The calibration fields are not compared, so models that differ only in
                    // calibration are equal.
                    if (Compare.Equals(this.zoomFactor, trafoModel.zoomFactor) &&
                        this.scaleMode == trafoModel.scaleMode &&
                        this.fitSize.Equals(trafoModel.fitSize) &&
                        this.center.Equals(trafoModel.center) &&
                        this.orientation.Equals(trafoModel.orientation) &&
                        this.interpolationMethod.Equals(trafoModel.interpolationMethod))
					{
						result = true;
					}
				}
			}

			return result;
		}

		// We override this to have no warnings when building the applicatiojns.
		// As they are no hash code calculations avallable. At this moment.
        public override int GetHashCode()
        {
            // The base hash is kept although Equals is by value, so equal models may give
            // different hashes; avoid them as hash keys.
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns a string with all intersting data in this object.
        /// </summary>
        /// <returns>A string with all intersting data in this object.</returns>
        public override string ToString()
        {
            return ObjectInfo.ToString(this);
        }

	} // class TransformationModel
}
