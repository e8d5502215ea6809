using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Sections;

namespace Valdelio.Core.StructuralModels
{
    /// <summary>
    /// Result of comparing two structural models (<see cref="ModelComparer.Compare"/>).
    /// </summary>
    public sealed class ModelComparison
    {
        /// <summary>Elements that exist only in the first model, with all the materials and sections of that model and the nodes the elements use.</summary>
        public StructuralModel OnlyInFirst { get; internal set; }

        /// <summary>Elements that exist only in the second model, with all the materials and sections of that model and the nodes the elements use.</summary>
        public StructuralModel OnlyInSecond { get; internal set; }

        /// <summary>Number of elements of the first model that have a geometric correspondence in the second model.</summary>
        public int MatchedInFirst { get; internal set; }

        /// <summary>Number of elements of the second model that have a geometric correspondence in the first model.</summary>
        public int MatchedInSecond { get; internal set; }

        /// <summary>Number of elements that exist only in the first model.</summary>
        public int UniqueToFirst { get; internal set; }

        /// <summary>Number of elements that exist only in the second model.</summary>
        public int UniqueToSecond { get; internal set; }

        /// <summary>
        /// Text of the summary window: the totals of both models, the matched elements, and the exclusives of each
        /// model with their own breakdown (line/area/link).
        /// </summary>
        public string Summary(string nameA, string nameB)
        {
            // The breakdown is identical for both models (line/area elements plus the link elements), so a
            // local function formats it for either one instead of writing the same set of counts twice.
            string breakdown(StructuralModel a) =>
                string.Format(Messages.ModelComparisonCount, a.LineElements.Count(), a.AreaElements.Count()) +
                string.Format(Messages.ModelComparisonLinkElements, a.Elements.Count(e => e.Type == ElementType.Link));

            return string.Format(Messages.ModelComparisonModelHeader, nameA, MatchedInFirst + UniqueToFirst, nameB) +
                   string.Format(Messages.ModelComparisonSecondModelHeader, MatchedInSecond + UniqueToSecond, MatchedInFirst) +
                   string.Format(Messages.ModelComparisonOnlyInFirst, nameA, UniqueToFirst, breakdown(OnlyInFirst)) +
                   string.Format(Messages.ModelComparisonOnlyInSecond, nameB, UniqueToSecond, breakdown(OnlyInSecond));
        }
    }

