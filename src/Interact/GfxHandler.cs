/*
 * Lets the user create or edit vector graphics on the displayed image with the mouse. On the first
 * mouse event, InitTarget either builds a new graphic of the static ConstructionType, laid out as
 * a small ring of coordinates around the click, or picks an existing image-relative graphic from
 * the Gfx layers and then the Shutters layers. If nothing is found, the event goes to a fresh
 * ZoomHandler. Once started, MouseMove drags the whole graphic or one coordinate, and MouseUp
 * releases it. Points are normalised to image size with a 0.5 pixel offset and mapped into the
 * graphic's frame through imageToTargetTransform. The construction settings are static, so every
 * instance shares them.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Reflection;
	using System.Windows.Forms;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
	using Log = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Interact;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

	public class GfxHandler : ViewAreaUIHandler
	{
		/// <summary>
		/// Tolerance in normalised image units; PickTolerance divides it by the zoom.
		/// </summary>
		private static readonly SizeF PICK_TOLERANCE = new SizeF(0.04f, 0.04f);

		private static Type constructionType = null;
		private static Color contructionColor = MIPColors.GFX_A;
		private static Color contructionFillColor = Color.Empty;
		private static int contructionAlpha = 255;
		private static float contructionWidth = 3f;
		private static DashStyle contructionStyle = DashStyle.Solid;
		private static string contructionText = "Edit Text";
		private static Font font = null;

		/// <summary>
		/// -1 means the whole graphic moves; otherwise this is the coordinate being dragged. A
		/// value equal to CoordinateCount makes DragTarget append a coordinate.
		/// </summary>
		private int targetCoordIndex = -1;

		public GfxHandler()
		{
		}

		public static Type ConstructionType { get => constructionType;
			set
			{
				constructionType = value;
				_ = constructionType;
			}
		}

		public static Font Font { get => font; set => font = value; }

		/// <summary>
		/// An empty value restores the default MIPColors.GFX_A instead of being stored.
		/// </summary>
		public static Color Color { get => contructionColor;
			set
			{
				if (((Color)value).IsEmpty)
				{
					contructionColor = MIPColors.GFX_A;
				}
				else
				{
					contructionColor = value;
				}
			}
		}

		public static Color FillColor { get => contructionFillColor;
			set => contructionFillColor = value;
		}

		public static int Alpha { get => contructionAlpha;
			set => contructionAlpha = value;
		}

		public static float LineWidth { get => contructionWidth;
			set => contructionWidth = value;
		}

		public static DashStyle LineStyle { get => contructionStyle;
			set => contructionStyle = value;
		}

		public static string InitialText { get => contructionText;
			set => contructionText = value;
		}

		/// <summary>
		/// Graphic being created or dragged, or null between presses.
		/// </summary>
		private object target;
		/// <summary>
		/// Maps normalised image points into the target's own coordinate frame; it is set whenever
		/// a target is created or picked.
		/// </summary>
		private Matrix2D imageToTargetTransform;
		/// <summary>
		/// Last pointer position in normalised image units; DragTarget advances it on each
		/// whole-graphic move.
		/// </summary>
		private PointF normImagePickPoint;

		/// <summary>
		/// Example: at zoom 2 the 0.04 tolerance becomes 0.02 of the image size, so the pick region
		/// keeps the same size on screen. With no transformation model the zoom stays 1.
		/// </summary>
		private SizeF PickTolerance
		{
			get
			{
				float zoom = 1f;
				ITransformationModel tmodel = GetTransformation(null);
				if (tmodel != null)
				{
					zoom = tmodel.ZoomFactor;
				}

				SizeF result;
				SizeF tmp = PICK_TOLERANCE;
				result = new SizeF(tmp.Width / zoom, PICK_TOLERANCE.Height / zoom);
				return result;
			}
		}

		public override bool HandleEvent(System.Reflection.EventInfo info, EventArgs args)
		{
			bool result = false;
			// Non-mouse events are ignored and report not handled.
			MouseEventArgs mouse = (object)args as MouseEventArgs;

			if (mouse == null)
			{
				return false;
			}

			Point viewPoint = UIPane.UIPaneToViewArea(new Point(mouse.X, mouse.Y));

			// Any mouse event that arrives while not started tries to start a drag. Start
			// registers this handler as the pane's EventHandler.
			if (!IsStarted())
			{
				if (InitTarget(viewPoint))
				{
					Start(args);
					result = true;
				}
				else
				{
					// On a miss the event goes to a new ZoomHandler; its result is ignored and
					// this handler stays unstarted.
					UIHandler handler = new ZoomHandler();
					handler.UIPane = UIPane;
					handler.HandleEvent(info, args);
				}
			}
			else
			{
				if (info.Name == "MouseUp")
				{
					ReleaseTarget(viewPoint);
					Stop();
					result = true;
				}
				else
				{
					if (info.Name == "MouseMove")
					{
						DragTarget(viewPoint);
						result = true;
					}
				}
			}

			return result;
		}

		public override void Stop()
		{
			base.Stop();
		}

		private bool InitTarget(Point viewPoint)
		{
			bool result = false;

			IImageModel imodel = GetImageModel(null);
			if (imodel != null)
			{
				Size size = imodel.Size;
				normImagePickPoint = ConvertToImageCoords(viewPoint.X, viewPoint.Y);
				// Example: image x 99.5 on a 200-pixel-wide image gives (99.5+0.5)/200 = 0.5, so
				// the pixel area from -0.5 to width-0.5 maps to 0..1.
				normImagePickPoint = new PointF((normImagePickPoint.X + 0.5f) / (float)size.Width,
						(normImagePickPoint.Y + 0.5f) / (float)size.Height);

				if (ConstructionType != null)
				{
					try
					{
						IGfxGeneric2DModel tmp =
							(IGfxGeneric2DModel)Utils.CreateInstance(ConstructionType);
						// Shutter types go into the shutters model and all others into Gfx.
						IGfxModel gmodel = tmp is IShutter ? GetShutters(null) : GetGfx(null);

						gmodel.Visible = true;
						IGfxLayerModel layer = gmodel.DefaultLayer;

						if (!Color.IsEmpty)
						{
							// Alpha replaces the alpha of both the outline and the fill colour.
							tmp.Color = Color.FromArgb(Alpha, Color);
						}

						if (!FillColor.IsEmpty)
						{
							tmp.FillColor = Color.FromArgb(Alpha, FillColor);
						}

						tmp.LineWidth = LineWidth;
						tmp.LineStyle = LineStyle;

						if (tmp is IGfxStringModel)
						{
							((IGfxStringModel)tmp).Text = InitialText;
							((IGfxStringModel)tmp).Font = Font;
							if (!tmp.Color.IsEmpty)
							{
								((IGfxStringModel)tmp).TextShadowColor =
									ColorUtils.CreateShadowColor(tmp.Color);
							}
						}

						// The new graphic is selected and the layer deselected before the graphic
						// is added.
						tmp.Selected = true;
						layer.Selected = false;
						layer.AddChild(tmp);

						tmp.Scale = new SizeF(size.Width, size.Height);

						// Coordinates go on a circle of radius 0.02 around the click, starting at
						// -135 degrees and evenly spaced. Example with two coordinates: i=0 gives
						// an offset of (-0.014,-0.014), and i=1 (45 degrees) gives
						// (+0.014,+0.014).
						int coordCount = tmp.CoordinateCount;
						if (coordCount > 0)
						{
							float radius = 0.02f;
							for (int i = 0; i < coordCount; i++)
							{
								PointF coord = normImagePickPoint;
								float angle = (-135 * (float)Math.PI / 180f)
										+ (i * 2 * (float)Math.PI) / (float)coordCount;
								float xcos = (float)Math.Cos(-angle) * radius;
								float ysin = (float)Math.Sin(-angle) * radius;

								coord.X += xcos;
								coord.Y -= ysin;

								tmp[i] = coord;
							}
						}

						target = tmp;
						// Dragging reshapes the middle coordinate: index 1 for a two-point
						// graphic. With zero coordinates the index 0 equals CoordinateCount, so
						// the first drag appends.
						targetCoordIndex = coordCount / 2;
						imageToTargetTransform = GfxUtil.
								GetChildToRootTransformation((IGfxGenericModel)target)
								.CreateInverse();
					}
					catch (Exception ex)
					{
						// Any failure while creating or configuring the graphic is logged, not
						// rethrown.
						Log.JLog.Error = ex;
					}
				}
				else
				{
					// Gfx layers are searched before shutters, so a graphic wins over a shutter at
					// the same spot.
					target = PickTarget(normImagePickPoint, GetGfx(null));

					if (target == null)
					{
						target = PickTarget(normImagePickPoint, GetShutters(null));
					}

					if (target != null
						&& target is IGfxGeneric2DModel)
					{
						// imageToTargetTransform was set by PickTarget on this hit.
						PointF trafoPoint = normImagePickPoint * imageToTargetTransform;
						float accuracy = ((IGfxGeneric2DModel)target).GetPickAccuracy(trafoPoint);
						// An accuracy below 0.15 selects the nearest coordinate for reshaping,
						// shown with a cross cursor. Otherwise index -1 moves the whole graphic,
						// shown with a hand cursor.
						if (accuracy < 0.15)
						{
							targetCoordIndex = ((IGfxGeneric2DModel)target).GetNearestCoordIndex(
									trafoPoint);
						}
						else
						{
							targetCoordIndex = -1;
						}
					}
				}

				if (target != null
					&& target is IGfxGeneric2DModel)
				{
					if (targetCoordIndex == -1)
					{
						Cursor = Cursors.Hand;
					}
					else
					{
						Cursor = Cursors.Cross;
					}

					result = true;
				}
			}

			// Cleared at the end of InitTarget, hit or miss, so a construction choice applies to
			// one press only.
			ConstructionType = null;
			return result;
		}

		private void ReleaseTarget(Point viewPoint)
		{
			// A measurement point gets its pixel text for the release position before the target
			// is dropped.
			UpdatePixelStringValue(viewPoint);
			target = null;

			if (ConstructionType != null)
			{
				Cursor = Cursors.Cross;
			}
		}

		private void DragTarget(Point viewPoint)
		{
			if (target != null)
			{
				IImageModel imodel = GetImageModel(null);

				if (imodel != null && ViewArea != null)
				{
					PointF imagePickPoint = ConvertToImageCoords(viewPoint.X, viewPoint.Y);
					Size size = imodel.Size;

					if (target is IGfxGeneric2DModel)
					{
						IGfxGeneric2DModel gmodel = (IGfxGeneric2DModel)target;
						PointF normPoint = new PointF(
								(imagePickPoint.X + 0.5f) / (float)size.Width,
								(imagePickPoint.Y + 0.5f) / (float)size.Height);

						// normImagePickPoint advances after each move, so each Translate applies
						// only the step since the last event.
						if (targetCoordIndex == -1)
						{
							// Move target to the given location.
							Gradient diff = new Gradient(normPoint.X - normImagePickPoint.X,
									normPoint.Y - normImagePickPoint.Y);
							diff *= imageToTargetTransform;
							gmodel.Translate(diff.X, diff.Y);
							normImagePickPoint = normPoint;
						}
						else
						{
							// Change changed coordinate
							PointF trafo = normPoint * imageToTargetTransform;

							// An index past the end appends and advances, so later moves edit the
							// appended coordinate.
							if (targetCoordIndex < gmodel.CoordinateCount)
							{
								gmodel[targetCoordIndex] = trafo;
							}
							else
							{
								gmodel.AddCoord(trafo);
								targetCoordIndex++;
							}
						}

						UpdatePixelStringValue(viewPoint);
					}
				}
			}
		}

		private object PickTarget(PointF imagePosition, IGfxModel container)
		{
			object target = null;

			IImageModel imodel = GetImageModel(null);
			if (imodel != null && ViewArea != null)
			{
				IGfxLayerModel layer = null;
				if (container != null && container.Visible
					&& container.Names is { } names && container.Visible)
				{
					// Layers are scanned from the last name to the first, stopping at the first
					// accepted hit. Each visited layer is deselected.
					for (int i = names.Length - 1; target == null && i >= 0; i--)
					{
						string name = names[i];
						layer = container[name];
						if (layer != null)
						{
							layer.Selected = false;
							target = layer.GetTarget(imagePosition, PickTolerance);
							if (target != null)
							{
								// Graphics that are not image-relative are discarded, and the loop
								// continues with earlier layers.
								if (((IGfxGeneric2DModel)target).ImageRelative)
								{
									((IGfxGeneric2DModel)target).Selected = true;
									imageToTargetTransform = GfxUtil
											.GetChildToRootTransformation(
													(IGfxGeneric2DModel)target).CreateInverse();
								}
								else
								{
									target = null;
								}
							}
						}
					}
				}
			}

			return target;
		}

		private void UpdatePixelStringValue(Point viewPoint)
		{
			if (target != null && target is GfxMeasurementPointModel)
			{
				IImageModel imodel = GetImageModel(null);
				if (imodel != null && ViewArea != null)
				{
					PointF imagePickPoint = ConvertToImageCoords(viewPoint.X, viewPoint.Y);

					// Positions outside the pixel area -0.5..size-0.5 show "No Image" instead of
					// reading a pixel.
					if (imagePickPoint.X < -0.5 || imagePickPoint.Y < -0.5
							|| imagePickPoint.X > imodel.Size.Width - 0.5
							|| imagePickPoint.Y > imodel.Size.Height - 0.5)
					{
						((GfxMeasurementPointModel)target).Text = "No Image";
						return;
					}

					try
					{
						imodel.Access();
						// The row index (Y) comes first, and both indices are rounded to the
						// nearest pixel.
						Pixel pixel = imodel[(int)Math.Round(imagePickPoint.Y),
								(int)Math.Round(imagePickPoint.X)];
						imodel.DeAccess();

						// Gray pixels show one value and colour pixels show R,G,B.
						if (pixel.IsGray())
						{
							((GfxMeasurementPointModel)target).Text = "[" + pixel.Value + "]";
						}
						else
						{
							((GfxMeasurementPointModel)target).Text = "[" + pixel.Red
									+ "," + pixel.Green + "," + pixel.Blue + "]";
						}
					}
					catch (Exception ex)
					{
						// Read errors are logged and the point shows "?".
						Log.JLog.Error = ex;
						((GfxMeasurementPointModel)target).Text = "?";
					}
				}
			}
		}
	}
}
