using RhinoGeometry = Rhino.Geometry;

namespace Valdelio.RhinoShared;

/// <summary>
/// An R-tree of curve bounding boxes, built once and queried by box.
/// Returns indices rather than curves so callers can exclude their own member.
/// </summary>
public sealed class CurveTargetIndex
{
    private readonly IReadOnlyList<RhinoGeometry.Curve> _curves;
    private readonly RhinoGeometry.RTree _tree = new();

    public CurveTargetIndex(IReadOnlyList<RhinoGeometry.Curve> curves)
    {
        // A null list is treated as empty.
        _curves = curves ?? new List<RhinoGeometry.Curve>();
        var bounds = RhinoGeometry.BoundingBox.Empty;
        for (int i = 0; i < _curves.Count; i++)
        {
            // Null entries are skipped but keep their slot, so R-tree ids stay equal to list
            // positions.
            if (_curves[i] is null)
            {
                continue;
            }

            // Loose, non-accurate boxes are used, so Near can return curves that do not actually
            // reach the query box.
            var box = _curves[i].GetBoundingBox(false);
            _tree.Insert(box, i);
            bounds.Union(box);
        }

        // With no curves inserted, this stays an invalid empty box.
        Bounds = bounds;
    }

    public IReadOnlyList<RhinoGeometry.Curve> Curves => _curves;

    /// <summary>Union of all indexed curve boxes.</summary>
    public RhinoGeometry.BoundingBox Bounds { get; }

    public List<int> Near(RhinoGeometry.BoundingBox box)
    {
        var hits = new List<int>();
        _tree.Search(box, (_, args) => hits.Add(args.Id));
        return hits;
    }
}
