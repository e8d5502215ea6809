/*
 * Merges coincident nodes and rebuilds models around a new set of nodes. Merge asks the point
 * culler to group node positions, maps every grouped node id to one new node per group and hands
 * that map to Rebuild. Rebuild creates a fresh model with the source's materials and properties,
 * rebuilds each element on the mapped nodes, drops elements that collapse, and re-points supports
 * and point loads. A node enters the rebuilt model only when an element, support or load refers to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;

namespace Valdelio.Core.Model
{
    public static class NodeMerger
    {
        // Merges nodes closer together than tolerance. Each group of coincident nodes becomes one
        // new node, numbered from 1, at the position the point culler picks for mode. Elements are
        // re-pointed at the new nodes and keep their ids; elements that collapse are dropped and
        // counted as degenerate. The model is returned unchanged when nothing merges.
        public static StructuralModel Merge(StructuralModel model, double tolerance, out int merged, out int degenerate,
            Geometry.PointCullMode mode = Geometry.PointCullMode.First)
        {
            merged = 0;
            degenerate = 0;
            if (model == null || tolerance <= 0.0 || model.Nodes.Count == 0)
                return model;

            // Sorting by id fixes the order of positions passed to the culler, and the member
            // indices in groups point back into this list.
            var list = model.Nodes.OrderBy(n => n.Id).ToList();
            IReadOnlyList<Vector3> reps = Geometry.PointCuller.Cull(list.Select(n => n.Position).ToList(), tolerance, mode,
                out IReadOnlyList<IReadOnlyList<int>> groups);
            // One representative per node means nothing merged.
            if (reps.Count == list.Count)
                return model;

            var remap = new Dictionary<int, Node>();
            int id = 0;
            for (var g = 0; g < groups.Count; g++)
            {
                // New ids run 1, 2, 3 in group order, whatever the old ids were.
                var representative = new Node(++id, reps[g]);
                foreach (int member in groups[g])
                    remap[list[member].Id] = representative;
            }
            // Example: 10 nodes culled to 7 representatives gives merged = 3.
            merged = list.Count - reps.Count;
            return Rebuild(model, remap, null, null, out degenerate);
        }

        // Rebuilds a model from another: nodes are replaced through nodeMap where it has an entry,
        // elements take the section propOf gives (or their own), and keep, when provided, filters
        // which elements are written. Elements whose nodes collapse are dropped and counted.
        public static StructuralModel Rebuild(StructuralModel src, Dictionary<int, Node> nodeMap,
            Func<Element, SectionProperty> propOf, Func<Element, bool> keep, out int degenerate)
        {
            var result = new StructuralModel(src.Name);
            foreach (var material in src.Materials)
                result.Add(material);
            foreach (var property in src.Properties)
                result.Add(property);

            var added = new HashSet<int>();
            // Maps a node through nodeMap and adds the result to the new model the first time its
            // id is seen.
            Node N(Node original)
            {
                Node x = nodeMap != null && nodeMap.TryGetValue(original.Id, out var mapped) ? mapped : original;
                if (added.Add(x.Id)) result.Add(x);
                return x;
            }

            degenerate = 0;
            foreach (var element in src.Elements)
            {
                if (keep != null && !keep(element)) continue;
                SectionProperty prop = propOf != null ? propOf(element) : null;
                // Without propOf, or when it returns null, the element keeps its own property.
                if (prop == null) prop = element.Property;

                Element built;
                // Only beams, shells and links are rebuilt; any other element type is skipped and
                // not counted as degenerate.
                if (element is BeamElement beam)
                {
                    Node a = N(beam.Start), b = N(beam.End);
                    // A beam collapses when both ends map to one node or end up less than 1e-12
                    // apart.
                    if (ReferenceEquals(a, b) || Vector3.Distance(a.Position, b.Position) < 1e-12)
                    { degenerate++; continue; }
                    built = new BeamElement(element.Id, a, b, prop)
                    {
                        Justification = beam.Justification,
                        RotationDegrees = beam.RotationDegrees,
                        Offset = beam.Offset
                    };
                }
                else if (element is ShellElement)
                {
                    var nodes = element.Nodes.Select(N).ToList();
                    // A shell needs at least three distinct node ids, so a quad with two merged
                    // corners still survives.
                    if (nodes.Select(n => n.Id).Distinct().Count() < 3) { degenerate++; continue; }
                    // A replacement property that is not a ShellSection is ignored for shells.
                    var section = prop as ShellSection;
                    if (section == null) section = (ShellSection)element.Property;
                    built = new ShellElement(element.Id, nodes, section);
                }
                else if (element is LinkElement link)
                {
                    Node a = N(link.Start), b = N(link.End);
                    // A link collapses only when both ends are the same node object, so a
                    // zero-length link between two distinct nodes is kept.
                    if (ReferenceEquals(a, b)) { degenerate++; continue; }
                    built = new LinkElement(element.Id, a, b, link.Kind)
                    {
                        Dx = link.Dx, Dy = link.Dy, Dz = link.Dz,
                        Rx = link.Rx, Ry = link.Ry, Rz = link.Rz
                    };
                }
                else continue;

                built.Name = element.Name;
                built.Color = element.Color;
                built.Properties.AddRange(element.Properties);
                built.Loads.AddRange(element.Loads);
                result.Add(built);
            }

            var supported = new HashSet<int>();
            foreach (var support in src.Supports)
            {
                Node n = N(support.Node);
                // When several supports land on one node after mapping, only the first is kept.
                if (!supported.Add(n.Id)) continue;
                result.Add(new Support(support.Id, n, support.Tx, support.Ty, support.Tz, support.Rx, support.Ry, support.Rz,
                    support.Kx, support.Ky, support.Kz, support.Krx, support.Kry, support.Krz) { FreedomCase = support.FreedomCase });
            }
            // Loads are not deduplicated, so loads on nodes that merged all stay on the shared
            // node.
            foreach (var load in src.Loads)
                result.Add(new PointLoad(load.Id, N(load.Node), load.Force, load.Moment));

            // Solids are added as they are, without any node remapping.
            foreach (var solid in src.Solids)
                result.AddSolid(solid);
            return result;
        }
    }
}
