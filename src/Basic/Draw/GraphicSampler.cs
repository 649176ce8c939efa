using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw {
  /// <summary>
  /// Utility functions to sample outlines (these are often used in two steps: first sample outline to get list of points,
  /// then use GraphicsUtil to draw those points using straight lines) 
  /// </summary>
  public sealed class GraphicSampler {

    private GraphicSampler() {
      // static only
    }


    /// <summary>
    /// Sample ellipse circumference
    /// </summary>
    /// <param name="x">ellipse topleft start point</param>
    /// <param name="y">ellipse topleft start point</param>
    /// <param name="width">width of ellipse</param>
    /// <param name="height">height of ellipse</param>
    /// <param name="nrOfSamples">numer of samples to take</param>
    /// <returns>array of sampled points</returns>
    public static PointF[] SampleEllipse(float x, float y, float width, float height, int nrOfSamples) {
      // Returns nrOfSamples points evenly spaced in angle, starting at the rightmost point (angle
      // 0) and going in the direction of increasing y; the end point is not repeated, so a closed
      // outline needs the first point joined back on. Zero samples gives an empty array, and a
      // negative count fails when the array is allocated.
      PointF[] res = new PointF[nrOfSamples];
      float delta = (float)(Math.PI * 2.0) / nrOfSamples;
      float dx = width / 2;
      float dy = height / 2;
      float angle = 0;
      for (int i = 0; i < nrOfSamples; i++) {
        // Centre is (x + dx, y + dy). For example x=0, y=0, width=10, height=4 with 4 samples
        // gives (10,2), (5,4), (0,2), (5,0).
        res[i] = new PointF(x + dx + dx * (float)Math.Cos(angle), y + dy + dy * (float)Math.Sin(angle));
        angle += delta;
      }
      return res;
    }


    /// <summary>
    /// Sample a quadratic bezier defined by start point p1, control point p2 and end point p3.
    /// </summary>
    public static PointF[] SampleBezier(PointF p1, PointF p2, PointF p3, int nrOfSamples) {
      // With one sample the control point is returned, not a point on the curve. With two samples
      // only the end points are returned, because deltaT would otherwise be 1/1 and the loop would
      // still hold.
      if (nrOfSamples == 1) {
        return new PointF[] { p2 };
      } else if (nrOfSamples == 2) {
        return new PointF[] { p1, p3 };
      }
      PointF[] res = new PointF[nrOfSamples];
      float xt = p1.X;
      float yt = p1.Y;
      // Spaces t so that the first sample is at t=0 and the last is at t=1. For example 5 samples
      // give t = 0, 0.25, 0.5, 0.75, 1.
      float deltaT = 1.0f / (nrOfSamples-1);
      float s = 0;
      for (int i = 0; i < nrOfSamples; i++) {
        // Stores the point computed on the previous pass, so the curve point for s is written one
        // pass later. The last pass computes a value at t slightly above 1 that is never stored.
        res[i] = new PointF(xt, yt); // add (initial) sample point to result
        xt = 0;
        yt = 0;
        s += deltaT;
        // quadratic bezier:
        // Pt = (1-t)2 * P0 + 2 * P1 * (1-t) * t + t * t * P2
        
        float a = (1.0f - s)*(1.0f - s);
        xt += p1.X * a;
        yt += p1.Y * a;
        a = 2*s*(1.0f - s);
        xt += p2.X * a;
        yt += p2.Y * a;
        a = s*s;
        xt += p3.X * a;
        yt += p3.Y * a;
      }
      return res;
    }

    /// <summary>
    /// Given source points which define outline (either closed or not closed),
    /// sample the outline:
    /// - a straight interpolation is used from source point i == 0 to i == 1
    /// - afterwards, bezier sampling is used for i == 1 .. n where n is last (source) point -1 
    /// Desired number of samples is respected, but resulting nunber of samples may differ in order
    /// to get a smooth result.
    /// </summary>
    public static PointF[] SampleBezier(PointF[] sourcePoints, int desiredNrOfSamples, bool closed) {
      List<PointF> res = new List<PointF>();
      int nrSourcePoints = sourcePoints.Length;
      // Throws ArgumentException when fewer samples are asked for than there are source points.
      // When the counts are equal, the caller's own array is returned, not a copy.
      if (desiredNrOfSamples < nrSourcePoints) {
        throw new ArgumentException(string.Format("desiredNrOfSamples {0} too small:", desiredNrOfSamples));
      } else if (desiredNrOfSamples == nrSourcePoints) { // cannot put more points in
        return sourcePoints;
      }
      // Integer division, so the output size only roughly matches the request. For example 4
      // points with 10 desired samples gives 2, which is raised to 3. Each quad then adds 2
      // points, because its last point is dropped.
      int samplesPerQuad = desiredNrOfSamples / nrSourcePoints;
      if (samplesPerQuad < 3) {
        samplesPerQuad = 3;
      }
      if (!closed) {
        res.Add(sourcePoints[0]); // initial point - do not sample separately, just copy
      }
      // An open outline has nrSourcePoints-2 quads, each centred on an interior point. A closed
      // outline wraps around with the modulo, so each source point gets a quad. An open outline
      // with fewer than 3 points gets no curved part, only the copied end points.
      int sampleQuadCount = closed ? nrSourcePoints : nrSourcePoints - 2;
      for (int i = 0; i < sampleQuadCount; i++) {
        /*
         * Sample 1 ........... 2 ........... 3
         * bezierStartPoint ... bezierMid ... controlPoint ...... . . next ....... . . . bezierEnd
         */
        PointF sample1 = sourcePoints[i % nrSourcePoints];
        PointF sample2 = sourcePoints[(i + 1) % nrSourcePoints];
        PointF sample3 = sourcePoints[(i + 2) % nrSourcePoints];
        // Each quad runs from the midpoint of one segment to the midpoint of the next, with the
        // shared source point as control point. Neighbouring quads therefore meet at the same
        // midpoint with a continuous tangent.
        PointF bezierStartPoint = new PointF((sample1.X + sample2.X) / 2, (sample1.Y + sample2.Y) / 2);
        PointF bezierControlPoint = sample2;
        PointF bezierEndPoint = new PointF((sample2.X + sample3.X) / 2, (sample2.Y + sample3.Y) / 2);

        PointF[] samples = SampleBezier(bezierStartPoint, bezierControlPoint, bezierEndPoint, samplesPerQuad);
        for (int j = 0; j < samples.Length - 1; j++) { // add (initial) samples but not last point of quad; is added by addition in loop
          res.Add(samples[j]);
        }
        bool lastQuad = (i == sampleQuadCount - 1);
        if (lastQuad && !closed) { // do not loose last point of outline:
          res.Add(samples[samples.Length - 1]);
        }
      }
      if (!closed) {
        // For an open outline this joins the last midpoint to the true end point with a straight
        // segment, matching the straight start from point 0.
        res.Add(sourcePoints[nrSourcePoints - 1]); // last point is not sampled but copied
      }
      return res.ToArray();
    }

    /// <summary>
    /// Evaluates a single Bezier curve of degree n-1 over all the source points. The closed flag is
    /// never read. As in SampleBezier, each point is stored one pass late.
    /// </summary>
    public static PointF[] SampleBezier777(PointF[] sourcePoints, int nrOfSamples, bool closed) {
      PointF[] res = new PointF[nrOfSamples];
      int nrPoints = sourcePoints.Length;
      int nrPointsMinus1 = nrPoints - 1;
      
      float xt = sourcePoints[0].X;
      float yt = sourcePoints[0].Y;
      float deltaT = 1.0f / (nrOfSamples - 1);
      float s = 0;
      for (int i = 0; i < nrOfSamples; i++) {
        res[i] = new PointF(xt, yt); // add (initial) sample point to result
        xt = 0;
        yt = 0;
        s += deltaT;
        for (int j = 0; j < nrPoints; j++) {
          // n-bezier
          float t = (float)FacN(nrPointsMinus1) / (float)(FacN(nrPointsMinus1 - j) * FacN(j));
          for (int k = 1; k <= j; k++) {
            t *= s;
          }
          for (int k = 1; k <= nrPointsMinus1 - j; k++) {
            t *= 1.0f - s;
          }
          xt += sourcePoints[j].X * t;
          yt += sourcePoints[j].Y * t;
        }
      }
      return res;
    }


    /// <summary>
    /// Method to gain a "elliptic sample count" of points
    /// dependent on the two elliptic axes.
    /// @param majorStart Start of the major axis
    /// @param majorEnd End of the major axis
    /// @param minorStart Start of the minor axis
    /// @param minorEnd End of the minor axis
    /// return Sample points along the ellipse
    /// </summary>
    public static PointF[] SampleEllipse(PointF majorStart, PointF majorEnd, PointF minorStart, PointF minorEnd, int nrOfSamples) {
      LineF majorAxis = new LineF(majorStart, majorEnd);
      LineF minorAxis = new LineF(minorStart, minorEnd);

      // Rotate the elliptical coordinate to the corresponding axis
      float degree = new Angle(majorAxis).Degrees;
      Orientation rotationOrientation = new Orientation(degree, false);
      Matrix2D rotMat = rotationOrientation.NormalizedMatrix;
      // Prepare the translation from origin to the corresponding elliptic axis
      // center coordinates
      PointF translation = majorAxis.Center;

      // Axis lengths come from the distance between the two end points of each axis. The minor
      // axis is used only for its length, not its direction.
      float sizeMajorAxis = majorAxis.Size;
      float sizeMinorAxis = minorAxis.Size;

      // Samples an ellipse centred on the origin, so that rotating it keeps it centred. The
      // ellipse is then moved to the centre of the major axis.
      PointF ellipticStart = new PointF(-sizeMajorAxis / 2, -sizeMinorAxis / 2);

      // Start calculating the points.
      PointF[] parms = SampleEllipse(ellipticStart.X, ellipticStart.Y, sizeMajorAxis, sizeMinorAxis, nrOfSamples);
      for (int i = 0; i < nrOfSamples; i++) {
        // Rotation is performed
        PointF point = parms[i] * rotMat;
        // Translation is done
        point = Util2D.Add(point, translation);
        parms[i] = point;
      }

      return parms;
    }

    public static PointF[] SampleCircle(PointF center, PointF contour, int nrOfSamples) {
      LineF radiusLine = new LineF(center, contour);
      // This is the radius length despite the name. The bounding box is therefore offset by one
      // radius and is two radii wide.
      float sampleDiameter = radiusLine.Size;
      return SampleEllipse(center.X - sampleDiameter, center.Y - sampleDiameter, sampleDiameter * 2, sampleDiameter * 2, nrOfSamples);
    }

    private static long FacN(int n) {
      long factorial = 1;

      if (n == 0) {
        return factorial;
      }

      for (int i = 1; i <= n; i++) {
        factorial *= i;
      }

      return factorial;
    }
  }
}
