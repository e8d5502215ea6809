/*
 * Compares two structural models and reports which elements match and which appear in only one of
 * them. Frame members in each model are first merged into collinear chains. Each first-model chain
 * then takes the first unclaimed second-model chain that has the same key and whose endpoints
 * coincide in either direction. Shells are matched by centroid lookup, then by node positions and
 * section name. Links are matched by kind and endpoints. Each second-model item can be claimed
 * once, and unmatched elements are copied into two new models.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Model
{
    public static class ModelComparer
    {
        public static ModelComparison Compare(StructuralModel first, StructuralModel second, double tolerance)
        {
            // A non-positive tolerance becomes 1e-6 because Snap and the search index divide by
            // it.
            tolerance = tolerance <= 0.0 ? 1e-6 : tolerance;
            var result = new ModelComparison();

            var firstBeams = GatherBeamChains(first, tolerance);
            var secondBeams = GatherBeamChains(second, tolerance);

            // Chains are indexed by their start point only. The loop below queries near both ends
            // of each first chain, so a reversed counterpart whose start lies at this chain's end
            // is still found.
            var secondIndex = new ChainSearchIndex<BeamChain>(tolerance);
            foreach (var chain in secondBeams)
                secondIndex.Add(chain.Start, chain);

            var matchedSecond = new HashSet<ModelComparer.BeamChain>();
            var uniqueFirst = new List<Element>();
            foreach (var chain in firstBeams)
            {
                BeamChain match = null;
                foreach (var candidate in secondIndex.Near(chain.Start).Concat(secondIndex.Near(chain.End)))
                {
                    // Matching is greedy: the first first-model chain to reach a candidate claims
                    // it, and later chains skip it.
                    if (matchedSecond.Contains(candidate) || candidate.MaterialKey != chain.MaterialKey)
                        continue;

                    var sameOrder = WithinTolerance(chain.Start, candidate.Start, tolerance)
                                    && WithinTolerance(chain.End, candidate.End, tolerance);
                    var reversed = WithinTolerance(chain.Start, candidate.End, tolerance)
                                   && WithinTolerance(chain.End, candidate.Start, tolerance);
                    if (sameOrder || reversed)
                    {
                        match = candidate;
                        break;
                    }
                }

                if (match != null)
                {
                    matchedSecond.Add(match);
                    // The counts add elements, not chains. A first-model chain of three split
                    // segments matched to one unsplit beam adds 3 to MatchedInFirst and 1 to
                    // MatchedInSecond.
                    result.MatchedInFirst += chain.Elements.Count;
                    result.MatchedInSecond += match.Elements.Count;
                }
                else
                {
                    uniqueFirst.AddRange(chain.Elements);
                }
            }

            var uniqueSecond = secondBeams.Where(c => !matchedSecond.Contains(c))
                .SelectMany(c => c.Elements)
                .ToList();

            // Cast throws if any area element is not a ShellElement.
            var secondAreas = second.AreaElements.Cast<ShellElement>().ToList();
            var secondAreaIndex = new ChainSearchIndex<ShellElement>(tolerance);
            foreach (var area in secondAreas)
                secondAreaIndex.Add(CentroidOf(area), area);
            var matchedAreas = new HashSet<ShellElement>();
            foreach (var shell in first.AreaElements.Cast<ShellElement>())
            {
                ShellElement match = null;
                // Centroid proximity only narrows the candidates. ShellsMatch still has to pair
                // every node.
                foreach (var candidate in secondAreaIndex.Near(CentroidOf(shell)))
                    if (!matchedAreas.Contains(candidate) && ShellsMatch(shell, candidate, tolerance))
                    {
                        match = candidate;
                        break;
                    }

                if (match != null)
                {
                    matchedAreas.Add(match);
                    result.MatchedInFirst += 1;
                    result.MatchedInSecond += 1;
                }
                else
                {
                    uniqueFirst.Add(shell);
                }
            }
            uniqueSecond.AddRange(secondAreas.Where(a => !matchedAreas.Contains(a)));

            // Links are not indexed, so each first-model link scans the whole second-model list.
            var secondLinks = second.Elements.OfType<LinkElement>().ToList();
            var matchedLinks = new HashSet<LinkElement>();
            foreach (var link in first.Elements.OfType<LinkElement>())
            {
                // The kind must be equal, and the endpoints must coincide either in the same order
                // or swapped.
                var match = secondLinks.FirstOrDefault(o =>
                    !matchedLinks.Contains(o) && o.Kind == link.Kind
                    && (WithinTolerance(o.Start.Position, link.Start.Position, tolerance)
                        && WithinTolerance(o.End.Position, link.End.Position, tolerance)
                        || WithinTolerance(o.Start.Position, link.End.Position, tolerance)
                        && WithinTolerance(o.End.Position, link.Start.Position, tolerance)));

                if (match != null)
                {
                    matchedLinks.Add(match);
                    result.MatchedInFirst += 1;
                    result.MatchedInSecond += 1;
                }
                else
                {
                    uniqueFirst.Add(link);
                }
            }
            uniqueSecond.AddRange(secondLinks.Where(l => !matchedLinks.Contains(l)));

            // These are element counts, including every segment of an unmatched chain.
            result.UniqueToFirst = uniqueFirst.Count;
            result.UniqueToSecond = uniqueSecond.Count;
            result.OnlyInFirst = BuildUniqueModel(first, uniqueFirst, first.Name + " — only");
            result.OnlyInSecond = BuildUniqueModel(second, uniqueSecond, second.Name + " — only");
            return result;
        }

        /// <summary>
        /// Start and End are the outer endpoints of the merged run. The class has no Equals
        /// override, so the HashSet in Compare tracks chains by reference.
        /// </summary>
        private sealed class BeamChain
        {
            public string MaterialKey;
            public Vector3 Start;
            public Vector3 End;
            public readonly List<Element> Elements = new List<Element>();
        }

        // Groups collinear frame members that meet end to end into one physical member, so a
        // split or refined member still matches its counterpart.
        private static List<BeamChain> GatherBeamChains(StructuralModel model, double tolerance)
        {
            // Cast throws if any line element is not a BeamElement.
            var beams = model.LineElements.Cast<BeamElement>().ToList();
            var chains = new List<BeamChain>();
            var used = new HashSet<BeamElement>();

            // Spatial index keyed by the snapped endpoint positions, for O(1) chain extension.
            double Snap(double a) => System.Math.Round(a / tolerance);
            (string, long, long, long) Key(string material, Vector3 p) => (material, (long)Snap(p.X), (long)Snap(p.Y), (long)Snap(p.Z));

            // The key includes the lowercased section name, so only beams with the same key can
            // join. Positions are rounded to multiples of the tolerance. For example, with
            // tolerance 0.01, X = 2.004 gives 200.4, which snaps to 200.
            var index = new Dictionary<(string, long, long, long), List<BeamElement>>();
            foreach (var beam in beams)
            {
                var key = MaterialKey(beam);
                // Each beam is registered under both of its endpoint keys, so a chain can be
                // extended from either side.
                foreach (var p in new[] { beam.Start.Position, beam.End.Position })
                {
                    var k = Key(key, p);
                    if (!index.TryGetValue(k, out var list)) index[k] = list = new List<BeamElement>();
                    list.Add(beam);
                }
            }

            foreach (var seed in beams)
            {
                // Seeds are taken in list order. A beam already absorbed into an earlier chain is
                // skipped, so every beam ends up in exactly one chain.
                if (used.Contains(seed)) continue;
                used.Add(seed);
                var chain = new BeamChain { MaterialKey = MaterialKey(seed), Start = seed.Start.Position, End = seed.End.Position };
                chain.Elements.Add(seed);

                // Extend at both ends by continuing the current direction.
                for (var endIndex = 0; endIndex < 2; endIndex++)
                {
                    while (true)
                    {
                        // Pass 0 grows End and pass 1 grows Start. The direction always points
                        // from the fixed end toward the end being grown.
                        var end = endIndex == 0 ? chain.End : chain.Start;
                        var previous = endIndex == 0 ? chain.Start : chain.End;
                        var direction = Normalized(end - previous);
                        // The bucket also holds beams already in this or an earlier chain,
                        // including the seed, so those are filtered out next.
                        if (!index.TryGetValue(Key(chain.MaterialKey, end), out var touching)) break;
                        var extensions = touching.Where(b => !used.Contains(b)).ToList();
                        // Exactly one unused beam must meet the end. At a junction with two or
                        // more unused members, the chain stops, so branches stay separate.
                        if (extensions.Count != 1) break;
                        var next = extensions[0];
                        // Whichever endpoint of the next beam is not at the chain end becomes the
                        // new outer point.
                        var far = WithinTolerance(next.Start.Position, end, tolerance)
                            ? next.End.Position
                            : next.Start.Position;
                        // A dot product of at least 0.99999 allows a bend of about 0.26 degrees.
                        // Anything sharper ends the chain.
                        if (Dot(Normalized(far - end), direction) < 0.99999) break;
                        used.Add(next);
                        chain.Elements.Add(next);
                        if (endIndex == 0) chain.End = far; else chain.Start = far;
                    }
                }

                chains.Add(chain);
            }
            return chains;
        }

        private static bool ShellsMatch(ShellElement a, ShellElement b, double tolerance)
        {
            // Differing node counts fail immediately, before any positions are compared.
            if (a.Nodes.Count != b.Nodes.Count)
                return false;

            // Only the name of the assigned section is compared, ignoring case.
            if (!string.Equals(a.Property?.Name, b.Property?.Name, System.StringComparison.OrdinalIgnoreCase))
                return false;

            // Each node of a is paired with a distinct node of b and removed once used, so node
            // order and starting corner do not matter.
            var remaining = b.Nodes.ToList();
            foreach (var node in a.Nodes)
            {
                var match = remaining.FirstOrDefault(o => WithinTolerance(o.Position, node.Position, tolerance));
                if (match == null)
                    return false;
                remaining.Remove(match);
            }
            return true;
        }

        private static Vector3 CentroidOf(ShellElement shell)
        {
            double x = 0, y = 0, z = 0;
            foreach (var node in shell.Nodes)
            {
                x += node.Position.X;
                y += node.Position.Y;
                z += node.Position.Z;
            }
            // This is the plain average of the node positions.
            return new Vector3(x / shell.Nodes.Count, y / shell.Nodes.Count, z / shell.Nodes.Count);
        }

        // Buckets items by cells of twice the tolerance over a position key, so a near-match query
        // checks only the neighbouring cells instead of every item.
        private sealed class ChainSearchIndex<T>
        {
            private readonly double _cell;
            private readonly Dictionary<(long, long, long), List<T>> _buckets
                = new Dictionary<(long, long, long), List<T>>();
            /// <summary>
            /// Cells are twice the tolerance wide, with a floor of 1e-9 on the tolerance. For
            /// example, tolerance 0.01 gives cells 0.02 wide.
            /// </summary>
            public ChainSearchIndex(double tolerance) => _cell = System.Math.Max(tolerance, 1e-9) * 2;

            private (long, long, long) CellOf(Vector3 p) =>
                ((long)System.Math.Floor(p.X / _cell), (long)System.Math.Floor(p.Y / _cell), (long)System.Math.Floor(p.Z / _cell));

            public void Add(Vector3 key, T item)
            {
                var cell = CellOf(key);
                if (!_buckets.TryGetValue(cell, out var list)) _buckets[cell] = list = new List<T>();
                list.Add(item);
            }

            public IEnumerable<T> Near(Vector3 key)
            {
                var center = CellOf(key);
                // This scans a 5×5×5 block of cells, so any point within the tolerance of the key
                // is reached. Items beyond the tolerance may also be yielded, and callers recheck
                // the distance.
                for (var i = -2L; i <= 2; i++)
                for (var j = -2L; j <= 2; j++)
                for (var k = -2L; k <= 2; k++)
                    if (_buckets.TryGetValue((center.Item1 + i, center.Item2 + j, center.Item3 + k), out var list))
                        foreach (var item in list)
                            yield return item;
            }
        }

        /// <summary>
        /// The comparison is inclusive: points exactly the tolerance apart count as coincident.
        /// </summary>
        private static bool WithinTolerance(Vector3 a, Vector3 b, double tolerance) => Vector3.Distance(a, b) <= tolerance;

        private static double Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        private static Vector3 Normalized(Vector3 v)
        {
            var length = System.Math.Sqrt(Dot(v, v));
            // A zero-length vector yields the X axis instead of dividing by zero.
            return length <= 1e-12 ? new Vector3(1.0, 0.0, 0.0) : v * (1.0 / length);
        }

        private static StructuralModel BuildUniqueModel(StructuralModel source, List<Element> uniqueElements, string modelName)
        {
            // All materials and properties of the source are copied, even those no unique element
            // uses.
            var result = new StructuralModel(modelName);

            foreach (var material in source.Materials)
                result.Add(material);

            foreach (var property in source.Properties)
                result.Add(property);

            // Nodes are deduplicated by Id, so a node shared by several unique elements is added
            // once.
            var addedNodes = new HashSet<int>();
            foreach (var element in uniqueElements)
            {
                foreach (var node in element.Nodes)
                    AddNode(node, result, addedNodes);

                result.Add(CloneElement(element));
            }

            return result;
        }

        private static Element CloneElement(Element element)
        {
            Element clone;
            switch (element)
            {
                case BeamElement beam:
                    // The clone keeps the source Id and passes Start, End and Property through as
                    // they are, together with every listed frame setting.
                    clone = new BeamElement(beam.Id, beam.Start, beam.End, beam.Property)
                    {
                        Justification = beam.Justification,
                        RotationDegrees = beam.RotationDegrees,
                        Orientation = beam.Orientation,
                        BeamType = beam.BeamType,
                        StartRelease = beam.StartRelease,
                        EndRelease = beam.EndRelease,
                        PrestressForce = beam.PrestressForce,
                        Offset = beam.Offset
                    };
                    break;
                case ShellElement shell:
                    // The node list is rebuilt with ToList over the same entries. The cast throws
                    // if the property is not a ShellSection.
                    clone = new ShellElement(shell.Id, shell.Nodes.ToList(), (ShellSection)shell.Property) { Prestress = shell.Prestress };
                    break;
                case LinkElement link:
                    clone = new LinkElement(link.Id, link.Start, link.End, link.Kind)
                    {
                        Dx = link.Dx, Dy = link.Dy, Dz = link.Dz,
                        Rx = link.Rx, Ry = link.Ry, Rz = link.Rz
                    };
                    break;
                default:
                    // Any other element type yields null, and no common fields are set.
                    return null;
            }

            clone.Name = element.Name;
            clone.Color = element.Color;
            // The property and load entries are appended from the source rather than rebuilt.
            clone.Properties.AddRange(element.Properties);
            clone.Loads.AddRange(element.Loads);
            return clone;
        }

        /// <summary>
        /// The key is the lowercased section name. A beam without a section gets an empty key, so
        /// all such beams share one key.
        /// </summary>
        internal static string MaterialKey(BeamElement b) => (b.Property?.Name ?? string.Empty).ToLowerInvariant();

        private static void AddNode(Node node, StructuralModel model, HashSet<int> added)
        {
            // HashSet.Add returns false for an Id already seen, which prevents the same node being
            // added twice.
            if (added.Add(node.Id))
                model.Add(node);
        }
    }
}
