using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
    /// <summary>
    /// This class handle the math operation of two vector(point with x,y,z) 
    /// such as vector production, vector dot, unit vector and modulus.
    /// for reference from 3d graphics
    /// </summary>
    public sealed class Util3D
    {
        /// <summary>
        /// Initializes a new instance of the Util3D class
        /// </summary>
        private Util3D()
        {
        }

        /// <summary>
        /// calculate the production of two vector
        /// use the Serrus's rule.
        /// </summary>
        /// <param name="vector1">first Point3F, (x,y,z,) three coords in space</param>
        /// <param name="vector2">second Point3F</param>
        /// <returns>a Point3F</returns>
        public static Point3F OutVector(Point3F vector1, Point3F vector2)
        {
            // Components follow the right-hand rule: (1,0,0) x (0,1,0) gives (0,0,1), and swapping
            // the arguments negates the result.
            Point3F result = new Point3F((vector1.Y * vector2.Z - vector1.Z * vector2.Y),
            (vector1.Z * vector2.X - vector1.X * vector2.Z),
            (vector1.X * vector2.Y - vector1.Y * vector2.X));

            return result;
        }

        /// <summary>
        /// calculate the dot produciont of two vector.
        /// </summary>
        /// <param name="vector1">first Point3F</param>
        /// <param name="vector2">second Point3F</param>
        /// <returns>a Float</returns>
        public static float InVector(Point3F vector1, Point3F vector2)
        {
            // Zero when the vectors are perpendicular; for unit vectors the result is the cosine
            // of the angle between them.
            return vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
        }

        /// <summary>
        /// Create a unit vector from any vector
        /// </summary>
        /// <param name="vector">Point3F</param>
        /// <returns>a Point3F</returns>
        public static Point3F CreateUnitVector(Point3F vector)
        {
            float modulus = VectorModulus(vector);

            // A zero-length vector has no direction, so it is logged and answered with
            // Point3F.Undefined instead of dividing by zero.
            if (Compare.Equals(modulus, 0f))
            {
                JLog.Error = "Cannot create UnitVector from " + vector;
                return Point3F.Undefined;
            }

            // Each component is divided by the length, e.g. (3,0,4) has length 5 and becomes
            // (0.6,0,0.8).
            Point3F result = new Point3F(vector.X / modulus, vector.Y / modulus, vector.Z / modulus);
            
            return result;
        }

        /// <summary>
        /// calculate the Modulus of vector, i.e. the norm or length.
        /// </summary>
        /// <param name="vector">Point3F</param>
        /// <returns>a float</returns>
        public static float VectorModulus(Point3F vector)
        {
            // Euclidean length, e.g. (3,0,4) gives 5; the squares are summed in float before the
            // root is taken.
            return (float)Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z);
        }
    }
}
