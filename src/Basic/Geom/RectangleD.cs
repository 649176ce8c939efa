using System;
using System.Drawing ;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
	/// <summary>
	/// RectangleF in Doublle Precision
	/// </summary>
    public struct RectangleD {
		// Internal
		double x,y,width,height;
		
        /// <summary>
        /// Empty rectangle
        /// </summary>
        public static RectangleD Empty {
			get {return new RectangleD(0,0,0,0);}
		}

		/// <summary>
		/// For structs
		/// </summary>
		public bool IsEmpty {
			// Only the size is checked. A rectangle with zero size at any location counts as
			// empty.
			get { return Compare.Equals(width, 0) && Compare.Equals(height,0); }
		}

        /// <summary>
        /// X-coordinate of upper left corner
        /// </summary>
        public double X {
            get {
                return x;
            }
            set {
                x = value;
            }
        }

        /// <summary>
        /// Y-coordinate of upper left corner
        /// </summary>
        public double Y {
            get {
                return y;
            }
            set {
                y = value;
            }
        }

        /// <summary>
        /// The width of the rectangle
        /// </summary>
        public double Width {
            get {
                return width;
            }
            set {
                width = value;
            }
        }

        /// <summary>
        /// The height of the rectangle
        /// </summary>
        public double Height {
            get {
                return height;
            }
            set {
                height = value;
            }
        }

        /// <summary>
        /// Get Gdi+ version
        /// </summary>
        public RectangleF AsRectangleF 
        {
			// Narrowing to float can lose precision for large coordinates.
			get {return new RectangleF((float)x, (float)y, (float)width, (float)height);}
		}


        /// <summary>
        /// Constructor
        /// </summary>
        public RectangleD(double aX, double aY, double aWidth, double aHeight) {
            x = aX;
            y = aY;
            width = aWidth;
            height = aHeight;
        }

         /// <summary>
        /// Copy constructor
        /// </summary>
        public RectangleD(RectangleD aRect) {
            x = aRect.X;
            y = aRect.Y;
            width = aRect.Width;
            height = aRect.Height;
        }

         /// <summary>
        /// Copy constructor from Gdi+ object
        /// </summary>
        public RectangleD(RectangleF aRect) {
            x = aRect.X;
            y = aRect.Y;
            width = aRect.Width;
            height = aRect.Height;
        }

		#region Object

		/// <summary>
		/// Compares the four fields one after another, each with the default tolerance of
		/// Compare.Equals.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is RectangleD) {
                if (Compare.Equals(x, ((RectangleD)obj).X)) {
                    if (Compare.Equals(y, ((RectangleD)obj).Y)) {
                        if (Compare.Equals(width, ((RectangleD)obj).Width)) {
                            return Compare.Equals(height, ((RectangleD)obj).Height);
                        }
                    }
                }
                return false;
            } else {
                return false;
            }
		}
		
		public override int GetHashCode() {
			// The hash uses the sum of the fields, so rectangles whose fields differ but have the
			// same sum collide.
			return (x+y+width+height).GetHashCode();
		}
		
		public override string ToString() {
            return string.Format("({0}, {1}, {2}, {3})", x, y, width, height);
		}

		#endregion Object
	}
}
