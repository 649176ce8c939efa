namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
    using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
    

    using System.Drawing;

    /// <summary>
    /// Create transformation matrices determined by user Interaction.
    /// </summary>
    public sealed class TransformationModelFactory
    {
        private TransformationModelFactory()
        {
            // Prevent instantiation
        }

        /// <summary>
        /// According to the T.ScaleKind a flavour is chosen for creating the
        /// destination transformation model.
        /// </summary>
        /// <param name="masterTrafo"></param>
        /// <param name="srcGrid"></param>
        /// <param name="masterGrid"></param>
        /// <param name="subRect"></param>
        /// <returns></returns>
        static public TransformationModel Create(ITransformationModel masterTrafo, IGrid srcGrid,
                                                 IGrid masterGrid, Rectangle subRect)
        {
            // Stretch and any other mode fall back to the scale-to-fit variant.
            switch (masterTrafo.ScaleMode)
            {
                case TransformationMode.TrueSize:
                    return CreateTrueSize(masterTrafo, srcGrid, masterGrid, subRect);
                case TransformationMode.ScaleToFit:
                    return CreateScaleToFit(masterTrafo, srcGrid, masterGrid, subRect);
                case TransformationMode.Magnify:
                    return CreateMagnify(masterTrafo, srcGrid, masterGrid, subRect);
            } // switch (T.ScaleKind)

            return CreateScaleToFit(masterTrafo, srcGrid, masterGrid, subRect);
        } // method Create

		/// <summary>
		/// <para>
		/// Calculate a new transformation model win Windowcoords that will exactly the destination.
		/// </para>
		/// <para>
        /// The image window will be placed within the given viewport so that the window
        /// of the source image fits perfectly into the destination image window. <br/>
		/// </para>
		/// <para>
        /// The fitSize of the original transformationmodel is adapted accordingly to
        /// the cropped image.<br/>
		/// </para>
		/// <para>
        /// The center of the input/source transformationmodel is adapted accordingly
        /// to the cropped image.<br/>
		/// </para>
		/// </summary>
		/// <param name="masterTrafo">The source (master) transformationmodel.</param>
		/// <param name="srcGrid">The description of the source pixels.</param>
		/// <param name="masterGrid">The description of the destination.</param>
		/// <param name="subRect">Rectangle that lies within the destination imagewindow.</param>
		/// <returns> A new transformation initialised with the parameters described above.</returns>
        static public TransformationModel CreateScaleToFit(ITransformationModel masterTrafo, IGrid srcGrid,
                                                           IGrid masterGrid, Rectangle subRect)
        {
			// Grid of the sub rectangle with the cell dimensions of the master.
            Grid destGrid = new Grid(subRect.Size.Width, subRect.Size.Height, masterGrid.CellWidth, masterGrid.CellSizeRatio);
            // Win source is karthesian coords in source image units that is transformed
			// to the destination’s karthesisan coord's.
            RectangleF sourceWin = masterTrafo.GetWindowFor(srcGrid, masterGrid);
			// The same transformation is evaluated on the sub-rectangle grid, which keeps the
			// master cell sizes.
			RectangleF trafoWin = masterTrafo.GetWindowFor(srcGrid, destGrid);
            Size masterSize = masterGrid.Size;

            // scale source win to fit in a scaled up destGrid.
            float scale = (float)masterSize.Width / (float)destGrid.Size.Width;
            float windowScale = sourceWin.Width / (trafoWin.Width * scale);
			if (masterTrafo.Orientation.Tilted)
            {
                // When tilted, the window height lies along the screen width, so heights are
                // compared instead.
                windowScale = sourceWin.Height / (trafoWin.Height * scale);
            }

			// calculate the new windowsize, using the old window size
			// but scaling it with the image window size ratio.
            SizeF fitSize = masterTrafo.FitSize;
            fitSize.Width *= windowScale;
            fitSize.Height *= windowScale;

			// transformation is calculated from source image to 
			// the ORIGINAL destination image (not yet desrGrid);
            Matrix2D m = masterTrafo.GetTransformationMatrix(srcGrid, masterGrid);

            // Calc center
			// get coordinates of cropped viewport center
            PointF p = new PointF(-0.5f + subRect.X + subRect.Width / 2.0f, -0.5f + subRect.Y + subRect.Height / 2.0f);

			// transform it to source image coordinates as new viewport center
            m = m.CreateInverse();
            p *= m;

			// This undoes the pixel-centre shift and normalises to 0..1, the inverse of the centre
			// formula in GetWindowFor.
			float cx = (0.5f + p.X) / srcGrid.Size.Width;
			float cy = (0.5f + p.Y) / srcGrid.Size.Height;

			// The initializer setters run after the copy and notify on change.
			return new TransformationModel(masterTrafo) {Center = new PointF(cx,cy), FitSize = fitSize};
        } // method CreateScaleToFit

        /// <summary>
		/// The new transformation model <b>keeps the true physical size</b> 
		/// of the image in the window, so impose no constraints on the zoom factor.
		/// </summary>
		/// <param name="masterTrafo">The master model/ The one to tapp information
		/// from </param>
		/// <param name="srcGrid">Describes the source image.</param>
        /// <param name="masterGrid">Describes the destination.</param>
		/// <param name="subRect">A subrectangle of the destination image space.</param>
		/// <returns>A transformationmodel that fits the given constraints.</returns>
        static public TransformationModel CreateTrueSize(ITransformationModel masterTrafo, IGrid srcGrid,
                                                         IGrid masterGrid, Rectangle subRect)
        {
			// transformation from source to dest.

            Matrix2D m = masterTrafo.GetTransformationMatrix(srcGrid,masterGrid);
            // Calc center
            PointF p = new PointF(-0.5f + subRect.X + subRect.Width / 2.0f, -0.5f + subRect.Y + subRect.Height / 2.0f);
            m = m.CreateInverse();
            p *= m;

			float cx = (0.5f + p.X)/srcGrid.Size.Width;
			float cy = (0.5f + p.Y)/srcGrid.Size.Height;

			// Only the centre moves; zoom and fitSize are kept, so the physical size does not
			// change.
			return new TransformationModel(masterTrafo) {Center = new PointF(cx,cy)};
        } // method CreateTrueSize

		/// <summary>
		/// The new transformation model <b>will magnify the image
		/// to the maximum size</b> that still fits in a viewport.
		/// </summary>
		/// <param name="masterTrafo">The master (source) transformation model.</param>
        /// <param name="srcGrid">Discribes the source.</param>
        /// <param name="masterGrid">Discribes the destination.</param>
        /// <param name="subRect">Subrect of the destination space.</param>
		/// <returns>A transformation model as discribed by the interface of this method.</returns>
        static public TransformationModel CreateMagnify(ITransformationModel masterTrafo, IGrid srcGrid,
                                                        IGrid masterGrid, Rectangle subRect)
        {
            // Magnify has no variant of its own and reuses the scale-to-fit one.
            return CreateScaleToFit(masterTrafo,srcGrid,masterGrid,subRect);
        } // method CreateMagnify
    } // class TransformationModelFactory
}
