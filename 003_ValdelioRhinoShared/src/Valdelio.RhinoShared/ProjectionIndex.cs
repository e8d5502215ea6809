/*
 * Narrows a set of projection targets to those that may lie near a point or a box. Targets with a
 * valid box go into an RTree keyed by their position in boundedTargets. Unbounded targets, and
 * those whose box is invalid, are kept aside and returned by every query, since they cannot be
 * culled spatially.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace Valdelio.RhinoShared
{
    public sealed class ProjectionIndex
    {
        private readonly List<ProjectionTarget> unboundedTargets = new List<ProjectionTarget>();
        private readonly List<ProjectionTarget> boundedTargets = new List<ProjectionTarget>();
        private readonly RTree tree = new RTree();
        private readonly double tolerance;

        public ProjectionIndex(IEnumerable<ProjectionTarget> targets, double tolerance)
        {
            // Negative tolerances are clamped to zero so the search sphere and the box inflation
            // stay valid.
            this.tolerance = Math.Max(0.0, tolerance);
            if (targets == null) return;
            foreach (ProjectionTarget target in targets)
            {
                if (target == null) continue;
                if (!target.IsBounded || target.Box.IsValid == false)
                {
                    unboundedTargets.Add(target);
                    continue;
                }
                // The RTree id must equal the index the target gets in boundedTargets, which is
                // why the insert comes before the Add.
                tree.Insert(target.Box, boundedTargets.Count);
                boundedTargets.Add(target);
            }
        }

        public int Count => unboundedTargets.Count + boundedTargets.Count;

        public List<ProjectionTarget> Candidates(Point3d p)
        {
            List<ProjectionTarget> result = new List<ProjectionTarget>(unboundedTargets);
            if (boundedTargets.Count > 0)
            {
                tree.Search(new Sphere(p, tolerance), (object sender, RTreeEventArgs args) =>
                {
                    result.Add(boundedTargets[args.Id]);
                });
            }
            return result;
        }

        public List<ProjectionTarget> Candidates(BoundingBox box)
        {
            List<ProjectionTarget> result = new List<ProjectionTarget>(unboundedTargets);
            if (boundedTargets.Count > 0 && box.IsValid)
            {
                // box is a by-value copy, so inflating it does not change the caller's box.
                box.Inflate(tolerance);
                tree.Search(box, (object sender, RTreeEventArgs args) =>
                {
                    result.Add(boundedTargets[args.Id]);
                });
            }
            return result;
        }
    }
}
