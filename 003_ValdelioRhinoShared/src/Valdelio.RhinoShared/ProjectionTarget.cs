/*
 * Defines shapes that points can be projected onto and curves intersected with: a horizontal level
 * at a given Z, an infinite plane, and a Brep. Only the Brep kind reports a bounding box, which
 * ProjectionIndex uses to cull it spatially; the other two are unbounded. TryProject finds the
 * closest point when no direction is given and otherwise moves along the direction. On failure it
 * returns false, with projected set to the input point and distance set to zero.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Valdelio.RhinoShared
{
    public abstract class ProjectionTarget
    {
        /// <summary>
        /// Directions whose Z component is smaller than this are treated as parallel to a level and
        /// rejected.
        /// </summary>
        private const double ZeroDirection = 1.0e-12;

        public abstract bool IsBounded { get; }

        public virtual BoundingBox Box => BoundingBox.Unset;

        public abstract bool TryProject(Point3d p, Vector3d? direction, double tolerance,
            out Point3d projected, out double distance);

        public abstract IEnumerable<Point3d> IntersectCurve(Curve curve, double tolerance);

        public static ProjectionTarget Level(double z) => new LevelTarget(z);

        public static ProjectionTarget Plane(Plane plane) => new PlaneTarget(plane);

        public static ProjectionTarget Surface(Brep brep) => new SurfaceTarget(brep);

        private sealed class LevelTarget : ProjectionTarget
        {
            private readonly double level;
            public LevelTarget(double level) { this.level = level; }

            public override bool IsBounded => false;

            public override bool TryProject(Point3d p, Vector3d? direction, double tolerance, out Point3d projected, out double distance)
            {
                if (!direction.HasValue)
                {
                    projected = new Point3d(p.X, p.Y, level);
                    distance = Math.Abs(p.Z - level);
                    return true;
                }
                Vector3d d = direction.Value;
                // A near-horizontal direction never reaches the level, and dividing by its Z
                // component would blow up t.
                if (Math.Abs(d.Z) < ZeroDirection)
                {
                    projected = p; distance = 0.0; return false;
                }
                // t may be negative, so the point can move against the direction; e.g. p=(1,2,10),
                // level 4 and d=(0,0,-2) give t=3, projected (1,2,4) and distance 6.
                double t = (level - p.Z) / d.Z;
                projected = p + d * t;
                distance = projected.DistanceTo(p);
                return true;
            }

            public override IEnumerable<Point3d> IntersectCurve(Curve curve, double tolerance) =>
                PlaneTarget.IntersectPlane(curve, new Plane(new Point3d(0, 0, level), Vector3d.ZAxis), tolerance);
        }

        private sealed class PlaneTarget : ProjectionTarget
        {
            private readonly Plane plane;
            public PlaneTarget(Plane plane) { this.plane = plane; }

            public override bool IsBounded => false;

            public override bool TryProject(Point3d p, Vector3d? direction, double tolerance, out Point3d projected, out double distance)
            {
                if (!direction.HasValue)
                {
                    projected = plane.ClosestPoint(p);
                    distance = projected.DistanceTo(p);
                    return true;
                }
                Vector3d d = direction.Value;
                // The line runs from p to p+d, so the returned parameter is measured in steps of d
                // from p.
                Line line = new Line(p, p + d);
                if (!Intersection.LinePlane(line, plane, out double parameter))
                {
                    projected = p; distance = 0.0; return false;
                }
                projected = line.PointAt(parameter);
                distance = projected.DistanceTo(p);
                return true;
            }

            public override IEnumerable<Point3d> IntersectCurve(Curve curve, double tolerance) =>
                IntersectPlane(curve, plane, tolerance);
        }

        private sealed class SurfaceTarget : ProjectionTarget
        {
            private readonly Brep brep;
            private readonly BoundingBox boundingBox;

            public SurfaceTarget(Brep brep)
            {
                this.brep = brep;
                boundingBox = brep?.GetBoundingBox(false) ?? BoundingBox.Unset;
            }

            public override bool IsBounded => true;

            public override BoundingBox Box => boundingBox;

            public override bool TryProject(Point3d p, Vector3d? direction, double tolerance, out Point3d projected, out double distance)
            {
                projected = p;
                distance = 0.0;
                if (brep == null) return false;
                if (direction.HasValue)
                {
                    Vector3d d = direction.Value;
                    // Unitizing fails for a zero vector, which gives false; once it succeeds,
                    // tolerance is a true length along the direction.
                    if (!d.Unitize()) return false;
                    // Only hits within tolerance of p along the direction, on either side, are
                    // found, so a directed projection returns false when the Brep lies farther
                    // away.
                    LineCurve segment = new LineCurve(p - d * tolerance, p + d * tolerance);
                    // Scales the intersection tolerance with model size: a diagonal of 5000 gives
                    // 0.005, while any diagonal up to 1 gives 1e-6.
                    double geometryTolerance = Math.Max(1.0e-9, 1.0e-6 * Math.Max(1.0, boundingBox.Diagonal.Length));
                    if (!Intersection.CurveBrep(segment, brep, geometryTolerance, out _, out Point3d[] pts) || pts == null || pts.Length == 0)
                        return false;
                    double best = double.MaxValue;
                    Point3d bestPoint = p;
                    // Of several crossings, the one nearest p wins.
                    foreach (Point3d q in pts)
                    {
                        double dist = q.DistanceTo(p);
                        if (dist < best) { best = dist; bestPoint = q; }
                    }
                    projected = bestPoint;
                    distance = best;
                    return true;
                }
                // Without a direction the closest point on the Brep is taken, with no tolerance
                // limit, and this path always reports success.
                Point3d closest = brep.ClosestPoint(p);
                projected = closest;
                distance = closest.DistanceTo(p);
                return true;
            }

            public override IEnumerable<Point3d> IntersectCurve(Curve curve, double tolerance)
            {
                if (brep == null || curve == null) yield break;
                if (!Intersection.CurveBrep(curve, brep, Math.Max(tolerance, 1.0e-9), out _, out Point3d[] pts) || pts == null) yield break;
                foreach (Point3d p in pts) yield return p;
            }
        }

        private static IEnumerable<Point3d> IntersectPlane(Curve curve, Plane plane, double tolerance)
        {
            if (curve == null) yield break;
            CurveIntersections events = Intersection.CurvePlane(curve, plane, Math.Max(tolerance, 1.0e-9));
            if (events == null) yield break;
            foreach (IntersectionEvent e in events)
            {
                yield return e.PointA;
                // An overlap event covers a stretch of the curve, so both of its end points are
                // returned; a point event gives only PointA.
                if (!e.IsPoint) yield return e.PointB;
            }
        }
    }
}
