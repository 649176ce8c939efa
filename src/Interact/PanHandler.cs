/*
 * Pans the image by dragging. The first event starts the handler and caches the transformation
 * model. Each MouseMove shifts the visible window by the image-space distance from the pick point
 * and sets the transformation centre from that window. MouseUp stops the handler and resets the
 * cached state.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using System;
	using System.Drawing;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Interact;

	using System.Reflection;
	using System.Windows.Forms;

	public class PanHandler : ViewAreaUIHandler
	{
		private PointF imagePickPoint = Util2D.NaNPointF;
		private ITransformationModel trafo;

		/// <summary>
		/// Converted lazily from PickPoint on first use and then held fixed for the drag; NaN marks
		/// it as unset.
		/// </summary>
		public PointF ImagePickPoint
		{
			get
			{
				if (Util2D.IsNaN(imagePickPoint))
				{
					imagePickPoint = ConvertToImageCoords(PickPoint.X, PickPoint.Y);
				}

				return imagePickPoint;
			}
		}

		public override bool HandleEvent(EventInfo info, EventArgs args)
		{
			bool result = false;

			if (!IsStarted())
			{
				Start(args);
				trafo = GetTransformation(null);
				Cursor = Cursors.Hand;
				result = true;
			}
			else if (info.Name == "MouseUp")
			{
				Stop();
				result = true;
			}
			else if (info.Name == "MouseMove")
			{
				MouseEventArgs mouse = (object)args as MouseEventArgs;
				Control viewArea = (Control)ViewArea;
				IImageModel imodel = GetImageModel(null);
				if (mouse != null && trafo != null && imodel != null && viewArea != null)
				{
					PointF point = ConvertToImageCoords(mouse.X, mouse.Y);
					PointF diff = new PointF(point.X - ImagePickPoint.X, point.Y - ImagePickPoint.Y);
					Size size = imodel.Size;

					RectangleF window = trafo.GetWindowFor(imodel,
							new Grid(viewArea.Width, viewArea.Height,
									Resources.HorizontalPixelSize,
									Resources.VerticalPixelSize / Resources.HorizontalPixelSize));
					float xorg = window.X - diff.X;
					float yorg = window.Y - diff.Y;

					// The centre is the shifted window midpoint, with the 0.5 pixel offset,
					// normalised by image size. Example: window X 0, width 100, image 200, diff 10
					// gives (-10+0.5+50)/200 = 0.2025.
					PointF pos = new PointF((xorg + 0.5f + window.Width / 2) / size.Width,
							(yorg + 0.5f + window.Height / 2) / size.Height);
					trafo.Center = pos;
				}

				result = true;
			}

			return result;
		}

		/// <summary>
		/// Clears the cached model and pick point so the next drag starts fresh.
		/// </summary>
		public override void Stop()
		{
			trafo = null;
			imagePickPoint = Util2D.NaNPointF;
			base.Stop();
		}
	}
}
