using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Diagnostics;

/// <summary>
/// Read-only audit of how geometry assignments sit on their tagged levels.
/// Point heights are binned by a tolerance; each level's height is taken as the
/// bin holding most of that level's tagged nodes, and geometries whose points
/// lie off their level's height are reported.
/// </summary>
public static class LevelPlacementAudit
{
    /// <summary>
    /// One binned height, with a derived summary of the node levels that share it.
    /// <see cref="Levels"/> and <see cref="IsLevelHeight"/> are derived metadata
    /// about the height, not the node's level assignment.
    /// </summary>
    public sealed class HeightRow
    {
        /// <summary>The mean height of the nodes in this bin, in elevation units.</summary>
        public double Height { get; internal set; }

        /// <summary>The number of nodes at this height.</summary>
        public int NodeCount { get; internal set; }

        /// <summary>The level tags of the nodes at this height, sorted case-insensitively.
        /// Empty when no node at this height is level-tagged.</summary>
        public IReadOnlyList<string> Levels { get; internal set; } = Array.Empty<string>();

        /// <summary>Whether this height is the representative height of a level.</summary>
        public bool IsLevelHeight { get; internal set; }
    }

    /// <summary>
    /// The audit payload for one set of geometry assignments.
    ///
    /// <para><see cref="Table"/> groups the input geometries' points by
    /// height, descending. <see cref="Levels"/> are the levels with their
    /// heights and tagged node counts. <see cref="Offsets"/> lists the tagged
    /// geometries whose points don't sit on their level's height.
    /// <see cref="TotalNodes"/> and <see cref="TaggedGeometryCount"/> make
    /// coverage assertable.</para>
    /// </summary>
    public sealed class Result
    {
        /// <summary>The per-height node table: one row per height bin,
        /// descending, each carrying its node-level summary and node count.</summary>
        public IReadOnlyList<HeightRow> Table { get; internal set; } = Array.Empty<HeightRow>();

        /// <summary>Geometries off their level height, in input order.</summary>
        public IReadOnlyList<OffsetGeometry> Offsets { get; internal set; } = Array.Empty<OffsetGeometry>();

        /// <summary>
        /// One entry per level tag in the audited input, descending by height:
        /// <c>(Level, Height, NodeCount)</c> where NodeCount is the number of
        /// nodes of geometries tagged with that level.
        /// </summary>
        public IReadOnlyList<(string Level, double Height, int NodeCount)> Levels { get; internal set; } =
            Array.Empty<(string, double, int)>();

        /// <summary>Indices of <see cref="Offsets"/> into the geometry input.</summary>
        public IReadOnlyList<int> OffsetIndices { get; internal set; } = Array.Empty<int>();

        /// <summary>Number of geometry points audited.</summary>
        public int TotalNodes { get; internal set; }

        /// <summary>Geometries that carried a <c>Level</c> tag.</summary>
        public int TaggedGeometryCount { get; internal set; }
    }

    /// <summary>One geometry that is off its tagged level's height.</summary>
    public sealed class OffsetGeometry
    {
        /// <summary>Its index in the geometry input.</summary>
        public int Index { get; internal set; }

        /// <summary>Its <see cref="GeometryAssignment.Id"/> (empty when absent).</summary>
        public string Id { get; internal set; } = "";

        /// <summary>Its <see cref="GeometryAssignment.Name"/> (empty when absent).</summary>
        public string Name { get; internal set; } = "";

        /// <summary>Its <see cref="LevelProperties.Level"/> tag.</summary>
        public string Level { get; internal set; } = "";

        /// <summary>The tagged level's height in elevation units.</summary>
        public double LevelHeight { get; internal set; }

        /// <summary>Largest |point.Z − LevelHeight| among the offsets within the offset bound.</summary>
        public double MaxOffset { get; internal set; }

        /// <summary>Number of the geometry's points sitting off the level.</summary>
        public int OffsetNodeCount { get; internal set; }
    }

