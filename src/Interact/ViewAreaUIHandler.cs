/*
 * Gives handlers access to the models behind their pane's view area. That covers the presentation
 * model for a cluster, its LUT, graphics, shutters and transformation, and the image model. Each
 * getter returns null if the pane, view area or model is missing. ConvertToImageCoords maps a pane
 * point to image pixel coordinates.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using System.Drawing;
	using Zentevik.EvvaVex.Private.Viewing.Display.Interact;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
	using System.Windows.Forms;

	public abstract class ViewAreaUIHandler : UIHandler
	{
		protected IPresentationModel GetPresentationModel(string cluster)
		{
			IUIPane uiPane = UIPane;
			if (uiPane != null)
			{
				IViewArea viewArea = uiPane.ViewArea;
				if (viewArea != null)
				{
					return viewArea.GetPresentationModel(cluster);
				}
			}

			return null;
		}

		protected IImageModel GetImageModel(string cluster)
		{
			IUIPane uiPane = UIPane;
			if (uiPane != null)
			{
				IViewArea viewArea = uiPane.ViewArea;
				if (viewArea != null)
				{
					return viewArea.GetImageModel(cluster);
				}
			}

			return null;
		}

		protected ILutModel GetLut(string cluster)
		{
			IPresentationModel pmodel = GetPresentationModel(cluster);
			return pmodel != null ? pmodel.Lut : null;
		}

		protected IGfxModel GetGfx(string cluster)
		{
			IPresentationModel pmodel = GetPresentationModel(cluster);
			return pmodel != null ? pmodel.Gfx : null;
		}

		protected IGfxModel GetShutters(string cluster)
		{
			IPresentationModel pmodel = GetPresentationModel(cluster);
			return pmodel != null ? pmodel.Shutters : null;
		}

		protected ITransformationModel GetTransformation(string cluster)
		{
			IPresentationModel pmodel = GetPresentationModel(cluster);
			return pmodel != null ? pmodel.Transformation : null;
		}

		/// <summary>
		/// Inverts the transformation matrix built for the current view size and pixel grid.
		/// Without a view area, transformation or image, it returns the input point unchanged, in
		/// view coordinates.
		/// </summary>
		protected PointF ConvertToImageCoords(int x, int y)
		{
			Control viewArea = (Control)ViewArea;
			PointF result = new PointF(x, y);
			if (viewArea != null)
			{
				ITransformationModel tmodel = GetTransformation(null);
				if (tmodel != null)
				{
					IImageModel imodel = GetImageModel(null);
					if (imodel != null && viewArea != null)
					{
						Matrix2D matrix = tmodel.GetTransformationMatrix(imodel,
								new Grid(viewArea.Width, viewArea.Height, Resources.HorizontalPixelSize,
										 Resources.VerticalPixelSize / Resources.HorizontalPixelSize))
								.CreateInverse();
						result *= matrix;
					}
				}

				return result;
			}

			return result;
		}
	}
}
