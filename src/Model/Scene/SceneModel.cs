/*
 * Holds the description of a scene to render: a view geometry, a list of visuals and a list of
 * lights, the display grid size, background, ambient light, depth-cue settings and an optional
 * data object. Most setters store the value and then call the inherited NotifyChange(null), and a
 * changed ViewGeometry also calls DeConsolidate. SceneResultGrid splits the geometry's extent into
 * DisplayColumns by DisplayRows cells; for a cone it uses the view width and height at
 * ViewDistance. ImagePlane copies that grid and adds axes, slab thickness and the upper-left cell
 * center.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

#endregion Using Directives


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Scene
{
	public class SceneModel : AbstractModel, ISceneModel
	{
		// for tracking to which AppObject this visualization belongs,
		// this field is optional and could be left empty ...
		private IDataObject sceneDataObject = null;
		
		private IViewGeometry geometry;
		private ArrayList visuals;
		/// <summary>
		/// Both counts start at 0 and are divisors in SceneResultGrid, so they must be set to
		/// positive values before that is read; float division by zero gives infinity or NaN rather
		/// than an exception.
		/// </summary>
		private int displayRows;
		private int displayColumns;
		private double displayBackgroundValue;
		private Color displayBackgroundColor;

		//lightning
		private ArrayList lights;
		/// <summary>
		/// Kept apart from the lights list and null until AmbientLight is set.
		/// </summary>
		private LightSource ambientLight;
		
		//rendering pratical issues
		private RenderPolicy renderPolicy;

		private DepthCueFunction depthCueFunction = DepthCueFunction.None;
		private double depthCueBegin = double.NaN;
		private double depthCueLambda = double.NaN;
		

		/// <summary>
		/// With geometry null the scene reports IsEmpty until ViewGeometry is set and a visual is
		/// added.
		/// </summary>
		public SceneModel() : base()
		{
			geometry = null;
			ambientLight = null;
			visuals = new ArrayList();
			lights = new ArrayList(); 
		}

		public static SceneModel Empty
		{
			// Builds a new instance on every read, so changing one does not affect later reads.
			get { return new SceneModel(); }
		}

		public override bool IsEmpty
		{
			get { return (geometry == null || visuals == null || visuals.Count == 0); }
		}

		public IDataObject DataObject
		{
			get { return sceneDataObject; }
			set { sceneDataObject = value; }
		}
		
		public IViewGeometry ViewGeometry
		{
			get { return geometry; }
			set
			{
				// An equal geometry is ignored without notifying; while the current geometry is
				// null, any assignment, even null, is stored and notifies.
				if ((geometry == null) || !geometry.Equals(value))
				{
					geometry = value; 
					NotifyChange(null);
					DeConsolidate();
				}
			}
		}

		public int DisplayRows
		{
			get { return displayRows;}
			// Unlike ViewGeometry, this and the other display setters notify even when the value
			// is unchanged.
			set { displayRows = value; NotifyChange(null); } 
		}
		
		public int DisplayColumns
		{
			get { return displayColumns; }
			set { displayColumns = value; NotifyChange(null); }
		}


		public double DisplayBackgroundValue
		{
			get { return displayBackgroundValue; }
			set {displayBackgroundValue = value; NotifyChange(null);}
		}
		
		public Color DisplayBackgroundColor
		{
			get { return displayBackgroundColor; }
			set { displayBackgroundColor = value; NotifyChange(null); }
		}

		public void AddVisual(IVisual visual)
		{
			// No null or duplicate check, so the same visual can be added twice.
			visuals.Add(visual);
			NotifyChange(null);
		}

		public IList Visuals
		{
			// Returns the live list, so adding through it skips the NotifyChange call that
			// AddVisual makes.
			get { return visuals; }
		}

		public void AddLight(LightSource source)
		{
			lights.Add(source);
			NotifyChange(null);
		}

		public IList Lights
		{
			get { return lights; }
		}

		public RenderPolicy RenderPolicy
		{
			get { return renderPolicy; }
			// Like DataObject, this setter does not call NotifyChange.
			set { renderPolicy = value; }
		}

		public LightSource AmbientLight
		{
			get { return ambientLight; }
			set { ambientLight = value; NotifyChange(null); }
		}

		public double DepthCueBegin
		{
			get { return depthCueBegin; }
			set { depthCueBegin = value; NotifyChange(null); }
		}
		
		public double DepthCueLambda
		{
			get { return depthCueLambda; }
			set {depthCueLambda = value; NotifyChange(null);}
		}

		public DepthCueFunction DepthCueFunction
		{
			get { return depthCueFunction; }
			set { depthCueFunction = value; NotifyChange(null); }
		}

		public IGrid SceneResultGrid
		{
			get
			{
				if (IsEmpty)
					return null;

				// Frame and ribbon use the same arithmetic: an extent of 200 by 100 with 4 columns
				// and 2 rows gives breadth 200/4 = 50 and ratio (100/2)/50 = 1, so Grid(4, 2, 50,
				// 1).
				if (ViewGeometry is FrameGeometry)
				{
					SizeF extent = ((FrameGeometry)ViewGeometry).Extent;
					float rowBreadth = extent.Width/DisplayColumns;
					float rowHeightOverBreadth = (extent.Height/DisplayRows)/rowBreadth;
					return new Grid(DisplayColumns,DisplayRows,rowBreadth,rowHeightOverBreadth);
				}
				if (ViewGeometry is RibbonGeometry)
				{
					SizeF extent = ((RibbonGeometry)ViewGeometry).Extent;
					float rowBreadth = extent.Width/DisplayColumns;
					float rowHeightOverBreadth = (extent.Height/DisplayRows)/rowBreadth;
					return new Grid(DisplayColumns,DisplayRows,rowBreadth,rowHeightOverBreadth);
				}
				if (ViewGeometry is ConeGeometry)
				{
					ConeGeometry cone = (ConeGeometry)ViewGeometry;
					// Width and height of the view at ViewDistance, 2 * |ViewDistance| * tan(angle
					// / 2), with the angle in radians as Math.Tan expects; distance 10 and a width
					// angle of pi/2 give w = 20.
					float w = (float)(2.0f * Math.Abs(cone.ViewDistance) * Math.Tan(cone.FieldOfView.Width/2.0f));
					float h = (float)(2.0f * Math.Abs(cone.ViewDistance) * Math.Tan(cone.FieldOfView.Height/2.0f));
					float rowBreadth = (float)(w/DisplayColumns);
					float rowHeight = (float)(h/DisplayRows);
					float rowHeightOverBreadth = rowHeight/rowBreadth;
					return new Grid(DisplayColumns,DisplayRows,rowBreadth,rowHeightOverBreadth);

				}
				return null;
			}
		}

		/// <summary>
		/// Only frame and cone geometries get axes, thickness and origin. Any other geometry leaves
		/// those at the ImagePlane defaults, while cell size and grid size are still copied when
		/// SceneResultGrid gives a grid.
		/// </summary>
		public virtual IImagePlane ImagePlane
		{
			get
			{
				if (IsEmpty)
					return null;
				ImagePlane imagePlane = new ImagePlane();
				IGrid rootGrid = SceneResultGrid;
				// A non-empty scene whose geometry gives no grid gets a default ImagePlane, not
				// null; only an empty scene returns null.
				if (rootGrid == null)
					return imagePlane;
				imagePlane.CellWidth = rootGrid.CellWidth;
				imagePlane.CellHeight = rootGrid.CellHeight;
				imagePlane.Size = rootGrid.Size;
				if (ViewGeometry is FrameGeometry)
				{
					FrameGeometry frame = (FrameGeometry)ViewGeometry;
					imagePlane.AxisX = frame.AxisX;
					imagePlane.AxisY = frame.AxisY;
					imagePlane.Thickness = frame.SlabUpper-frame.SlabLower;
					imagePlane.Origin = GetUpperLeftCenter(frame, rootGrid);
			}
				if (ViewGeometry is ConeGeometry)
				{
					ConeGeometry cone = (ConeGeometry)ViewGeometry;
					imagePlane.AxisX = cone.AxisX;
					imagePlane.AxisY = cone.AxisY;
					imagePlane.Thickness = cone.SlabUpper-cone.SlabLower;
					imagePlane.Origin = GetUpperLeftCenter(cone, rootGrid);
				}
				return imagePlane;
			}
		}

		// Aux methods
		private Point3F GetUpperLeftCenter(FrameGeometry frame, IGrid grid)
		{
			// Moves from Origin against both axes by half the extent less half a cell: with width
			// 200 and cells of 50 the shift is 75, the center of the first of four cells when
			// Origin is the middle of the extent.
			Point3F origin = frame.Origin;
			origin -= frame.AxisX*((frame.Extent.Width-grid.CellWidth)/2.0f);
			origin -= frame.AxisY*((frame.Extent.Height-grid.CellHeight)/2.0f);
			return origin;
		}

		private Point3F GetUpperLeftCenter(ConeGeometry cone, IGrid grid)
		{
			Point3F origin = cone.Origin;
			// Repeats the cone width and height from SceneResultGrid so the shift matches the grid
			// built there.
			float w = (float)(2.0f * Math.Abs(cone.ViewDistance) * Math.Tan(cone.FieldOfView.Width/2.0f));
			float h = (float)(2.0f * Math.Abs(cone.ViewDistance) * Math.Tan(cone.FieldOfView.Height/2.0f));
			origin -= cone.AxisX*((w-grid.CellWidth)/2.0f);
			origin -= cone.AxisY*((h-grid.CellHeight)/2.0f);
			return origin;
		}
	}
}