    /// <summary>
    /// Audits a set of level-tagged geometry inputs:
    /// a points-by-height table, the levels, the offset-geometry list,
    /// and the coverage tallies.
    /// </summary>
    /// <param name="geometries">The geometry assignments to audit.</param>
    /// <param name="levelTolerance">Height binning tolerance; also the distance a point
    /// may lie from its level before it counts as offset. &lt;= 0 falls back to 1e-6.</param>
    /// <param name="maxOffset">Upper bound on the offsets reported: a geometry is listed
    /// only when at least one of its offsets is within this bound. &lt;= 0 disables the bound.</param>
    public static Result Analyze(
        IReadOnlyList<GeometryAssignment> geometries,
        double levelTolerance,
        double maxOffset)
    {
        // A null list returns an empty result rather than throwing, so callers always get non-null
        // collections.
        if (geometries == null)
        {
            // No input yields an empty but well-formed result.
            return new Result();
        }

        // BinKey divides by this value, so it must be positive. A tolerance of 0.01 puts 3.004 in
        // bin 300 and 3.006 in bin 301.
        double snap = levelTolerance > 0
            ? levelTolerance
            : 1e-6;
        bool useOffsetFilter = maxOffset > 0;

        // --- accumulators -----------------------------------------------
        var nodeCountByBin = new Dictionary<long, int>();
        var binHeightSum = new Dictionary<long, double>();
        var binLevelNames = new Dictionary<long, HashSet<string>>();
        var nodeCountByLevel = new Dictionary<string, Dictionary<long, int>>(StringComparer.OrdinalIgnoreCase);
        var geoPointHeights = new List<(int Index, string Id, string Name, string Level, double[] Heights)>(geometries.Count);
        var totalNodes = 0;
        var taggedCount = 0;

        // Each pass of this loop is one geometry, so TotalNodes and the per-bin counts include
        // untagged geometries' points as well.
        for (var i = 0; i < geometries.Count; i++)
        {
            var g = geometries[i];
            if (g == null)
            {
                // This placeholder has an empty level, which is never a key of levels, so the
                // offset pass skips it. It also adds nothing to the node or tagged tallies.
                geoPointHeights.Add((i, "", "", "", Array.Empty<double>()));
                continue;
            }

            var level = GetLevel(g);
            // The iterator is materialised once because the heights are read again in the offset
            // pass.
            var heights = GetPointHeights(g).ToArray();
            geoPointHeights.Add((i, g.Id ?? "", g.Name ?? "", level, heights));

            if (level.Length > 0) taggedCount++;

            foreach (var z in heights)
            {
                totalNodes++;
                var bin = BinKey(z, snap);

                nodeCountByBin[bin] = nodeCountByBin.TryGetValue(bin, out var c) ? c + 1 : 1;
                binHeightSum[bin] = binHeightSum.TryGetValue(bin, out var s) ? s + z : z;

                if (!binLevelNames.TryGetValue(bin, out var names))
                    binLevelNames[bin] = names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Untagged nodes add an empty name here. NodeHeightRow filters it out, so Levels
                // stays empty for bins with only untagged nodes.
                names.Add(level);

                if (level.Length > 0)
                {
                    if (!nodeCountByLevel.TryGetValue(level, out var nodes))
                        nodeCountByLevel[level] = nodes = new Dictionary<long, int>();
                    nodes[bin] = nodes.TryGetValue(bin, out var n) ? n + 1 : 1;
                }
            }
        }

        // --- level heights ----------------------------------------------
        // Each level's height is the mean height of the bin holding most of its nodes.
        var levels = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        var levelNodeCount = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var levelHeightBins = new HashSet<long>();
        foreach (var entry in nodeCountByLevel)
        {
            // On equal counts the lower bin key, which is the lower height, wins. A level with two
            // nodes in bin 300 and two in bin 310 gets bin 300. The dictionary is never empty,
            // because it is created on a level's first node.
            var representativeBin = entry.Value
                .OrderByDescending(kvp => kvp.Value)
                .ThenBy(kvp => kvp.Key)
                .First();
            // The mean covers every node in the bin, including nodes of other levels and untagged
            // nodes, not only this level's nodes.
            levels[entry.Key] = binHeightSum[representativeBin.Key] / nodeCountByBin[representativeBin.Key];
            levelNodeCount[entry.Key] = entry.Value.Values.Sum();
            // Several levels may share one bin. A set is used so IsLevelHeight stays a plain flag.
            levelHeightBins.Add(representativeBin.Key);
        }
        // Summary table: one row per height bin, descending by height.
        var table = nodeCountByBin.Keys.OrderByDescending(bin => bin)
            .Select(NodeHeightRow)
            .ToList();

        // --- offset geometries ------------------------------------------
        var offsets = new List<OffsetGeometry>();
        foreach (var (index, id, name, level, heights) in geoPointHeights)
        {
            // A tagged geometry whose level has no points anywhere also has no entry here and is
            // skipped.
            if (!levels.TryGetValue(level, out var levelHeight)) continue; // untagged → out of scope
            var offsetHeights = heights
                .Select(z => Math.Abs(z - levelHeight))
                .Where(d => d > snap)
                .ToList();
            if (offsetHeights.Count == 0) continue;
            // The bound only decides whether the geometry is listed and what MaxOffset is.
            // OffsetNodeCount still counts every offset point. With a bound of 0.5 and offsets 0.2
            // and 3.0, MaxOffset is 0.2 and OffsetNodeCount is 2.
            var withinBound = useOffsetFilter
                ? offsetHeights.Where(d => d <= maxOffset).ToList()
                : offsetHeights;
            if (withinBound.Count == 0) continue;
            offsets.Add(new OffsetGeometry
            {
                Index = index,
                Id = id,
                Name = name,
                Level = level,
                LevelHeight = levelHeight,
                MaxOffset = withinBound.Max(),
                OffsetNodeCount = offsetHeights.Count
            });
        }

        // The table is built before this declaration but after levelHeightBins is filled.
        // IsLevelHeight depends on that order.
        HeightRow NodeHeightRow(long bin) => new()
        {
            Height = binHeightSum[bin] / nodeCountByBin[bin],
            NodeCount = nodeCountByBin[bin],
            Levels = binLevelNames[bin]
                .Where(name => name.Length > 0)
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
                .ToList(),
            IsLevelHeight = levelHeightBins.Contains(bin)
        };

        return new Result
        {
            Table = table,
            Offsets = offsets,
            OffsetIndices = offsets.Select(o => o.Index).ToList(),
            Levels = levels
                .Select(kvp => (kvp.Key, kvp.Value, levelNodeCount[kvp.Key]))
                .OrderByDescending(t => t.Value)
                .ToList(),
            TotalNodes = totalNodes,
            TaggedGeometryCount = taggedCount
        };
    }

