/*
 * Moves the two ends of a curve item to points chosen by a caller-supplied projector, for both
 * structural curve assignments and plain curves. The projector is asked once per end, with the
 * endpoint and an outward direction, whether that end should move and where to. For assignments
 * the first or last point is replaced and the assignment is rebuilt through
 * CurveAssignmentTarget.WithPoints. Plain curves are duplicated and extended by CurveExtender.
 * When neither end moves, the original item comes back with the changed flag false.
 */
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Types;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using CoreCurveAssignment = Valdelio.Core.StructuralModels.CurveAssignment;

namespace Valdelio.Grasshopper.Helpers
{
    internal static class CurveEndExtension
    {
        /// <summary>
        /// Returns true and sets extended to move that end, or false to leave the end where it is.
        /// </summary>
        internal delegate bool EndPointProjector(Point3d endpoint, Vector3d outwardTangent, out Point3d extended);

        internal static (IGH_Goo Result, bool Changed) ExtendCurveEnds(
            IGH_Goo original,
            Curve geometry,
            double tolerance,
            EndPointProjector intersect)
        {
            if (original is GH_GeometryAssignment assignmentGoo && assignmentGoo.Value is CoreCurveAssignment value &&
                value.Points is { Count: >= 2 })
            {
                var points = value.Points.Select(p => new Point3d(p.X, p.Y, p.Z)).ToList();
                var last = points.Count - 1;
                // The outward direction is the end segment's chord, pointing away from the
                // polyline: a first point (0,0,0) and a second point (1,0,0) give (-1,0,0).
                var startChanged = intersect(points[0], points[0] - points[1], out var start);
                var endChanged = intersect(points[last], points[last] - points[last - 1], out var end);
                if (!startChanged && !endChanged)
                {
                    return (original, false);
                }
                if (startChanged)
                {
                    points[0] = start;
                }
                if (endChanged)
                {
                    points[last] = end;
                }
                var coordinates = points.Select(p => new Vector3(p.X, p.Y, p.Z)).ToList();
                return (new GH_GeometryAssignment(CurveAssignmentTarget.WithPoints(value, coordinates)), true);
            }

            var startRequested = intersect(
                geometry.PointAtStart,
                -geometry.TangentAtStart,
                out var startPoint);
            var endRequested = intersect(
                geometry.PointAtEnd,
                geometry.TangentAtEnd,
                out var endPoint);
            if (!startRequested && !endRequested)
            {
                return (original, false);
            }

            // Extending a duplicate leaves the input geometry untouched.
            var extended = geometry.DuplicateCurve();
            if (startRequested)
            {
                extended = CurveExtender.ExtendRawEnd(extended, CurveEnd.Start, startPoint, tolerance);
            }
            if (endRequested)
            {
                extended = CurveExtender.ExtendRawEnd(extended, CurveEnd.End, endPoint, tolerance);
            }
            return (new GH_Curve(extended), true);
        }
    }
}
