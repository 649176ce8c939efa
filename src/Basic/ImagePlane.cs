using System;
using System.Drawing;
using System.Globalization;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
	/// A receiver rectangle at an absolute position in space. Implicit properties are derived by overloading.
	/// </summary>
	public class ImagePlane : IImagePlane, IGrid, ICloneable
	{
		/// <summary>
		/// Origin is the plane center offset by half a cell, not the raw top-left corner; see
		/// TopLeftOffset.
		/// </summary>
		private Point3F origin = Point3F.Undefined;			//Location of the upper left corner
		/// <summary>
		/// int.MaxValue marks the size as not yet set; IsDefined checks for it.
		/// </summary>
		private Size size = new Size(int.MaxValue, int.MaxValue);			//Pixel count of the plane
		private Point3F axisX = Point3F.Undefined;
		private Point3F axisY = Point3F.Undefined;

		private float cellWidth = float.NaN;				//Dimension in mm
		private float cellHeight = float.NaN;				//Dimension in mm
		private float thickness;					//Thickness of the slice

		/// <summary>
		/// Transformation origin of the slice. Should be its center whenever possible - it is more
		/// convenient for applying mm transformations to the received images center (which an application could 
		/// better define than the image's upper left corner.
		/// </summary>
		public Point3F Origin
		{
			get
			{
                return this.origin;
			}
			set
			{
				this.origin = value;
			}
		}

		/// <summary>
		/// Define location of the upper left corner of the displayed image.
		/// </summary>
		public Point3F TopLeftOrigin
		{
			get
			{
				// Undefined axes give an undefined offset, so the result is undefined as well.
				return this.origin - this.TopLeftOffset;
			}
			set
			{
				this.origin = value + this.TopLeftOffset;
			}
		}

		public Size Size
		{
			get
			{
				return this.size;
			}
			set
			{
				this.size = value;
			}
		}

		/// <summary>
		/// Physical size.
		/// </summary>
		public SizeF SizeInMM
		{
			get
			{
				// Example: 512 by 512 cells of 0.5 mm give 256 by 256 mm.
				return new SizeF(this.CellWidth * this.size.Width, this.CellHeight * this.size.Height);
			}
		}

		public Point3F AxisX
		{
			get
			{
				return this.axisX;
			}
			set
			{
				this.axisX = value;
			}
		}

		public Point3F AxisY
		{
			get
			{
				return this.axisY;
			}
			set
			{
				this.axisY = value;
			}
		}

		/// <summary>
		/// Gets plane normal.
		/// </summary>
		public Point3F AxisZ
		{
			get
			{
				if (!this.axisX.IsDefined || !this.axisY.IsDefined) return Point3F.Undefined;
				// Undefined unless both in-plane axes are set; normalized so only direction
				// remains.
				return Point3F.CrossProduct(this.axisX, this.axisY).AsUnitVector;		// cheap but correct
			}
		}

		public float CellWidth
		{
			get
			{
				return this.cellWidth;
			}
			set
			{
				this.cellWidth = value;
			}
		}

		public float CellHeight
		{
			get
			{
				return this.cellHeight;
			}
			set
			{
				this.cellHeight = value;
			}
		}

		public float CellSizeRatio
		{
			get
			{
				// Height over width; zero or negative width reports a ratio of 1.
				if (this.cellWidth > 0) return this.cellHeight / this.cellWidth;
				return 1;
			}
			set
			{
				// The ratio is derived from both cell sizes and cannot be set alone.
				throw new NotSupportedException("set_CellSizeRatio");
			}
		}

		public float Thickness
		{
			get
			{
				return this.thickness;
			}
			set
			{
				this.thickness = value;
			}
		}

		public Point3F Center
		{
			get
			{
				if (!IsDefined) return Point3F.Undefined;
				SizeF sizeMM = this.SizeInMM;
				// Center of the plane in plane millimetres: half the physical width and height.
				Point3F centerMM = new Point3F(sizeMM.Width / 2, sizeMM.Height / 2, 0);
				// Get a zero-based matrix to move relative to center of the plane
				Matrix3D worldToPlanePixels = this.WorldToPlane.CreateInverse();
				// Dropping the translation turns the inverse into a pure direction mapping, so
				// only the offset from the top left is computed.
				worldToPlanePixels.Translation = Point3F.Empty;
				Point3F m = centerMM * worldToPlanePixels;
				// Now reference back to world coordinates
				return this.TopLeftOrigin + m;
			}
			set
			{
				// Temporarily move top left to zero
				Origin = Point3F.Empty;
				if (!IsDefined) throw new InvalidOperationException("plane is not fully defined");
				SizeF sizeMM = this.SizeInMM;
				Point3F centerMM = new Point3F(sizeMM.Width / 2, sizeMM.Height / 2, 0);
				// Get a zero-based matrix to move relative to center of the plane
				Matrix3D worldToPlanePixels = this.WorldToPlane.CreateInverse();
				worldToPlanePixels.Translation = Point3F.Empty;
				Point3F m = centerMM * worldToPlanePixels;
				this.origin = value - m + this.TopLeftOffset;
			}
		}

		/// <summary>
		/// Test if all the fields are properly made,
		/// </summary>
		public bool IsDefined
		{
			get
			{
				if (!axisX.IsDefined) return false;
				if (!axisY.IsDefined) return false;
				// int.MaxValue in either dimension means the size was never assigned.
				if (size.Width == int.MaxValue || size.Height == int.MaxValue) return false;
				if (float.IsNaN(cellWidth) || float.IsNaN(cellHeight)) return false;
				// Zero-sized cells would divide by zero in PlaneMMToPixels.
				if (Compare.Equals(cellWidth, 0) || Compare.Equals(cellHeight, 0)) return false;
				return origin.IsDefined;
			}
		}

		/// <summary>
		/// Convert origin between top-lef and consistant center.
		/// </summary>
		private Point3F TopLeftOffset
		{
			get
			{
				Point3F z = AxisZ;
				if (!z.IsDefined) return Point3F.Undefined;
				Matrix3D pointToWorld =
					new Matrix3D(
						axisX.X, axisY.X, z.X, 0,
						axisX.Y, axisY.Y, z.Y, 0,
						axisX.Z, axisY.Z, z.Z, 0);
				// Half a cell in plane space, mapped into world space through the axes as columns.
				Point3F toCenterPlaneSpace = new Point3F(CellWidth / 2, CellHeight / 2, 0);
				Point3F toCenterWorldSpace = toCenterPlaneSpace * pointToWorld;
				return toCenterWorldSpace;
			}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ImagePlane()
		{
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="template">Instance to be copied.</param>
		public ImagePlane(IImagePlane template)
		{
			this.Origin = template.Origin;
			this.Size = template.Size;
			this.AxisX = template.AxisX;
			this.AxisY = template.AxisY;
			this.CellWidth = template.CellWidth;
			this.CellHeight = template.CellHeight;
			this.Thickness = template.Thickness;
		}

		/// <summary>
		/// Get matrix that transforms points from world coordinate system to local plane and back.
		/// </summary>
		public Matrix3D WorldToPlane
		{
			get
			{
				Point3F z = AxisZ;
				// Returns null when either axis is undefined; callers that multiply by it must
				// check first.
				if (!z.IsDefined) return null;
				Matrix3D world2Plane = new Matrix3D(axisX.X, axisX.Y, axisX.Z, 0,
				                                    axisY.X, axisY.Y, axisY.Z, 0,
				                                    z.X, z.Y, z.Z, 0);
				// Without a defined origin the matrix only rotates.
				if (origin.IsDefined) world2Plane.Translation = (TopLeftOffset - origin) * world2Plane;
				return world2Plane;
			}
		}

		/// <summary>
		/// Get matrix that transforms points from world coordinate system to window pixel coordinates.
		/// </summary>
		public Matrix3D WorldToPlanePixels
		{
			get
			{
				Matrix2D planeMMToPixels = this.PlaneMMToPixels;
				Matrix3D planeMMToPixels3D =
					new Matrix3D(
						planeMMToPixels[0, 0], planeMMToPixels[0, 1], 0, planeMMToPixels[0, 2],
						planeMMToPixels[1, 0], planeMMToPixels[1, 1], 0, planeMMToPixels[1, 2],
						0, 0, 1, 0
						);
				Matrix3D worldToPlaneMM = this.WorldToPlane;
				// Plane millimetres to pixels is applied after world to plane.
				return planeMMToPixels3D*worldToPlaneMM;
			}
		}

		private Matrix2D PlaneMMToPixels
		{
			get
			{
				SizeF a = this.SizeInMM;
				Size b = this.Size;
				Matrix2D r =
					new Matrix2D(
						b.Width/a.Width, 0, -0.5f,
						0, b.Height/a.Height, -0.5f
						);
				return r;
			}
		}

		public Line3F Intersect(IImagePlane plane)
		{
			throw new NotSupportedException("later");
		}
		
		/// <summary>
		/// Find point where the line intersects the image plane.
		/// </summary>
		/// <param name="line">Line</param>
		/// <param name="bound">Test if point lays within image boundaries</param>
		/// <returns>Intersection point in mm</returns>
		public Point3F Intersect(Line3F line, bool bound)
		{
			// A line shorter than 0.001 has no usable direction.
			if (Compare.Equals(line.Size,0,0.001f)) return Point3F.Undefined;
			// abc is unit vector and direction of the line
			Point3F abc = (line.P2 - line.P1).AsUnitVector;
			Point3F ijk = AxisZ;
			// lines direction vector is perpendicular to plane vector
			if (Compare.Equals(Point3F.DotProduct(ijk, abc), 0)) return Point3F.Undefined;
			// Distance along the unit direction from P1 to the plane.
			float r = Point3F.DotProduct(TopLeftOrigin - line.P1, ijk) / Point3F.DotProduct(ijk, abc);
			// point where plane crosses line
			Point3F p = line.P1 + abc * r;
			if (bound)
			{
                // Check for best point on maximum-length line
                if ((line.Center - p).Size > line.Size / 2) return Point3F.Undefined;
                // Get point relative to origin
				Point3F localPoint = p * WorldToPlane;
				// Check if point within our size
				SizeF sizeMM = SizeInMM;
                // Bounds are in millimetres relative to the plane's transformed origin.
                if (localPoint.X < 0 || localPoint.Y < 0 || localPoint.X > sizeMM.Width || localPoint.Y > sizeMM.Height) return Point3F.Undefined;
			}
            // point is in world coordinates
			return p;
		}

		/// <summary>
		/// Get a point projected onto this plane.
		/// </summary>
		/// <param name="point">The point to project.</param>
		/// <returns></returns>
		public Point3F Project(Point3F point)
		{
			Matrix3D dicomToPixels = this.WorldToPlane;
			Point3F wip = point*dicomToPixels;
			// Dropping the plane-normal component puts the point on the plane before mapping back
			// to world space.
			wip.Z = 0;
			return wip*dicomToPixels.CreateInverse();
		}

		/// <summary>
		/// Get distance of point from plane.
		/// </summary>
		/// <param name="point">The point to measure from.</param>
		public float Distance(Point3F point)
		{
			// Plane Z is the signed distance along the normal; only the magnitude is returned.
			return Math.Abs(((point*WorldToPlane).Z));
		}

		/// <summary>
		/// Rotates around axis.
		/// </summary>
		/// <param name="angle">Angle of rotation in radians, counterclockwise.</param>
		/// <param name="axis">Vector of the rotation axis.</param>
		public void Rotate(float angle, Point3F axis)
		{
			Matrix3D m = this.WorldToPlane;
			m.Rotate(angle, axis);
			// Axes are read back from the rows of the rotated matrix.
			this.axisX = new Point3F(m[0, 0], m[0, 1], m[0, 2]);
			this.axisY = new Point3F(m[1, 0], m[1, 1], m[1, 2]);
		}

		/// <summary>
		/// Transforms plane by a matrix.
		/// </summary>
		public void Transform(Matrix3D matrix)
		{
			if (matrix != null)
			{
				axisX = axisX * matrix;
				axisY = axisY * matrix;
				origin = origin * matrix;
				// now adjust pixel spacing, which are implicitly encoded into the axis vectors
				Point3F zero = new Point3F(0, 0, 0);
				// The image of the zero point is the matrix translation; subtracting it leaves the
				// axes as pure directions.
				zero = zero * matrix;
				axisX -= zero;
				axisY -= zero;
				// Axis lengths after the transform scale the cell sizes.
				cellWidth *= axisX.Size;
				cellHeight *= axisY.Size;
				axisX = axisX.AsUnitVector;
				axisY = axisY.AsUnitVector;
			}
		}

		public override string ToString()
		{
			return Msg.Format("\torigin", origin.ToString()) +		//Location of the upper left corner
				Msg.Format("\tsize", size.ToString()) +			//Pixel count of the plane
				Msg.Format("\taxisX", axisX.ToString()) +
				Msg.Format("\taxisY", axisY.ToString()) +
				Msg.Format("\tcellWidth", cellWidth.ToString(CultureInfo.CurrentCulture)) +			//Dimension in mm
				Msg.Format("\tcellHeight", cellHeight.ToString(CultureInfo.CurrentCulture)) +			//Dimension in mm
				Msg.Format("\tthickness", thickness.ToString(CultureInfo.CurrentCulture)) + ")";		//Thickness of the slice
		}

		#region ICloneable Members

		public object Clone()
		{
			// Shallow copy; Point3F members are shared as they are held.
			return MemberwiseClone();
		}

		#endregion

		#region Object overrides

		public override bool Equals(Object obj)
		{
			IImagePlane plane = obj as IImagePlane;
			if (plane != null 
				&& Origin.Equals(plane.Origin)
				&& Size.Equals(plane.Size) 
				&& AxisX.Equals(plane.AxisX) &&
					AxisY.Equals(plane.AxisY) 
					&& Compare.Equals(CellWidth, plane.CellWidth)
				&& Compare.Equals(CellHeight, plane.CellHeight)
				&& Compare.Equals(Thickness, plane.Thickness))
				return true;
			return false;
		}

		public override int GetHashCode()
		{
			// Equal planes have equal thickness, so this stays consistent with Equals but spreads
			// poorly.
			return (int) thickness;
		}

		#endregion
	}
}
