/*
 * Holds small shared helpers: wrapping input items as curve targets, reading the working tolerance
 * and merging near-duplicate points.
 */
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Helpers
{
    internal static class GeometryHelpers
    {
        public static List<CurveAssignmentTarget> CreateTargets(IEnumerable<IGH_Goo> curves)
        {
            // A null sequence gives an empty list instead of throwing.
            return curves == null ? new List<CurveAssignmentTarget>() : curves.Select(CurveAssignmentTarget.Create).ToList();
        }

        public static double GetTolerance()
        {
            // Falls back to 0.001 when no document is active or its tolerance is zero or negative.
            var tolerance = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0;
            return tolerance > 0 ? tolerance : 0.001;
        }

        public static List<Point3d> CullPoints(List<Point3d> coordinates, double tolerance)
        {
            // Points go to PointCuller as Vector3 and come back as Point3d; the index mapping it
            // reports is discarded.
            return PointCuller.Cull(
                coordinates.Select(p => new Vector3(p.X, p.Y, p.Z)).ToList(),
                tolerance,
                default,
                out IReadOnlyList<int> _).Select(p => new Point3d(p.X, p.Y, p.Z)).ToList();
        }
    }
}