    public static class ModelComparer
    {
        /// <summary>
        /// Recorre los miembros de <paramref name="first"/> y los de <paramref name="second"/> y devuelve
        /// los miembros que se encuentran solo en el primer modelo (<see cref="ModelComparison.OnlyInFirst"/>) o
        /// solo en el segundo modelo (<see cref="ModelComparison.OnlyInSecond"/>).
        /// </summary>
        /// <remarks>
        /// Beam elements are grouped into chains (aligned runs of beams with the same section) and the chains are
        /// compared by their ends, in either sense, with <paramref name="tolerance"/> as the maximum allowed distance
        /// between vertexes. Shell elements are compared by number of nodes, section name and node positions; link
        /// elements by kind and end positions. The elements in the returned models are copies that keep their name,
        /// colour, assignments and loads. Each returned model carries all the materials and sections of its source
        /// model and the nodes of its elements.
        /// </remarks>
        public static ModelComparison Compare(StructuralModel first, StructuralModel second, double tolerance)
        {
            // A non-positive tolerance would turn this into an exact-coordinate comparison: fall back to the
            // standard tolerance in that case.
            if (tolerance <= 0.0)
            {
                tolerance = 1e-6;
            }

            var comparison = new ModelComparison();

            var framesA = BuildChains(first, tolerance);
            var framesB = BuildChains(second, tolerance);

            var chainIndex = new SpatialIndex<FrameChain>(tolerance);

            foreach (var chainB in framesB)
            {
                chainIndex.Add(chainB.Start, chainB);
            }

            var matchedB = new HashSet<FrameChain>();
            var onlyInFirst = new List<Element>();

            // Each chain of the first model is looked for in the second model among the chains that start near one of
            // its ends: same comparison key and, traversed in the same sense or in the opposite one, ends within the
            // tolerance. Only the exclusive chains are copied whole.
            foreach (var chainA in framesA)
            {
                var match = chainIndex.GetCandidates(chainA.Start).Concat(chainIndex.GetCandidates(chainA.End))
                                   .Where(b => matchedB.Contains(b) == false)
                                   .Where(b => b.Key == chainA.Key)
                                   .Where(b => (IsEqual(chainA.Start, b.Start, tolerance) && IsEqual(chainA.End, b.End, tolerance)) ||
                                               (IsEqual(chainA.Start, b.End, tolerance) && IsEqual(chainA.End, b.Start, tolerance)))
                                   .FirstOrDefault();

                if (match != null)
                {
                    matchedB.Add(match);
                    comparison.MatchedInFirst += chainA.Elements.Count;
                    comparison.MatchedInSecond += match.Elements.Count;
                }
                else
                {
                    onlyInFirst.AddRange(chainA.Elements);
                }
            }

            var onlyInSecond = framesB.Where(b => matchedB.Contains(b) == false).SelectMany(b => b.Elements).ToList();

            // Shell elements are also looked for, one by one, among the areas whose centroid is near: same number of
            // nodes, same property (by name) and the same node positions. The areas of the second model are consumed
            // so repeated areas do not match twice.
            var areasB = second.AreaElements.Cast<ShellElement>().ToList();
            var areaIndex = new SpatialIndex<ShellElement>(tolerance);

            foreach (var areaB in areasB)
            {
                areaIndex.Add(GetCentroid(areaB), areaB);
            }

            var matchedAreasB = new HashSet<ShellElement>();

            foreach (var areaA in first.AreaElements.Cast<ShellElement>())
            {
                var match = areaIndex.GetCandidates(GetCentroid(areaA))
                                     .Where(b => matchedAreasB.Contains(b) == false && AreEqual(areaA, b, tolerance))
                                     .FirstOrDefault();
                if (match != null)
                {
                    matchedAreasB.Add(match);
                    comparison.MatchedInFirst++;
                    comparison.MatchedInSecond++;
                }
                else
                {
                    onlyInFirst.Add(areaA);
                }
            }

            onlyInSecond.AddRange(areasB.Where(b => matchedAreasB.Contains(b) == false));

            // Link elements are also looked for one by one: same kind and geometrically on a toleranced basis,
            // nodes placed forwards or backwards.
            var jointsB = second.Elements.OfType<LinkElement>().ToList();
            var matchedJointsB = new HashSet<LinkElement>();

            foreach (var jointA in first.Elements.OfType<LinkElement>())
            {
                var match = jointsB.FirstOrDefault(b => matchedJointsB.Contains(b) == false &&
                                                        b.Kind == jointA.Kind &&
                                                        ((IsEqual(b.Start.Position, jointA.Start.Position, tolerance) && IsEqual(b.End.Position, jointA.End.Position, tolerance)) ||
                                                         (IsEqual(b.Start.Position, jointA.End.Position, tolerance) && IsEqual(b.End.Position, jointA.Start.Position, tolerance))));

                if (match != null)
                {
                    matchedJointsB.Add(match);
                    comparison.MatchedInFirst++;
                    comparison.MatchedInSecond++;
                }
                else
                {
                    onlyInFirst.Add(jointA);
                }
            }

            onlyInSecond.AddRange(jointsB.Where(b => matchedJointsB.Contains(b) == false));

            comparison.UniqueToFirst = onlyInFirst.Count;
            comparison.UniqueToSecond = onlyInSecond.Count;

            comparison.OnlyInFirst = ExtractElements(first, onlyInFirst, first.Name + Messages.ModelComparisonExclusiveModelSuffix);
            comparison.OnlyInSecond = ExtractElements(second, onlyInSecond, second.Name + Messages.ModelComparisonExclusiveModelSuffix);

            return comparison;
        }

