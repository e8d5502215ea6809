/*
 * Turns a line load into a preview strip. The polyline is measured by arc length and the load's
 * start and end fractions are placed on that length. At each chosen station a base vertex on the
 * curve is paired with a top vertex pushed out by the interpolated force times scale. Local loads
 * are first mapped into one frame built from the chord, the orientation and a roll angle, while
 * global loads are used as given. Neighbouring station pairs form quads, and null is returned
 * whenever the inputs leave nothing to draw.
 */
using System;
using System.Collections.Generic;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Types
{
    /// <summary>
    /// Displays a LineLoad's varying intensity along its curve as a wedge-shaped mesh: the
    /// base follows the curve and each section is offset by the local force vector × a
    /// display scale.
    /// </summary>
    public static class LineLoadExtruder
    {
        /// <param name="points">Curve points.</param>
        /// <param name="orientation">Reference direction for the local section frame. Z axis if zero.</param>
        /// <param name="scale">Display length per unit of force per length.</param>
        public static Rhino.Geometry.Mesh? Build(
            IReadOnlyList<Valdelio.Core.Geometry.Vector3> points,
            Valdelio.Core.Geometry.Vector3 orientation,
            double rotationDegrees,
            Valdelio.Core.Loads.LineLoad load,
            double scale)
        {
            if ((load == null) || (points == null) || (points.Count < 2) || (scale <= 0))
                return null;

            var curvePoints = new List<Point3d>(points.Count);
            foreach (Valdelio.Core.Geometry.Vector3 v in points)
                curvePoints.Add(new Point3d(v.X, v.Y, v.Z));

            // Arc length at each curve point; total length to place load extents.
            var arc = new double[curvePoints.Count];
            for (int i = 1; i < curvePoints.Count; i++)
            {
                // arc[i] is the running length up to point i; for points (0,0,0), (3,0,0), (3,4,0)
                // it is [0, 3, 7], so length is 7.
                arc[i] = arc[i - 1] + curvePoints[i].DistanceTo(curvePoints[i - 1]);
            }
            double length = arc[arc.Length - 1];
            if (length < 1e-9)
                return null;

            // Local frame for Local loads: chord tangent plus the section orientation,
            // rotated about the tangent by the given angle.
            Vector3d tangent = new Vector3d(curvePoints[curvePoints.Count - 1] - curvePoints[0]);
            // The frame uses the straight chord from the first point to the last, so every station
            // on a bent curve shares one tangent; a closed curve, whose chord has zero length,
            // falls back to the X axis.
            if (!tangent.Unitize())
                tangent = Vector3d.XAxis;
            var global = new Vector3d(orientation.X, orientation.Y, orientation.Z);
            if (!global.Unitize())
                global = Vector3d.ZAxis;

            // Removes the tangent part of the orientation so that up is perpendicular to the
            // chord; with tangent (0.6,0.8,0) and orientation Z, up stays (0,0,1).
            Vector3d sectionUp = global - global * tangent * tangent;
            // If the orientation is parallel to the chord, up comes from tangent × X, and from
            // tangent × Y when the chord itself lies along X.
            if (!sectionUp.Unitize())
            {
                sectionUp = Vector3d.CrossProduct(tangent, Vector3d.XAxis);
                if (!sectionUp.Unitize())
                {
                    sectionUp = Vector3d.CrossProduct(tangent, Vector3d.YAxis);
                    sectionUp.Unitize();
                }
            }
            // Right completes the frame; in the example above it is (0.6,0.8,0) × (0,0,1) =
            // (0.8,−0.6,0).
            Vector3d sectionRight = Vector3d.CrossProduct(tangent, sectionUp);

            if (Math.Abs(rotationDegrees) > 1e-9)
            {
                Rhino.Geometry.Transform spin = Rhino.Geometry.Transform.Rotation(Rhino.RhinoMath.ToRadians(rotationDegrees), tangent, Point3d.Origin);
                sectionUp.Transform(spin);
                sectionRight.Transform(spin);
            }

            // Start and end fractions outside 0..1 are clamped, and a load whose clamped end does
            // not lie after its start draws nothing.
            double startArc = Clamp01(load.StartPosition) * length;
            double endArc = Clamp01(load.EndPosition) * length;
            if (endArc - startArc < 1e-9)
                return null;

            // Sections: uniform subdivision plus vertex projections for an exact outline.
            int divisions = Math.Max(1, load.DisplayDivisions);
            // Stations are the evenly spaced points from start to end plus every polyline vertex
            // inside the loaded span, so the base follows each corner exactly; in the example,
            // with span 0..7 and two divisions, the stations are 0, 3, 3.5 and 7.
            var cuts = new List<double>(divisions + 1 + arc.Length);
            for (int i = 0; i <= divisions; i++)
                cuts.Add(startArc + (endArc - startArc) * i / divisions);
            for (int i = 0; i < arc.Length; i++)
            {
                if ((arc[i] > startArc + 1e-9) && (arc[i] < endArc - 1e-9))
                    cuts.Add(arc[i]);
            }
            cuts.Sort();

            // After sorting, a station within 1e-9 of the last one kept is dropped, so a vertex
            // that falls on an even station yields only one section.
            var sections = new List<double>(cuts.Count);
            foreach (double c in cuts)
            {
                if ((sections.Count == 0) || (c - sections[sections.Count - 1] > 1e-9))
                    sections.Add(c);
            }

            Valdelio.Core.Geometry.Vector3 fStart = load.ForcePerLengthStart;
            Valdelio.Core.Geometry.Vector3 fEnd = load.ForcePerLengthEnd;
            bool local = (load.Axes == LoadAxes.Local);

            var mesh = new Rhino.Geometry.Mesh();
            foreach (double c in sections)
            {
                Point3d baseline = PointAt(curvePoints, arc, c);
                // t runs from 0 at the load start to 1 at its end, so the force is interpolated
                // over the loaded span, not over the whole curve.
                double t = (c - startArc) / (endArc - startArc);
                Valdelio.Core.Geometry.Vector3 f = Lerp(fStart, fEnd, t);
                // In local axes X pushes along the chord, Y against right and Z along up.
                Vector3d push = local
                    ? (f.X * tangent - f.Y * sectionRight + f.Z * sectionUp)
                    : new Vector3d(f.X, f.Y, f.Z);
                Point3d top = baseline + push * scale;
                mesh.Vertices.Add(baseline);
                mesh.Vertices.Add(top);
            }

            // Section i owns base vertex 2i and top vertex 2i+1, so each quad joins two
            // neighbouring sections as base, top, next top and next base.
            for (int i = 0; i + 1 < sections.Count; i++)
            {
                int b0 = 2 * i;
                int t0 = 2 * i + 1;
                int b1 = 2 * (i + 1);
                int t1 = 2 * (i + 1) + 1;
                mesh.Faces.AddFace(b0, t0, t1, b1);
            }

            mesh.Normals.ComputeNormals();
            mesh.Compact();
            // Fewer than four vertices means fewer than two sections, which cannot form a face.
            return mesh.Vertices.Count >= 4 ? mesh : null;
        }

        private static Valdelio.Core.Geometry.Vector3 Lerp(Valdelio.Core.Geometry.Vector3 a, Valdelio.Core.Geometry.Vector3 b, double t)
        {
            return new Valdelio.Core.Geometry.Vector3(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);
        }

        /// <summary>
        /// Finds the first segment whose end arc length reaches the target and interpolates
        /// linearly inside it; in the example a target of 3.5 falls in segment 3..7 at fraction
        /// 0.125, giving (3, 0.5, 0).
        /// </summary>
        private static Point3d PointAt(List<Point3d> points, double[] arc, double targetArc)
        {
            if (targetArc <= 0)
                return points[0];
            if (targetArc >= arc[arc.Length - 1])
                return points[points.Count - 1];
            for (int i = 1; i < arc.Length; i++)
            {
                if (targetArc <= arc[i])
                {
                    double segment = arc[i] - arc[i - 1];
                    // A zero-length segment from a repeated point uses fraction 0 instead of
                    // dividing by zero.
                    double f = segment > 1e-12 ? (targetArc - arc[i - 1]) / segment : 0.0;
                    return points[i - 1] + (points[i] - points[i - 1]) * f;
                }
            }
            return points[points.Count - 1];
        }

        private static double Clamp01(double x)
        {
            if (x < 0.0)
                return 0;
            if (x > 1.0)
                return 1;
            return x;
        }
    }
}