    /// <summary>
    /// Math.Round rounds midpoints to even, so height 0.5 with tolerance 1 falls in bin 0 and 1.5
    /// falls in bin 2.
    /// </summary>
    private static long BinKey(double height, double tolerance) => (long)Math.Round(height / tolerance);

    /// <summary>A geometry's first non-blank level tag; empty when absent.</summary>
    private static string GetLevel(GeometryAssignment g)
    {
        // Tags are kept untrimmed. Level comparisons ignore case, so "L1" and "l1" form one level.
        // Levels reports the first-seen casing, while each offset reports its own geometry's tag.
        var raw = g.Properties?.OfType<LevelProperties>().Select(p => p.Level).FirstOrDefault(level => !string.IsNullOrWhiteSpace(level));
        return raw ?? "";
    }

    /// <summary>The vertex heights audited for a geometry: a point's own height;
    /// a curve's <see cref="CurveAssignment.Points"/>; a surface's mesh vertices
    /// (<see cref="Geometry.MeshGeometry"/> or <see cref="Geometry.PolyhedralBrepGeometry"/>),
    /// or its <see cref="SurfaceAssignment.BoundaryPoints"/> when it has no mesh
    /// vertices; a solid's mesh vertices.</summary>
    private static IEnumerable<double> GetPointHeights(GeometryAssignment g)
    {
        switch (g)
        {
            case PointAssignment pa:
                yield return pa.Point.Z;
                break;

            case CurveAssignment ca:
                if (ca.Points != null)
                    foreach (var p in ca.Points) yield return p.Z;
                break;

            case SurfaceAssignment sa:
                var meshVertices = SurfaceMeshVertices(sa.Geometry);
                // Boundary points are used only when the mesh yields no vertices at all.
                if (meshVertices.Count > 0)
                {
                    foreach (var v in meshVertices) yield return v.Z;
                }
                else if (sa.BoundaryPoints != null)
                {
                    foreach (var p in sa.BoundaryPoints) yield return p.Z;
                }
                break;

            case SolidAssignment so:
                foreach (var v in SurfaceMeshVertices(so.Geometry)) yield return v.Z;
                break;
        }
    }

    /// <summary>
    /// A null geometry or any other geometry type yields no vertices, so such a solid contributes
    /// no points.
    /// </summary>
    private static IReadOnlyList<Vector3> SurfaceMeshVertices(SolidGeometry? surface) => surface switch
    {
        MeshGeometry m => m.Vertices,
        PolyhedralBrepGeometry p => p.Vertices,
        _ => Array.Empty<Vector3>()
    };

}