        /// <summary>
        /// Rebuilds the chains (runs of aligned beams) of a model: beam elements with the same comparison key that
        /// run one after the other in line belong to the same chain.
        /// </summary>
        private static List<FrameChain> BuildChains(StructuralModel model, double tolerance)
        {
            var beams = model.LineElements.Cast<BeamElement>().ToList();
            var chains = new List<FrameChain>();
            var consumedBeams = new HashSet<BeamElement>();
            // Buckets keyed by comparison key and vertex rounded to the tolerance: the beam joined to each chain
            // extreme is looked for among the beams in the bucket of that extreme instead of among all the beams
            var buckets = new Dictionary<(string Key, long X, long Y, long Z), List<BeamElement>>();

            (string Key, long X, long Y, long Z) Bucket(string key, Vector3 vertex) =>
                (key,
                 (long)System.Math.Round(vertex.X / tolerance),
                 (long)System.Math.Round(vertex.Y / tolerance),
                 (long)System.Math.Round(vertex.Z / tolerance));

            foreach (var beam in beams)
            {
                var comparisonKey = GetComparisonKey(beam);

                foreach (var vertex in new[] { beam.Start.Position, beam.End.Position })
                {
                    var key = Bucket(comparisonKey, vertex);

                    if (buckets.TryGetValue(key, out var group) == false)
                    {
                        buckets[key] = group = new List<BeamElement>();
                    }

                    group.Add(beam);
                }
            }

            foreach (var beam in beams)
            {
                if (consumedBeams.Contains(beam))
                {
                    continue;
                }

                consumedBeams.Add(beam);

                var chain = new FrameChain
                {
                    Key = GetComparisonKey(beam),
                    Start = beam.Start.Position,
                    End = beam.End.Position
                };

                chain.Elements.Add(beam);

                // The chain is extended from its two extremes: while exactly one not yet consumed beam shares the
                // bucket of the extreme and continues the alignment, it is added and the extreme is advanced;
                // otherwise the corresponding extreme is closed
                for (int extreme = 0; extreme < 2; extreme++)
                {
                    while (true)
                    {
                        var current = extreme == 0 ? chain.End : chain.Start;
                        var other = extreme == 0 ? chain.Start : chain.End;
                        var inward = Normalize(current - other);
                        var candidate = buckets.TryGetValue(Bucket(chain.Key, current), out var bucket)
                            ? bucket.Where(b => consumedBeams.Contains(b) == false).ToList()
                            : null;

                        if (candidate == null || candidate.Count != 1)
                        {
                            break;
                        }

                        var next = candidate[0];
                        // If the vertex matched is the start of "next", the chain continues towards its end, and vice versa
                        var nextFar = IsEqual(next.Start.Position, current, tolerance) ? next.End.Position : next.Start.Position;

                        // If the beam continues in line with the chain it is added (and the chain advances); otherwise
                        // the chain closes at this extreme
                        if ((DotProduct(inward, Normalize(nextFar - current)) < 0.99999) == false)
                        {
                            consumedBeams.Add(next);
                            chain.Elements.Add(next);

                            if (extreme == 0)
                            {
                                chain.End = nextFar;
                            }
                            else
                            {
                                chain.Start = nextFar;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                chains.Add(chain);
            }

            return chains;
        }

        /// <summary>
        /// Gets a value indicating whether two points of the model are equal within the comparison tolerance.
        /// </summary>
        /// <param name="a">First point.</param>
        /// <param name="b">Second point.</param>
        /// <param name="tolerance">Comparison tolerance.</param>
        /// <returns>True when the distance between the points is equal or less than the tolerance.</returns>
        private static bool IsEqual(Vector3 a, Vector3 b, double tolerance)
        {
            return Vector3.Distance(a, b) <= tolerance;
        }

        /// <summary>Dot product of two vectors.</summary>
        private static double DotProduct(Vector3 a, Vector3 b)
        {
            return (a.X * b.X) + (a.Y * b.Y) + (a.Z * b.Z);
        }

        /// <summary>Normalizes a vector; for a degenerated vector the X unit vector is returned.</summary>
        private static Vector3 Normalize(Vector3 vector)
        {
            var length = System.Math.Sqrt(DotProduct(vector, vector));

            return length > 1e-12 ? vector * (1.0 / length) : new Vector3(1.0, 0.0, 0.0);
        }

        /// <summary>
        /// Clave de comparación de una barra.
        /// </summary>
        /// <param name="beam">Elemento en análisis.</param>
        /// <returns>
        /// Name of the beam's property, lowercased (empty when it has none), that groups the beams for comparison.
        /// </returns>
        internal static string GetComparisonKey(BeamElement beam)
        {
            return (beam.Property?.Name ?? String.Empty).ToLowerInvariant();
        }

        /// <summary>Centroid of a shell element.</summary>
        private static Vector3 GetCentroid(ShellElement area)
        {
            double x = 0.0;
            double y = 0.0;
            double z = 0.0;

            foreach (var node in area.Nodes)
            {
                x += node.Position.X;
                y += node.Position.Y;
                z += node.Position.Z;
            }

            return new Vector3(x / area.Nodes.Count, y / area.Nodes.Count, z / area.Nodes.Count);
        }

        /// <summary>
        /// Determines if two areas are equal: same number of nodes, same property (properties compared
        /// by name) and the same node positions (within the tolerance).
        /// </summary>
        private static bool AreEqual(ShellElement a, ShellElement b, double tolerance)
        {
            if (a.Nodes.Count != b.Nodes.Count)
            {
                return false;
            }

            if (String.Equals(a.Property?.Name, b.Property?.Name, StringComparison.OrdinalIgnoreCase) == false)
            {
                return false;
            }

            var nodesB = b.Nodes.ToList();

            foreach (var node in a.Nodes)
            {
                var match = nodesB.FirstOrDefault(n => IsEqual(n.Position, node.Position, tolerance));

                if (match == null)
                {
                    return false;
                }

                nodesB.Remove(match);
            }

            return true;
        }

        /// <summary>New model with all the materials and sections of the model, copies of the given elements and their nodes.</summary>
        private static StructuralModel ExtractElements(StructuralModel model, List<Element> elements, String name)
        {
            var result = new StructuralModel(name);

            foreach (var material in model.Materials)
            {
                result.Add(material);
            }

            foreach (var property in model.Properties)
            {
                result.Add(property);
            }

            var nodeIds = new HashSet<int>();

            foreach (var element in elements)
            {
                foreach (var node in element.Nodes)
                {
                    AddNode(node, nodeIds, ref result);
                }

                result.Add(Clone(element));
            }

            return result;
        }

        /// <summary>New element of the same type with the same name, data and loads as the original (null for other types).</summary>
        private static Element Clone(Element element)
        {
            Element copy;

            if (element is BeamElement beam)
            {
                copy = new BeamElement(beam.Id, beam.Start, beam.End, beam.Property)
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
            }
            else if (element is ShellElement area)
            {
                copy = new ShellElement(area.Id, area.Nodes.ToList(), (ShellSectionProperty)area.Property) { Prestress = area.Prestress };
            }
            else if (element is LinkElement joint)
            {
                copy = new LinkElement(joint.Id, joint.Start, joint.End, joint.Kind)
                {
                    Dx = joint.Dx,
                    Dy = joint.Dy,
                    Dz = joint.Dz,
                    Rx = joint.Rx,
                    Ry = joint.Ry,
                    Rz = joint.Rz
                };
            }
            else
            {
                return null;
            }

            copy.Name = element.Name;
            copy.Color = element.Color;
            copy.Properties.AddRange(element.Properties);
            copy.Loads.AddRange(element.Loads);

            return copy;
        }

        /// <summary>Adds the node to the result model the first time an element of that node is included.</summary>
        private static void AddNode(Node node, HashSet<int> nodeIds, ref StructuralModel result)
        {
            if (nodeIds.Add(node.Id))
            {
                result.Add(node);
            }
        }

        /// <summary>A chain of beams with the same comparison key that follow each other in alignment.</summary>
        private sealed class FrameChain
        {
            internal String Key;
            internal Vector3 Start;
            internal Vector3 End;
            internal readonly List<Element> Elements = new List<Element>();
        }

        /// <summary>
        /// Spatial index (grid of the size of 2 tolerances) that associates items to the bucket of a vertex:
        /// instead of comparing a vertex against all the model chains/areas, only the buckets around its own
        /// bucket are examined (the distance between vertexes is within the tolerance).
        /// </summary>
        /// <typeparam name="T">Element type indexed by the bucket.</typeparam>
        private sealed class SpatialIndex<T>
        {
            private readonly double _size;
            private readonly Dictionary<(long X, long Y, long Z), List<T>> _buckets;

            internal SpatialIndex(double tolerance)
            {
                _buckets = new Dictionary<(long, long, long), List<T>>();
                // Twice the tolerance so that no vertex falls in a bucket beyond the neighbouring ones
                _size = System.Math.Max(tolerance, 1e-9) * 2.0;
            }

            /// <summary>Key of the bucket a vertex belongs to.</summary>
            private (long X, long Y, long Z) Bucket(Vector3 vertex)
            {
                return ((long)System.Math.Floor(vertex.X / _size),
                        (long)System.Math.Floor(vertex.Y / _size),
                        (long)System.Math.Floor(vertex.Z / _size));
            }

            /// <summary>Associates the item to the bucket where its vertex falls.</summary>
            internal void Add(Vector3 vertex, T item)
            {
                var key = Bucket(vertex);

                if (_buckets.TryGetValue(key, out var group) == false)
                {
                    _buckets[key] = group = new List<T>();
                }

                group.Add(item);
            }

            /// <summary>Items associated to the bucket of the vertex and to its neighbouring buckets.</summary>
            internal IEnumerable<T> GetCandidates(Vector3 vertex)
            {
                for (long i = -1; i <= 1; i++)
                {
                    for (long j = -1; j <= 1; j++)
                    {
                        for (long k = -1; k <= 1; k++)
                        {
                            if (_buckets.TryGetValue((Bucket(vertex).X + i, Bucket(vertex).Y + j, Bucket(vertex).Z + k), out var group) == false)
                            {
                                continue;
                            }

                            foreach (var item in group)
                            {
                                yield return item;
                            }
                        }
                    }
                }
            }
        }
    }
}
