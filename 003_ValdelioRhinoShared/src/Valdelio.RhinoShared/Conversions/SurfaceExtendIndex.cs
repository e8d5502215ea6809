/*
 * Indexes Breps spatially: the constructor inserts each non-null Brep's bounding box into an RTree
 * and unions them into Bounds. Search then grows a query box and hands every Brep whose box
 * overlaps it to a callback.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Valdelio.RhinoShared;

/// <summary>
/// Spatial RTree enabling O(log N) adjacency queries for BRep surface extensions.
/// </summary>
public sealed class SurfaceExtendIndex
{
    private readonly BoundingBox _bounds;
    private readonly List<Brep> _surfaces = new();
    private readonly RTree _rtree = new();

    public SurfaceExtendIndex(IReadOnlyList<Brep>? surfaces)
    {
        var combined = BoundingBox.Empty;

        if (surfaces != null)
        {
            foreach (var srf in surfaces)
            {
                if (srf == null) continue;

                var bbox = srf.GetBoundingBox(false);
                // The RTree id is the index the Brep gets in _surfaces on the next line, so Search
                // can map ids back through that list.
                _rtree.Insert(bbox, _surfaces.Count);
                _surfaces.Add(srf);
                combined.Union(bbox);
            }
        }

        // If no non-null Brep was given, Bounds stays BoundingBox.Empty.
        _bounds = combined;
    }

    public bool HasAny => _surfaces.Count > 0;
    public BoundingBox Bounds => _bounds;

    public void Search(BoundingBox queryBox, double inflate, Action<Brep> visit)
    {
        var box = queryBox;
        // Growing the box lets Breps that stop just short of the query box still be visited.
        box.Inflate(inflate);

        _rtree.Search(box, (s, a) =>
        {
            visit(_surfaces[a.Id]);
        });
    }
}
