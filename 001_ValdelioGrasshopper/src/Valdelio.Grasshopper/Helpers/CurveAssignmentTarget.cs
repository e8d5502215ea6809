/*
 * Wraps one Grasshopper input item so that node points can be inserted into it, whether the item
 * holds a structural curve assignment or plain curve geometry. Create sorts the item into one of
 * those two kinds and builds a curve and a bounding box for it. Callers then fill NodePoints and
 * call InsertNodes, which sends the work to the polyline inserter for assignments or the curve
 * inserter for geometry and records whether anything changed. WithPoints rebuilds an assignment
 * with a new point list and keeps its other settings; the curve end extension uses it too.
 */
using System;
using System.Collections.Generic;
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
    internal sealed class CurveAssignmentTarget
    {
        public IGH_Goo Source;
        private CoreCurveAssignment assignment;
        private Curve geometry;
        public Curve Curve;
        public Rhino.Geometry.BoundingBox Bounds;
        public readonly List<Point3d> NodePoints = new();
        private bool modified;
        public bool HasCurve() => this.Curve != null;
        public bool IsModified() => this.modified;

        public static CurveAssignmentTarget Create(IGH_Goo original)
        {
            var result = new CurveAssignmentTarget { Source = original };
            // An assignment item always returns from this branch, even when its value is not a
            // curve assignment or has fewer than two points. In that case Curve stays null,
            // HasCurve reports false, and the item is never tried as plain geometry.
            if (original is GH_GeometryAssignment assignmentGoo && assignmentGoo.Value != null)
            {
                if (assignmentGoo.Value is CoreCurveAssignment value &&
                    value.Points is { Count: >= 2 })
                {
                    result.assignment = value;
                    // The polyline follows the stored assignment points, but InsertNodes works on
                    // those points and not on this curve.
                    result.Curve = new PolylineCurve(value.Points.Select(p => new Point3d(p.X, p.Y, p.Z)));
                    result.Bounds = result.Curve.GetBoundingBox(false);
                }
                return result;
            }
            Curve curve = null;
            if (GH_Convert.ToCurve(original, ref curve, GH_Conversion.Both) && curve != null)
            {
                result.geometry = curve;
                result.Curve = curve;
                result.Bounds = curve.GetBoundingBox(false);
            }
            return result;
        }

        public IGH_Goo InsertNodes(double radius)
        {
            // With no collected node points the original item is returned as is and the modified
            // flag stays false.
            if (this.NodePoints.Count == 0)
            {
                return Source;
            }
            if (this.assignment != null)
            {
                var nodes = this.NodePoints.Select(p => new Vector3(p.X, p.Y, p.Z)).ToList();
                var points = PolylineNodeInserter.Insert(
                    this.assignment.Points,
                    nodes,
                    radius);
                // Change is judged by point count alone: 4 points in and 6 out marks the target as
                // modified, while equal counts do not.
                this.modified = points.Count != this.assignment.Points.Count;
                return new GH_GeometryAssignment(WithPoints(this.assignment, points));
            }
            if (this.geometry != null)
            {
                var result = CurveNodes.Insert(this.geometry, this.NodePoints, radius, out List<Point3d> inserted);
                // Geometry counts as modified only when the inserter reports at least one inserted
                // point.
                this.modified = inserted != null && inserted.Count > 0;
                return new GH_Curve(result);
            }
            // Items that gave no curve in Create pass through unchanged.
            return Source;
        }

        internal static CoreCurveAssignment WithPoints(
            CoreCurveAssignment original,
            IReadOnlyList<Vector3> points)
        {
            var result = new CoreCurveAssignment(original.Property)
            {
                Points = points,
                Orientation = original.Orientation,
                RotationDegrees = original.RotationDegrees,
                Offset = original.Offset,
                Justification = original.Justification,
                StartRelease = original.StartRelease,
                EndRelease = original.EndRelease,
            };
            // Identity and metadata are set after construction so the rebuilt assignment carries
            // the same Id, Name, Index, properties, loads and colour as the original.
            result.Id = original.Id;
            result.Name = original.Name;
            result.Index = original.Index;
            result.Properties = original.Properties;
            result.Loads = original.Loads;
            result.Color = original.Color;
            return result;
        }
    }
}
