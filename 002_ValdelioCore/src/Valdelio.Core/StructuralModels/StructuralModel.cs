/*
 * Keeps a whole structural model in id-keyed dictionaries of nodes, materials, sections, elements,
 * supports and point loads, plus a list of attached solids, and offers builders, queries, edits
 * and derived copies over them. Builders and generators create geometry through NodeAt, which uses
 * a spatial grid to merge points closer than MergeTolerance. They take new ids from counters that
 * EnsureIndex rebuilds, together with the grid, whenever the node count has changed. Edits that
 * must swap shared objects build a new model with CloneWith or NodeMerger.Rebuild and copy it back
 * through LoadFrom, which forces the next rebuild; other edits change elements and loads in place.
 * User-facing operations mostly report through Local message strings instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Valdelio.Core.Geometry;
using Valdelio.Core.Properties;
using Valdelio.Core.Materials;
using Valdelio.Core.Loads;
using Valdelio.Core.Sections;

namespace Valdelio.Core.StructuralModels
{
    /// <summary>
    /// Represents an entire structural model.
    /// </summary>
    public sealed class StructuralModel
    {
        /// <summary>
        /// A null, empty or whitespace name becomes Local.Default_Untitled.
        /// </summary>
        public StructuralModel(string name = "Untitled")
        {
            Name = string.IsNullOrWhiteSpace(name) ? Local.Default_Untitled : name;
        }

        /// <summary>
        /// A single value serves as both the grid cell size and the merge distance in NodeAt, in
        /// model length units.
        /// </summary>
        private const double MergeTolerance = 1e-06;

        /// <summary>
        /// Each dictionary is keyed by the object's own Id. Add refuses a second object whose Id is
        /// already present.
        /// </summary>
        private readonly Dictionary<int, Node> nodes = new Dictionary<int, Node>();
        private readonly Dictionary<int, Material> materials = new Dictionary<int, Material>();
        private readonly Dictionary<int, SectionProperty> properties = new Dictionary<int, SectionProperty>();
        private readonly Dictionary<int, Element> elements = new Dictionary<int, Element>();
        private readonly Dictionary<int, Support> supports = new Dictionary<int, Support>();
        private readonly Dictionary<int, PointLoad> pointLoads = new Dictionary<int, PointLoad>();

        // Spatial index of the nodes, rebuilt whenever the node count no longer matches.
        private Dictionary<(long, long, long), List<Node>> nodeGrid;
        /// <summary>
        /// -1 never equals a real count, so the first EnsureIndex call always builds the grid.
        /// LoadFrom sets it back to -1 for the same reason.
        /// </summary>
        private int indexedNodeCount = -1;
        /// <summary>
        /// Node ids that already carry a support, which lets AddSupportAt keep at most one support
        /// per node. It is refilled from the supports dictionary whenever EnsureIndex rebuilds.
        /// </summary>
        private readonly HashSet<int> supportedNodeIds = new HashSet<int>();
        /// <summary>
        /// Id counters for the items that builders create. EnsureIndex resets each counter to the
        /// largest key in its dictionary (0 when empty), and builders take the next id with a
        /// pre-increment, so the first node of an empty model gets id 1.
        /// </summary>
        private int lastNodeId;
        private int lastElementId;
        private int lastPropertyId;
        private int lastMaterialId;
        private int lastSupportId;
        private int lastPointLoadId;

        public string Name { get; set; }
        /// <summary>Gravity acceleration vector in m/s², pointing -Z by default.</summary>
        public Vector3 Gravity { get; set; } = new Vector3(0, 0, -9.80665);

        /// <summary>
        /// The generated solid meshes riding along with this model. They are kept apart from
        /// <see cref="Nodes"/> / <see cref="Elements"/>; copies of the model carry the same references.
        /// </summary>
        private readonly List<SolidAssignment> solids = new List<SolidAssignment>();

        public IReadOnlyCollection<Node> Nodes { get { return nodes.Values; } }
        public IReadOnlyCollection<Material> Materials { get { return materials.Values; } }
        public IReadOnlyCollection<SectionProperty> Properties { get { return properties.Values; } }
        public IReadOnlyCollection<Element> Elements { get { return elements.Values; } }
        /// <summary>
        /// Only ElementType.Beam passes. That includes cables, because they are BeamElements with
        /// BeamType.Cable; links belong to neither this nor AreaElements.
        /// </summary>
        public IEnumerable<Element> LineElements { get { return elements.Values.Where(e => e.Type == ElementType.Beam); } }
        public IEnumerable<Element> AreaElements { get { return elements.Values.Where(e => e.Type == ElementType.Shell); } }
        public IReadOnlyCollection<Support> Supports { get { return supports.Values; } }
        public IReadOnlyCollection<PointLoad> Loads { get { return pointLoads.Values; } }
        /// <summary>
        /// Exposes the live list, typed read-only. AddSolid and RemoveSolids are the ways to change
        /// it.
        /// </summary>
        public IReadOnlyList<SolidAssignment> Solids { get { return solids; } }

        /// <summary>Attach a generated solid to the model. Returns it, so a caller can keep a handle if it wants one.</summary>
        public SolidAssignment AddSolid(SolidAssignment solid)
        {
            if (solid == null) throw new ArgumentNullException("solid");
            // No duplicate check: adding the same solid twice lists it twice.
            solids.Add(solid);
            return solid;
        }

        /// <summary>
        /// Drop every attached solid the predicate picks. Returns how many were removed.
        /// </summary>
        public int RemoveSolids(Func<SolidAssignment, bool> predicate)
        {
            if (predicate == null) throw new ArgumentNullException("predicate");
            // The predicate is called once per attached solid.
            return solids.RemoveAll(s => predicate(s));
        }

        #region Node index

        /// <summary>
        /// Floors each coordinate divided by the tolerance. x = 0.0000025 gives cell 2, and x =
        /// -0.0000005 gives -1 rather than 0, so negative coordinates fall into consistent cells.
        /// Two points closer than the tolerance can still land in neighbouring cells, which is why
        /// NodeAt scans the 27 cells around a point.
        /// </summary>
        private static (long, long, long) GridCell(Vector3 p)
        {
            return ((long)Math.Floor(p.X / MergeTolerance), (long)Math.Floor(p.Y / MergeTolerance), (long)Math.Floor(p.Z / MergeTolerance));
        }

        /// <summary>
        /// Needs nodeGrid to exist, so it is called only from EnsureIndex and from NodeAt right
        /// after EnsureIndex.
        /// </summary>
        private void IndexNode(Node node)
        {
            var cell = GridCell(node.Position);
            if (!nodeGrid.TryGetValue(cell, out var bucket))
                nodeGrid[cell] = bucket = new List<Node>(1);
            bucket.Add(node);
        }

        /// <summary>
        /// Rebuilds the grid, the supported-node set and every id counter, but only when the grid
        /// is missing or the node count differs from the last indexed count. Moving a node in place
        /// keeps the count, so MoveNode and SnapNodesToLevels drop nodeGrid themselves to force the
        /// rebuild.
        /// </summary>
        private void EnsureIndex()
        {
            if (nodeGrid != null && indexedNodeCount == nodes.Count) return;

            nodeGrid = new Dictionary<(long, long, long), List<Node>>();
            foreach (var n in nodes.Values) IndexNode(n);
            indexedNodeCount = nodes.Count;

            supportedNodeIds.Clear();
            foreach (var s in supports.Values) supportedNodeIds.Add(s.Node.Id);

            // Counters restart from the largest existing key. After a rebuild, new ids therefore
            // continue above every id present, including ids chosen by callers of Add.
            lastNodeId = nodes.Count > 0 ? nodes.Keys.Max() : 0;
            lastElementId = elements.Count > 0 ? elements.Keys.Max() : 0;
            lastPropertyId = properties.Count > 0 ? properties.Keys.Max() : 0;
            lastMaterialId = materials.Count > 0 ? materials.Keys.Max() : 0;
            lastSupportId = supports.Count > 0 ? supports.Keys.Max() : 0;
            lastPointLoadId = pointLoads.Count > 0 ? pointLoads.Keys.Max() : 0;
        }

        #endregion

        #region Materials and sections

        /// <summary>
        /// Returns the first material enumerated. Only when the material table is empty does it
        /// create a concrete material. The arguments follow AddMaterial's order, so 33000 is the
        /// modulus in MPa, 0.2 the Poisson ratio and 2500 the density.
        /// </summary>
        public Material DefaultMaterial()
        {
            EnsureIndex();
            var material = Materials.FirstOrDefault();
            if (material == null)
                material = Add(new Material(++lastMaterialId, Local.DefaultConcreteName, 33000, 0.2, 2500, MaterialType.Concrete, null));
            return material;
        }

        /// <summary>
        /// A material with the same name, ignoring case, is returned as it is, and the given values
        /// are dropped. Otherwise a Poisson ratio outside the open range (-1, 0.5) becomes 0.2, a
        /// negative modulus or density becomes 0, and a blank name becomes Local.MaterialWord.
        /// </summary>
        public Material AddMaterial(string name, MaterialType type, double eMpa, double nu, double density)
        {
            EnsureIndex();
            var existing = Materials.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
            if (existing != null) return existing;
            if (nu <= -1 || nu >= 0.5) nu = 0.2;
            return Add(new Material(++lastMaterialId, string.IsNullOrWhiteSpace(name) ? Local.MaterialWord : name,
                Math.Max(0, eMpa), nu, Math.Max(0, density), type, null));
        }

        /// <summary>
        /// Never returns null. A blank or unknown name falls back to DefaultMaterial, which creates
        /// a concrete material in an empty model.
        /// </summary>
        private Material FindMaterial(string name)
        {
            var material = !string.IsNullOrWhiteSpace(name)
                ? Materials.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase))
                : null;
            return material ?? DefaultMaterial();
        }

        /// <summary>
        /// Picks the first material of the type SectionDefaults prefers for this cross section.
        /// When none exists, it creates one through SectionDefaults with the next material id.
        /// </summary>
        public Material DefaultMaterialFor(CrossSection section)
        {
            EnsureIndex();
            var preferred = SectionDefaults.PreferredMaterialType(section);
            var material = Materials.FirstOrDefault(m => m.Type == preferred);
            if (material == null)
                material = Add(SectionDefaults.CreateDefaultMaterial(section, ++lastMaterialId));
            return material;
        }

        /// <summary>
        /// Looks up beam sections only, by exact, case-sensitive name. A hit is returned unchanged
        /// even if its dimensions differ from heightMm and widthMm. A new section takes the named
        /// material when one is given (the default material when that name is unknown); otherwise
        /// it takes the material its rectangle shape prefers.
        /// </summary>
        public BeamSectionProperty BeamSec(string name, double heightMm, double widthMm, string material = null)
        {
            EnsureIndex();
            var existing = Properties.OfType<BeamSectionProperty>().FirstOrDefault(p => p.Name == name);
            if (existing != null) return existing;

            var section = new SolidRectangleSection(name, heightMm, widthMm);
            var mat = !string.IsNullOrWhiteSpace(material) ? FindMaterial(material) : DefaultMaterialFor(section);
            return Add(new BeamSectionProperty(++lastPropertyId, name, mat, section));
        }

        /// <summary>
        /// Same reuse-by-exact-name rule as BeamSec, limited to shell sections. The material always
        /// comes from FindMaterial, so a missing name yields the default material.
        /// </summary>
        public ShellSectionProperty ShellSec(string name, double thicknessMm, ShellType type, string material = null)
        {
            EnsureIndex();
            var existing = Properties.OfType<ShellSectionProperty>().FirstOrDefault(p => p.Name == name);
            if (existing == null)
                existing = Add(new ShellSectionProperty(++lastPropertyId, name, FindMaterial(material), thicknessMm, type));
            return existing;
        }

        #endregion

        #region Geometry primitives

        /// <summary>The node at <paramref name="p"/>, created if no node lies within the merge tolerance.</summary>
        public Node NodeAt(Vector3 p)
        {
            // Calls EnsureIndex first, so a changed node count rebuilds the grid before the
            // lookup.
            EnsureIndex();
            var cell = GridCell(p);
            // Returns the first node found across the 3×3×3 block of cells that lies strictly
            // closer than MergeTolerance. Example: a node at x = 0.0000009 sits in cell 0 and a
            // query at x = 0.0000011 in cell 1. They are 0.0000002 apart, so the neighbour scan
            // finds and returns the existing node.
            for (long dx = -1; dx <= 1; dx++)
                for (long dy = -1; dy <= 1; dy++)
                    for (long dz = -1; dz <= 1; dz++)
                    {
                        if (!nodeGrid.TryGetValue((cell.Item1 + dx, cell.Item2 + dy, cell.Item3 + dz), out var bucket)) continue;
                        foreach (var n in bucket)
                            if (Vector3.Distance(n.Position, p) < MergeTolerance)
                                return n;
                    }

            // Indexes the new node directly and records the new count, so the next EnsureIndex
            // does not rebuild the whole grid.
            var node = Add(new Node(++lastNodeId, p));
            IndexNode(node);
            indexedNodeCount = nodes.Count;
            return node;
        }

        /// <summary>
        /// Segments shorter than 1e-09 are skipped without consuming an element id. Both ends go
        /// through NodeAt, so beams meeting at a point share one Node object. A non-empty level is
        /// stored as a LevelProperties entry.
        /// </summary>
        public void AddBeam(Vector3 start, Vector3 end, BeamSectionProperty sec, string level, string name,
                            BeamJustification justification = BeamJustification.GeometryCenter, BeamType type = BeamType.Beam)
        {
            if (Vector3.Distance(start, end) < 1e-09) return;
            EnsureIndex();
            var beam = new BeamElement(++lastElementId, NodeAt(start), NodeAt(end), sec)
            {
                Name = name,
                Justification = justification,
                BeamType = type
            };
            if (!string.IsNullOrEmpty(level))
                beam.Properties.Add(new LevelProperties(level));
            Add(beam);
        }

        /// <summary>
        /// A cable is a BeamElement with BeamType.Cable and centred justification; everything else
        /// follows AddBeam.
        /// </summary>
        public void AddCable(Vector3 start, Vector3 end, BeamSectionProperty sec, string level, string name)
        {
            AddBeam(start, end, sec, level, name, BeamJustification.GeometryCenter, BeamType.Cable);
        }

        /// <summary>
        /// The load goes on the node found or created at p; several loads may share one node.
        /// </summary>
        public void AddPointLoad(Vector3 p, Vector3 force, Vector3 moment)
        {
            EnsureIndex();
            Add(new PointLoad(++lastPointLoadId, NodeAt(p), force, moment));
        }

        /// <summary>
        /// Every point becomes a node before the distinct-node check, so nodes created for a
        /// rejected shell stay in the model. With fewer than three distinct nodes, nothing is
        /// added. A four-point outline with two merged corners still has three distinct nodes and
        /// becomes a four-node shell with a repeated node.
        /// </summary>
        public void AddShell(IEnumerable<Vector3> pts, ShellSectionProperty sec, string level, string name)
        {
            EnsureIndex();
            var shellNodes = pts.Select(NodeAt).ToList();
            if (shellNodes.Select(n => n.Id).Distinct().Count() < 3) return;

            var shell = new ShellElement(++lastElementId, shellNodes, sec) { Name = name };
            if (!string.IsNullOrEmpty(level))
                shell.Properties.Add(new LevelProperties(level));
            Add(shell);
        }

        /// <summary>
        /// The node is found or created first. A second support at the same node is ignored,
        /// because the id is already in supportedNodeIds. fixedAll picks Support.Fixed; otherwise
        /// Support.Pinned is used.
        /// </summary>
        public void AddSupportAt(Vector3 p, bool fixedAll)
        {
            EnsureIndex();
            var node = NodeAt(p);
            if (!supportedNodeIds.Add(node.Id)) return;
            Add(fixedAll ? Support.Fixed(++lastSupportId, node) : Support.Pinned(++lastSupportId, node));
        }

        #endregion

        #region Cloning

        /// <summary>
        /// Copy of the model that SHARES the objects (nodes, materials, properties, elements and loads)
        /// instead of deep-copying them. Any object that will be mutated must NOT be shared this way -
        /// see <see cref="CloneWith"/> for those.
        /// </summary>
        public StructuralModel ShallowClone()
        {
            // Fills fresh dictionaries with the same object references and copies Gravity. The
            // copy's node grid starts empty and is built on its first EnsureIndex call.
            var copy = new StructuralModel(Name) { Gravity = Gravity };
            foreach (var kv in nodes) copy.nodes.Add(kv.Key, kv.Value);
            foreach (var kv in materials) copy.materials.Add(kv.Key, kv.Value);
            foreach (var kv in properties) copy.properties.Add(kv.Key, kv.Value);
            foreach (var kv in elements) copy.elements.Add(kv.Key, kv.Value);
            foreach (var kv in supports) copy.supports.Add(kv.Key, kv.Value);
            foreach (var kv in pointLoads) copy.pointLoads.Add(kv.Key, kv.Value);
            copy.solids.AddRange(solids);
            return copy;
        }

        /// <summary>
        /// Snapshot of <paramref name="src"/> into <paramref name="dst"/>, with every value copied shallow.
        /// </summary>
        internal static void CopyInto<T>(Dictionary<int, T> dst, Dictionary<int, T> src)
        {
            // Clears dst first, so keys missing from src disappear from dst.
            dst.Clear();
            foreach (var kv in src) dst[kv.Key] = kv.Value;
        }

        /// <summary>Replace this model's contents with those of <paramref name="source"/>.</summary>
        internal void LoadFrom(StructuralModel source)
        {
            // Replaces only the dictionaries, the solids and Name; Gravity keeps its current
            // value. Resetting nodeGrid and indexedNodeCount makes the next EnsureIndex rebuild
            // the grid, the supported-node set and the id counters from the new contents.
            CopyInto(nodes, source.nodes);
            CopyInto(materials, source.materials);
            CopyInto(properties, source.properties);
            CopyInto(elements, source.elements);
            CopyInto(supports, source.supports);
            CopyInto(pointLoads, source.pointLoads);
            solids.Clear();
            solids.AddRange(source.solids);
            nodeGrid = null;
            indexedNodeCount = -1;
            Name = source.Name;
        }
        #endregion

        #region Adding and validation

        /// <summary>
        /// Routes each item by runtime type to the matching dictionary and returns the same item.
        /// Types outside the six listed throw ArgumentException, including SolidAssignment, which
        /// goes through AddSolid instead. A repeated id throws InvalidOperationException. Add
        /// writes only the dictionary; the grid and counters catch up at the next EnsureIndex
        /// rebuild.
        /// </summary>
        public T Add<T>(T item) where T : class
        {
            if (item == null) throw new ArgumentNullException(Local.ItemParam);

            switch (item)
            {
                case Node node:
                    AddUnique(nodes, node.Id, node, Local.NodeWord);
                    break;
                case Material material:
                    AddUnique(materials, material.Id, material, Local.MaterialWord);
                    break;
                case SectionProperty property:
                    AddUnique(properties, property.Id, property, Local.PropertyWord);
                    break;
                case Element element:
                    AddUnique(elements, element.Id, element, Local.ElementWord);
                    break;
                case Support support:
                    AddUnique(supports, support.Id, support, Local.SupportWord);
                    break;
                case PointLoad load:
                    AddUnique(pointLoads, load.Id, load, Local.PointLoadWord);
                    break;
                default:
                    throw new ArgumentException(Local.UnsupportedItemType + item.GetType().Name, Local.ItemParam);
            }
            return item;
        }

        /// <summary>
        /// The label serves both as the parameter name of the null error and in the duplicate-id
        /// message.
        /// </summary>
        private static T AddUnique<T>(Dictionary<int, T> map, int id, T item, string label) where T : class
        {
            if (item == null) throw new ArgumentNullException(label);
            if (map.ContainsKey(id))
                throw new InvalidOperationException(string.Format(Local.DuplicateId, label, id));
            map.Add(id, item);
            return item;
        }

        /// <summary>
        /// Checks references by id only: each section's material, each element's nodes and section,
        /// and each support's and point load's node must have its id in the matching dictionary.
        /// Elements with no section, such as links, skip the section check. An empty list means no
        /// issue was found.
        /// </summary>
        public IReadOnlyList<string> Validate()
        {
            var issues = new List<string>();
            foreach (var p in properties.Values)
                if (!materials.ContainsKey(p.Material.Id))
                    issues.Add(string.Format(Local.Validate_PropertyMissingMaterial, p.Id, p.Material.Id));

            foreach (var e in elements.Values)
            {
                foreach (var n in e.Nodes)
                    if (!nodes.ContainsKey(n.Id))
                        issues.Add(string.Format(Local.Validate_ElementMissingNode, e.Id, n.Id));
                if (e.Property != null && !properties.ContainsKey(e.Property.Id))
                    issues.Add(string.Format(Local.Validate_ElementMissingProperty, e.Id, e.Property.Id));
            }

            foreach (var s in supports.Values)
                if (!nodes.ContainsKey(s.Node.Id))
                    issues.Add(string.Format(Local.Validate_SupportMissingNode, s.Id, s.Node.Id));

            foreach (var l in pointLoads.Values)
                if (!nodes.ContainsKey(l.Node.Id))
                    issues.Add(string.Format(Local.Validate_LoadMissingNode, l.Id, l.Node.Id));

            return issues;
        }

        /// <summary>
        /// Support and point-load counts are appended only when they are non-zero.
        /// </summary>
        public override string ToString()
        {
            var text = Local.ToString_Prefix + Name + Local.ToString_NameSuffix
                + string.Format(Local.ToString_Nodes, nodes.Count)
                + string.Format(Local.ToString_Elements, elements.Count)
                + string.Format(Local.ToString_Materials, materials.Count)
                + string.Format(Local.ToString_Properties, properties.Count)
                + string.Format(Local.ToString_Solids, solids.Count);
            if (supports.Count > 0) text += string.Format(Local.ToString_Supports, supports.Count);
            if (pointLoads.Count > 0) text += string.Format(Local.ToString_Loads, pointLoads.Count);
            return text;
        }

        #endregion

        #region Load cases

        public string DescribeLoadCases()
        {
            // Only element loads are grouped by case; point loads appear as a single count line at
            // the end.
            var loads = Elements.SelectMany(e => e.Loads).ToList();
            if (loads.Count == 0 && Loads.Count == 0) return Local.NoLoadCases;

            // Grouping ignores case, so "Dead" and "DEAD" form one group, keyed by whichever
            // spelling is met first.
            var lines = loads.GroupBy(l => l.Case.Name, StringComparer.OrdinalIgnoreCase)
                             .OrderBy(g => g.Key)
                             .Select(DescribeCase)
                             .ToList();
            if (Loads.Count > 0) lines.Add(string.Format(Local.PointLoadsLine, Loads.Count));
            return string.Join(Local.LineSeparator, lines);
        }

        /// <summary>
        /// Counts LineLoad as line, the three IsAreaLoad types as area, and everything else (for
        /// example AddedMassLoad) as other. A case with 2 line loads, 1 pressure load and 1 added
        /// mass gives counts 2, 1 and 1. The mixed-nature marker is added when the case's loads
        /// have more than one nature.
        /// </summary>
        private static string DescribeCase(IGrouping<string, Load> group)
        {
            var natures = group.Select(l => l.Case.Nature).Distinct().ToList();
            int lineCount = group.Count(l => l is LineLoad);
            int areaCount = group.Count(IsAreaLoad);
            int otherCount = group.Count() - lineCount - areaCount;

            var parts = new List<string>();
            if (lineCount > 0) parts.Add(string.Format(Local.LoadCase_LineLoads, lineCount));
            if (areaCount > 0) parts.Add(string.Format(Local.LoadCase_AreaLoads, areaCount));
            if (otherCount > 0) parts.Add(string.Format(Local.LoadCase_OtherLoads, otherCount));

            string mixed = natures.Count > 1 ? Local.LoadCase_MixedNatures : Local.NoText;
            return group.Key + Local.ParenOpen + string.Join(Local.NatureSeparator, natures) + Local.LoadCase_CountsOpen
                + string.Join(Local.ListSeparator, parts) + Local.LoadCase_CountsClose + mixed;
        }

        private static bool IsAreaLoad(Load load)
        {
            return load is AreaVectorLoad || load is AreaPressureLoad || load is LoadPatch;
        }

        /// <summary>
        /// Requires a case name and at least one of a new name or a new nature. Each matching
        /// element load gets its own new LoadCase, carrying over the type, self-weight multiplier
        /// and description, so loads that shared one LoadCase object no longer share it. Point
        /// loads are not touched. When nothing matches, the reply lists the available cases.
        /// </summary>
        public string UpdateLoadCase(string caseName, string newName, LoadNature? newNature)
        {
            if (string.IsNullOrWhiteSpace(caseName)) return Local.UpdateLoadCase_NoCase;
            if (string.IsNullOrWhiteSpace(newName) && !newNature.HasValue) return Local.UpdateLoadCase_NothingToChange;

            int updated = 0;
            foreach (var load in Elements.SelectMany(e => e.Loads))
            {
                if (!string.Equals(load.Case.Name, caseName, StringComparison.OrdinalIgnoreCase)) continue;
                var old = load.Case;
                load.Case = new LoadCase(string.IsNullOrWhiteSpace(newName) ? old.Name : newName,
                                         newNature ?? old.Nature, old.Type, old.SelfWeightMultiplier, old.Description);
                updated++;
            }

            if (updated == 0)
                return Local.UpdateLoadCase_NotFound + caseName + Local.UpdateLoadCase_Available + DescribeLoadCases();

            return string.Format(Local.UpdateLoadCase_Updated, updated, caseName)
                + (string.IsNullOrWhiteSpace(newName) ? Local.NoText : Local.UpdateLoadCase_RenamedTo + newName + Local.QuoteClose)
                + (!newNature.HasValue ? Local.NoText : string.Format(Local.UpdateLoadCase_NatureFormat, newNature.Value))
                + Local.SentenceEnd;
        }

        /// <summary>
        /// Collects cases unique by name, ignoring case, scanning point loads first. The first
        /// LoadCase object met for each name is the one returned; null loads are skipped.
        /// </summary>
        public List<LoadCase> LoadCases()
        {
            var cases = new Dictionary<string, LoadCase>(StringComparer.OrdinalIgnoreCase);
            foreach (var load in Loads) Collect(load);
            foreach (var e in Elements)
                foreach (var load in e.Loads)
                    Collect(load);
            return cases.Values.ToList();

            void Collect(Load load)
            {
                if (load == null) return;
                if (!cases.ContainsKey(load.Case.Name))
                    cases[load.Case.Name] = load.Case;
            }
        }

        #endregion

        #region Element queries and edits

        public string DescribeElements(ElementFilter filter)
        {
            // Uses filter directly, so it must not be null; an empty filter matches every element.
            var matched = Elements.Where(filter.Matches).ToList();
            if (matched.Count == 0)
                return Local.DescribeElements_NoMatch + filter.Describe() + Local.DescribeElements_NoMatchSuffix + FilterHints();

            var beams = matched.OfType<BeamElement>().ToList();
            var shells = matched.OfType<ShellElement>().ToList();
            // Sums the axis lengths of the matched BeamElements, cables included; justification
            // and offsets do not affect the total.
            double length = beams.Sum(b => b.Length);
            string levels = Summary(e => LevelOf(e) ?? Local.NoLevel);
            string sections = Summary(e => e.Property?.Name ?? Local.NoneText);
            string mats = Summary(e => e.Property?.Material != null
                ? string.Format(Local.MaterialTypeFormat, e.Property.Material.Name, e.Property.Material.Type)
                : Local.NoneText);
            // An element without categories counts once as Local.Uncategorized, and an element
            // with several categories counts once in each. Example: category sets {A}, {A, B} and
            // none give A 2, B 1 and uncategorized 1, listed by descending count.
            string categories = string.Join(Local.ListSeparator,
                matched.SelectMany(e => CategoriesOf(e).DefaultIfEmpty(Local.Uncategorized))
                       .GroupBy(c => c)
                       .OrderByDescending(g => g.Count())
                       .Select(g => string.Format(Local.KeyCountFormat, g.Key, g.Count())));
            int loadCount = matched.Sum(e => e.Loads.Count);

            return string.Format(Local.DescribeElements_Summary, matched.Count, filter.Describe(), beams.Count)
                + (beams.Count > 0 ? Local.DescribeElements_LengthPrefix + length.ToString(Local.NumberFormat, CultureInfo.InvariantCulture) + Local.ParenClose : Local.NoText)
                + string.Format(Local.DescribeElements_Shells, shells.Count)
                + Local.DescribeElements_Levels + levels
                + Local.DescribeElements_Sections + sections
                + Local.DescribeElements_Materials + mats
                + Local.LineSeparator
                + string.Format(Local.DescribeElements_CategoriesLoads, categories, loadCount);

            // Groups the matched elements by the given key and lists "key count" pairs, most
            // frequent first.
            string Summary(Func<Element, string> key)
            {
                return string.Join(Local.ListSeparator,
                    matched.GroupBy(key)
                           .OrderByDescending(g => g.Count())
                           .Select(g => string.Format(Local.KeyCountFormat, g.Key, g.Count())));
            }
        }

        /// <summary>
        /// Changes the matched elements in place, without rebuilding the model; an empty filter
        /// matches every element. Nothing happens unless at least one action is given.
        /// </summary>
        public string TagElements(ElementFilter filter, string setLevel, string addCategory, string removeCategory, string renameTo)
        {
            if (string.IsNullOrEmpty(setLevel) && string.IsNullOrEmpty(addCategory) &&
                string.IsNullOrEmpty(removeCategory) && string.IsNullOrEmpty(renameTo))
                return Local.TagElements_NothingToDo;

            int count = 0;
            foreach (var e in Elements.Where(filter.Matches))
            {
                count++;
                if (!string.IsNullOrEmpty(setLevel))
                {
                    // Updates the first LevelProperties entry if there is one and adds one
                    // otherwise, so LevelOf then reads the new level.
                    var levelProps = e.Properties.OfType<LevelProperties>().FirstOrDefault();
                    if (levelProps != null) levelProps.Level = setLevel;
                    else e.Properties.Add(new LevelProperties(setLevel));
                }
                if (!string.IsNullOrEmpty(addCategory))
                {
                    var categoryProps = e.Properties.OfType<CategoriesProperties>().FirstOrDefault();
                    if (categoryProps == null)
                    {
                        categoryProps = new CategoriesProperties();
                        e.Properties.Add(categoryProps);
                    }
                    // Adds the category to the first CategoriesProperties entry, but only when it
                    // is not already there, ignoring case.
                    if (!categoryProps.Categories.Any(c => string.Equals(c, addCategory, StringComparison.OrdinalIgnoreCase)))
                        categoryProps.Categories.Add(addCategory);
                }
                if (!string.IsNullOrEmpty(removeCategory))
                {
                    // Removal scans every CategoriesProperties entry, so a category stored in two
                    // entries disappears from both.
                    foreach (var categoryProps in e.Properties.OfType<CategoriesProperties>())
                        categoryProps.Categories.RemoveAll(c => string.Equals(c, removeCategory, StringComparison.OrdinalIgnoreCase));
                }
                // Every matched element receives the same name.
                if (!string.IsNullOrEmpty(renameTo))
                    e.Name = renameTo;
            }

            if (count == 0) return Local.TagElements_NoMatch + FilterHints();

            var changes = new List<string>();
            if (!string.IsNullOrEmpty(setLevel)) changes.Add(Local.TagElements_LevelSet + setLevel + Local.QuoteClose);
            if (!string.IsNullOrEmpty(addCategory)) changes.Add(Local.TagElements_CategoryAdded + addCategory + Local.QuoteClose);
            if (!string.IsNullOrEmpty(removeCategory)) changes.Add(Local.TagElements_CategoryRemoved + removeCategory + Local.QuoteClose);
            if (!string.IsNullOrEmpty(renameTo)) changes.Add(Local.TagElements_Renamed + renameTo + Local.QuoteClose);

            return string.Format(Local.TagElements_Summary, count, filter.Any ? filter.Describe() : Local.AllElements,
                                 string.Join(Local.ListSeparator, changes));
        }

        /// <summary>
        /// Finds the node nearest to from by a full scan; a distance exactly equal to tolerance
        /// still moves it. The node is changed in place, so every element, support and load on it
        /// follows, and nothing merges it with a node already at to. Dropping nodeGrid forces a
        /// rebuild, because the node count has not changed.
        /// </summary>
        public string MoveNode(Vector3 from, Vector3 to, double tolerance)
        {
            if (Nodes.Count == 0) return Local.MoveNode_NoNodes;

            var nearest = Nodes.OrderBy(n => Vector3.Distance(n.Position, from)).First();
            double distance = Vector3.Distance(nearest.Position, from);
            if (distance > tolerance)
                return string.Format(Local.MoveNode_NotFound, tolerance, from, distance.ToString(Local.NumberFormat, CultureInfo.InvariantCulture));

            var old = nearest.Position;
            nearest.Position = to;
            nodeGrid = null;
            return string.Format(Local.MoveNode_Moved, nearest.Id, old, to);
        }

        /// <summary>
        /// Each node moves to its nearest elevation when 1e-12 &lt; distance ≤ tolerance; on ties,
        /// the first elevation wins. Example with elevations {0, 3.0} and tolerance 0.05: z = 2.97
        /// moves to 3.0, z = 3.0 is already there and is not counted, and z = 2.8 stays. An empty
        /// list leaves best at MaxValue and moves nothing.
        /// </summary>
        public int SnapNodesToLevels(IReadOnlyList<double> elevations, double tolerance)
        {
            int snapped = 0;
            foreach (var node in Nodes)
            {
                double best = double.MaxValue;
                double target = node.Position.Z;
                foreach (double z in elevations)
                {
                    double d = Math.Abs(node.Position.Z - z);
                    if (d < best)
                    {
                        best = d;
                        target = z;
                    }
                }
                if (best > 1e-12 && best <= tolerance)
                {
                    node.Position = new Vector3(node.Position.X, node.Position.Y, target);
                    snapped++;
                }
            }
            // The node count does not change, so the grid is dropped explicitly and rebuilt from
            // the new heights.
            if (snapped > 0) nodeGrid = null;
            return snapped;
        }

        public string DeleteElements(ElementFilter filter)
        {
            // An empty filter would match every element, so deletion demands at least one
            // criterion.
            if (!filter.Any) return Local.DeleteElements_NeedsFilter;

            int removed = 0;
            // Rebuild calls the keep predicate once per element, so removed counts the matches
            // exactly. Nodes used only by deleted elements are not carried over unless a support
            // or point load still references them.
            var rebuilt = NodeMerger.Rebuild(this, null, null, e =>
            {
                bool match = filter.Matches(e);
                if (match) removed++;
                return !match;
            }, out _);

            if (removed == 0) return Local.DeleteElements_NoMatch + FilterHints();
            // The model is replaced only when something was deleted.
            LoadFrom(rebuilt);
            return string.Format(Local.DeleteElements_Deleted, removed, filter.Describe());
        }

        public string ReplaceSection(string toSection, ElementFilter filter)
        {
            if (string.IsNullOrWhiteSpace(toSection)) return Local.ReplaceSection_NoName;

            // The target section is looked up ignoring case.
            var target = Properties.FirstOrDefault(p => string.Equals(p.Name, toSection, StringComparison.OrdinalIgnoreCase));
            if (target == null)
                return Local.SectionQuoteOpen + toSection + Local.ReplaceSection_NotFound
                    + string.Join(Local.ListSeparator, Properties.Select(p => p.Name));

            int replaced = 0;
            int skipped = 0;
            // Elements outside the filter, and those already on the target, keep their section. A
            // beam section fits only beams and a shell section only shells. Any other element,
            // links included, counts as skipped and keeps its section.
            var rebuilt = NodeMerger.Rebuild(this, null, e =>
            {
                if (!filter.Matches(e)) return e.Property;
                if (ReferenceEquals(e.Property, target)) return e.Property;
                bool compatible = (e.Type == ElementType.Shell && target is ShellSectionProperty)
                               || (e.Type == ElementType.Beam && target is BeamSectionProperty);
                if (!compatible)
                {
                    skipped++;
                    return e.Property;
                }
                replaced++;
                return target;
            }, null, out _);

            // When nothing was replaced, the rebuilt copy is discarded and the model stays as it
            // was.
            if (replaced == 0)
                return Local.ReplaceSection_NoneReplaced
                    + (skipped > 0 ? string.Format(Local.ReplaceSection_Skipped, skipped) : Local.NoText)
                    + (filter.Any ? Local.LineSeparator + FilterHints() : Local.NoText);

            LoadFrom(rebuilt);
            return string.Format(Local.ReplaceSection_Replaced, target.Name, replaced)
                + (filter.Any ? Local.ParenOpen + filter.Describe() + Local.ParenClose : Local.NoText)
                + Local.SentenceEnd
                + (skipped > 0 ? string.Format(Local.ReplaceSection_SkippedSuffix, skipped) : Local.NoText);
        }

        /// <summary>
        /// Returns null with an explanatory message when no element matches. The sub-model receives
        /// every material and section, used or not. It gets new beam and shell objects that reuse
        /// the original Node objects and share the original Properties and Loads entries, plus new
        /// supports and point loads at the nodes those elements use. Matched links are not copied.
        /// </summary>
        public StructuralModel ExtractSubModel(ElementFilter filter, out string message)
        {
            var picked = Elements.Where(filter.Matches).ToList();
            if (picked.Count == 0)
            {
                message = Local.Extract_NoMatch + filter.Describe() + Local.Extract_NoMatchSuffix + FilterHints();
                return null;
            }

            var sub = new StructuralModel(Name + Local.Extract_NameSuffix);
            foreach (var m in Materials) sub.Add(m);
            foreach (var p in Properties) sub.Add(p);

            var used = new Dictionary<int, Node>();
            foreach (var e in picked)
            {
                if (e is BeamElement be)
                {
                    var beam = new BeamElement(be.Id, Use(be.Start), Use(be.End), be.Property)
                    {
                        Name = be.Name,
                        Color = be.Color,
                        Justification = be.Justification,
                        RotationDegrees = be.RotationDegrees,
                        Offset = be.Offset,
                        Orientation = be.Orientation,
                        BeamType = be.BeamType,
                        PrestressForce = be.PrestressForce,
                        StartRelease = be.StartRelease,
                        EndRelease = be.EndRelease
                    };
                    beam.Properties.AddRange(be.Properties);
                    beam.Loads.AddRange(be.Loads);
                    sub.Add(beam);
                }
                else if (e is ShellElement se)
                {
                    var shell = new ShellElement(se.Id, se.Nodes.Select(Use).ToList(), (ShellSectionProperty)se.Property)
                    {
                        Name = se.Name,
                        Color = se.Color,
                        Prestress = se.Prestress
                    };
                    shell.Properties.AddRange(se.Properties);
                    shell.Loads.AddRange(se.Loads);
                    sub.Add(shell);
                }
            }

            // The supports are new objects, but each points at the original node, which the
            // sub-model shares.
            foreach (var s in Supports)
                if (used.ContainsKey(s.Node.Id))
                    sub.Add(new Support(s.Id, s.Node, s.Tx, s.Ty, s.Tz, s.Rx, s.Ry, s.Rz, s.Kx, s.Ky, s.Kz, s.Krx, s.Kry, s.Krz)
                    {
                        FreedomCase = s.FreedomCase
                    });

            foreach (var l in Loads)
                if (used.ContainsKey(l.Node.Id))
                    sub.Add(new PointLoad(l.Id, l.Node, l.Force, l.Moment));

            message = string.Format(Local.Extract_Summary, picked.Count, used.Count)
                + (filter.Any ? Local.ParenOpen + filter.Describe() + Local.ParenClose : Local.NoText)
                + Local.Extract_Suffix;
            return sub;

            // Adds each node to the sub-model once; used also supplies the node count for the
            // message.
            Node Use(Node n)
            {
                if (!used.ContainsKey(n.Id))
                {
                    used[n.Id] = n;
                    sub.Add(n);
                }
                return used[n.Id];
            }
        }

        #endregion

        #region Material and section edits

        /// <summary>
        /// Sections share Material objects, so the change is made by building a replacement with
        /// the same id and LCA data and rebuilding through CloneWith. That rebuild recreates every
        /// section on the old material on top of the replacement. Omitted arguments keep their
        /// current values, and the combined values must pass the Poisson and non-negative checks or
        /// nothing changes. Example: nu 0.5 on its own is rejected, because the allowed range is
        /// open at 0.5.
        /// </summary>
        public string UpdateMaterial(string name, string newName, MaterialType? type, double? e, double? nu, double? density)
        {
            var current = Materials.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
            if (current == null)
                return Local.MaterialQuoteOpen + name + Local.NotFoundAvailable
                    + string.Join(Local.ListSeparator, Materials.Select(m => m.Name));

            string finalName = string.IsNullOrWhiteSpace(newName) ? current.Name : newName;
            var finalType = type ?? current.Type;
            double finalE = e ?? current.YoungsModulus;
            double finalNu = nu ?? current.PoissonsRatio;
            double finalDensity = density ?? current.Density;

            if (finalNu <= -1 || finalNu >= 0.5) return Local.UpdateMaterial_InvalidPoisson;
            if (finalE < 0 || finalDensity < 0) return Local.UpdateMaterial_Negative;

            var replacement = new Material(current.Id, finalName, finalE, finalNu, finalDensity, finalType, current.Lca);
            // affected counts sections, not elements, that referenced the old material.
            int affected = Properties.Count(p => ReferenceEquals(p.Material, current));
            LoadFrom(CloneWith(mapMaterial: m => ReferenceEquals(m, current) ? replacement : m));
            return string.Format(Local.UpdateMaterial_Updated, current.Name, finalName, finalType, finalE, finalNu, finalDensity, affected);
        }

        /// <summary>
        /// A material still referenced by a section is refused, and the names of the referencing
        /// sections are listed.
        /// </summary>
        public string DeleteMaterial(string name)
        {
            var target = Materials.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
            if (target == null)
                return Local.MaterialQuoteOpen + name + Local.NotFoundAvailable
                    + string.Join(Local.ListSeparator, Materials.Select(m => m.Name));

            var users = Properties.Where(p => ReferenceEquals(p.Material, target)).Select(p => p.Name).ToList();
            if (users.Count > 0)
                return Local.MaterialQuoteOpen + target.Name + Local.DeleteMaterial_InUse
                    + string.Join(Local.ListSeparator, users) + Local.DeleteMaterial_InUseSuffix;

            // Removing through CloneWith rebuilds the sections and elements as well, not only the
            // material table.
            LoadFrom(CloneWith(keepMaterial: m => !ReferenceEquals(m, target)));
            return Local.DeleteMaterial_Deleted + target.Name + Local.DeletedSuffix;
        }

        /// <summary>
        /// Omitted values keep the current ones, and a new material must exist by name. A shell
        /// section keeps its shell type and rejects a negative thickness. A beam section becomes a
        /// solid rectangle named after the final name only when both depth and width are given.
        /// With neither, it keeps its cross section and only the name or material changes. The
        /// replacement keeps the id and reaches every element through CloneWith.
        /// </summary>
        public string UpdateSection(string name, string newName, string materialName, double? thickness, double? depth, double? width)
        {
            var current = Properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (current == null)
                return Local.SectionQuoteOpen + name + Local.NotFoundAvailable
                    + string.Join(Local.ListSeparator, Properties.Select(p => p.Name));

            string finalName = string.IsNullOrWhiteSpace(newName) ? current.Name : newName;
            var material = current.Material;
            if (!string.IsNullOrWhiteSpace(materialName))
            {
                material = Materials.FirstOrDefault(m => string.Equals(m.Name, materialName, StringComparison.OrdinalIgnoreCase));
                if (material == null)
                    return Local.MaterialQuoteOpen + materialName + Local.NotFoundAvailable
                        + string.Join(Local.ListSeparator, Materials.Select(m => m.Name));
            }

            SectionProperty replacement;
            string change;
            if (current is ShellSectionProperty shell)
            {
                double t = thickness ?? shell.Thickness;
                if (t < 0) return Local.UpdateSection_NegativeThickness;
                replacement = new ShellSectionProperty(shell.Id, finalName, material, t, shell.Type);
                change = string.Format(Local.UpdateSection_ShellChange, t, material.Name);
            }
            else if (current is BeamSectionProperty beam)
            {
                CrossSection section = beam.Section;
                if (depth.HasValue || width.HasValue)
                {
                    if (!depth.HasValue || !width.HasValue) return Local.UpdateSection_NeedDepthAndWidth;
                    section = new SolidRectangleSection(finalName, depth.Value, width.Value);
                    change = string.Format(Local.UpdateSection_RectangleChange, depth.Value, width.Value, material.Name);
                }
                else
                {
                    change = Local.UpdateSection_MaterialPrefix + material.Name + Local.QuoteClose;
                }
                replacement = new BeamSectionProperty(beam.Id, finalName, material, section);
            }
            else
            {
                // Only shell and beam section properties can be edited here.
                return Local.SectionQuoteOpen + name + Local.UpdateSection_Unsupported;
            }

            int affected = Elements.Count(el => ReferenceEquals(el.Property, current));
            LoadFrom(CloneWith(mapProperty: p => ReferenceEquals(p, current) ? replacement : p));
            return string.Format(Local.UpdateSection_Updated, current.Name, finalName, change, affected);
        }

        /// <summary>
        /// A section still used by elements is refused, with the number of users in the message.
        /// </summary>
        public string DeleteSection(string name)
        {
            var target = Properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (target == null)
                return Local.SectionQuoteOpen + name + Local.NotFoundAvailable
                    + string.Join(Local.ListSeparator, Properties.Select(p => p.Name));

            int users = Elements.Count(e => ReferenceEquals(e.Property, target));
            if (users > 0) return string.Format(Local.DeleteSection_InUse, target.Name, users);

            // Deleting through CloneWith also rebuilds every element, although none of them uses
            // the removed section.
            LoadFrom(CloneWith(keepProperty: p => !ReferenceEquals(p, target)));
            return Local.DeleteSection_Deleted + target.Name + Local.DeletedSuffix;
        }

        #endregion

        #region Support and load edits

        /// <summary>
        /// Without a point, every support is removed. With a point, only the single nearest support
        /// goes, and only when it lies within tolerance; a distance equal to the tolerance
        /// qualifies. Both paths rebuild through CloneWith.
        /// </summary>
        public string RemoveSupports(Vector3? at, double tolerance)
        {
            if (Supports.Count == 0) return Local.RemoveSupports_None;

            if (!at.HasValue)
            {
                int count = Supports.Count;
                // A predicate that always returns false keeps no support.
                LoadFrom(CloneWith(keepSupport: s => false));
                return string.Format(Local.RemoveSupports_RemovedAll, count);
            }

            var point = at.Value;
            var nearest = Supports.OrderBy(s => Vector3.Distance(s.Node.Position, point)).First();
            double distance = Vector3.Distance(nearest.Node.Position, point);
            if (distance > tolerance)
                return string.Format(Local.RemoveSupports_NotFound, tolerance, point, distance.ToString(Local.NumberFormat, CultureInfo.InvariantCulture));

            // Only the nearest support object is dropped; other supports at the same position
            // would stay.
            LoadFrom(CloneWith(keepSupport: s => !ReferenceEquals(s, nearest)));
            return string.Format(Local.RemoveSupports_Removed, nearest.Node.Position);
        }

        public string RemoveLoads(ElementFilter filter, string kind, string caseName, LoadNature? nature)
        {
            kind = (kind ?? string.Empty).Trim().ToLowerInvariant();
            // The point kind removes every point load and ignores filter, case and nature, since
            // point loads are not attached to elements.
            if (kind == Local.LoadKind_Point)
            {
                if (Loads.Count == 0) return Local.RemoveLoads_NoPointLoads;
                int count = Loads.Count;
                // Mapping every point load to null removes them all in the rebuilt copy.
                LoadFrom(CloneWith(mapPointLoad: l => null));
                return string.Format(Local.RemoveLoads_RemovedPoint, count);
            }

            int removed = 0;
            // Element loads are removed in place from the matching elements when both the kind and
            // the case/nature criteria agree.
            foreach (var e in Elements.Where(filter.Matches))
                removed += e.Loads.RemoveAll(l => KindMatches(kind, l) && CaseMatches(l, caseName, nature));

            if (removed == 0) return Local.Loads_NoMatch + DescribeLoadCases();
            return string.Format(Local.RemoveLoads_Removed, removed);
        }

        /// <summary>
        /// NaN is refused. Element loads that Scaled can rebuild are replaced in their lists by new
        /// scaled objects; loads it returns unchanged are neither changed nor counted. Point loads
        /// are scaled only when the kind is point or none and no case, nature or filter criterion
        /// is given, since those criteria cannot apply to them. Example: factor 1.35 turns a line
        /// load running from 2 to 3 into one from 2.7 to 4.05.
        /// </summary>
        public string ScaleLoads(ElementFilter filter, double factor, string kind, string caseName, LoadNature? nature)
        {
            if (double.IsNaN(factor)) return Local.ScaleLoads_InvalidFactor;
            kind = (kind ?? string.Empty).Trim().ToLowerInvariant();

            int scaled = 0;
            if (kind != Local.LoadKind_Point)
            {
                foreach (var e in Elements.Where(filter.Matches))
                {
                    for (int i = 0; i < e.Loads.Count; i++)
                    {
                        var load = e.Loads[i];
                        if (!KindMatches(kind, load) || !CaseMatches(load, caseName, nature)) continue;
                        var result = Scaled(load, factor);
                        // Scaled returns the same object for types it does not handle, so
                        // reference equality tells whether anything was scaled.
                        if (!ReferenceEquals(result, load))
                        {
                            e.Loads[i] = result;
                            scaled++;
                        }
                    }
                }
            }

            int pointScaled = 0;
            bool scalePoints = (kind == Local.LoadKind_Point || kind == Local.NoText)
                               && string.IsNullOrEmpty(caseName) && !nature.HasValue && !filter.Any
                               && Loads.Count > 0;
            if (scalePoints) pointScaled = Loads.Count;

            if (scaled == 0 && pointScaled == 0) return Local.Loads_NoMatch + DescribeLoadCases();

            // The point-load rebuild runs only after the no-match check, so a call that matches
            // nothing leaves the model unchanged.
            if (scalePoints)
                LoadFrom(CloneWith(mapPointLoad: l => new PointLoad(l.Id, l.Node, l.Force * factor, l.Moment * factor)));

            return string.Format(Local.ScaleLoads_Scaled, scaled)
                + (pointScaled > 0 ? string.Format(Local.ScaleLoads_PointScaled, pointScaled) : Local.NoText)
                + Local.ScaleLoads_ByFactor + factor.ToString(Local.NumberFormat, CultureInfo.InvariantCulture)
                + Local.SentenceEnd;
        }

        /// <summary>
        /// An empty kind matches any load, and the line and area kinds match their load types. Any
        /// other kind matches no element load.
        /// </summary>
        private static bool KindMatches(string kind, Load load)
        {
            if (kind == Local.NoText) return true;
            if (kind == Local.LoadKind_Line && load is LineLoad) return true;
            return kind == Local.LoadKind_Area && IsAreaLoad(load);
        }

        /// <summary>
        /// The name and the nature each restrict only when given; the name comparison ignores case.
        /// </summary>
        private static bool CaseMatches(Load load, string caseName, LoadNature? nature)
        {
            if (string.IsNullOrEmpty(caseName) || string.Equals(load.Case.Name, caseName, StringComparison.OrdinalIgnoreCase))
                return !nature.HasValue || load.Case.Nature == nature.Value;
            return false;
        }

        /// <summary>
        /// Builds a new load with the same case and geometry, with only the magnitudes multiplied.
        /// Load types not listed come back as the same instance.
        /// </summary>
        private static Load Scaled(Load load, double factor)
        {
            switch (load)
            {
                case LineLoad line:
                    return new LineLoad(line.Case, line.ForcePerLengthStart * factor, line.ForcePerLengthEnd * factor,
                                        line.StartPosition, line.EndPosition, line.Axes)
                    {
                        DisplayDivisions = line.DisplayDivisions
                    };
                case AreaVectorLoad vector:
                    return new AreaVectorLoad(vector.Case, vector.ForcePerArea * factor);
                case AreaPressureLoad pressure:
                    return new AreaPressureLoad(pressure.Case, pressure.Pressure * factor);
                case AddedMassLoad mass:
                    return new AddedMassLoad(mass.Case, mass.Value * factor, mass.Distribution, mass.Direction);
                case LoadPatch patch:
                    return new LoadPatch(patch.Case, patch.ForcePerArea * factor, patch.Distribution);
                default:
                    return load;
            }
        }

        #endregion

        #region Descriptions

        /// <summary>
        /// Levels are distinct and sorted, and elements without a level are left out. The issue
        /// count comes from Validate.
        /// </summary>
        public string Describe()
        {
            int lineCount = LineElements.Count();
            int areaCount = AreaElements.Count();
            var levels = Elements.Select(e => LevelOf(e)).Where(l => l != null).Distinct().OrderBy(l => l).ToList();
            var categories = Elements.SelectMany(e => CategoriesOf(e)).Distinct().OrderBy(c => c).ToList();
            string mats = string.Join(Local.ListSeparator, Materials.Select(m => string.Format(Local.MaterialTypeFormat, m.Name, m.Type)));
            string secs = string.Join(Local.ListSeparator, Properties.Select(p =>
                p.Name + Local.SectionDetailOpen + KindOf(p) + Local.ListSeparator + (p.Material?.Name ?? Local.NoMaterial) + Local.SectionDetailClose));
            int issues = Validate().Count;

            return string.Format(Local.Describe_Header, Name, Nodes.Count, lineCount, areaCount)
                + string.Format(Local.Describe_Counts, Solids.Count, Supports.Count, Loads.Count)
                + Local.Describe_Materials + (mats.Length > 0 ? mats : Local.NoneText)
                + Local.Describe_Sections + (secs.Length > 0 ? secs : Local.NoneText)
                + Local.Describe_Levels + (levels.Count > 0 ? string.Join(Local.ListSeparator, levels) : Local.Describe_NoLevels)
                + Local.Describe_Categories + (categories.Count > 0 ? string.Join(Local.ListSeparator, categories) : Local.Describe_NoCategories)
                + Local.LineSeparator
                + string.Format(Local.Describe_Issues, issues);
        }

        /// <summary>
        /// Elements without a level fall under Local.NoLevel. For each level it counts beams
        /// (cables included) and shells, so links appear in neither count.
        /// </summary>
        public string DescribeLevels()
        {
            var lines = Elements.GroupBy(e => LevelOf(e) ?? Local.NoLevel)
                                .OrderBy(g => g.Key)
                                .Select(g => string.Format(Local.LevelSummaryFormat, g.Key,
                                    g.Count(e => e.Type == ElementType.Beam),
                                    g.Count(e => e.Type == ElementType.Shell)))
                                .ToList();
            if (lines.Count <= 0) return Local.DescribeLevels_None;
            return string.Join(Local.LineSeparator, lines);
        }

        public string DescribeLevel(string level)
        {
            // Level names are compared ignoring case, and a null level never matches a non-blank
            // name.
            if (string.IsNullOrWhiteSpace(level)) return Local.DescribeLevel_NoName;

            var onLevel = Elements.Where(e => SameText(LevelOf(e), level)).ToList();
            if (onLevel.Count == 0)
                return Local.DescribeLevel_NotFound + level + Local.DescribeLevel_Available
                    + string.Join(Local.ListSeparator, Elements.Select(e => LevelOf(e)).Where(l => l != null).Distinct());

            var beams = onLevel.OfType<BeamElement>().ToList();
            var shells = onLevel.OfType<ShellElement>().ToList();
            double length = beams.Sum(b => b.Length);
            var sections = onLevel.GroupBy(e => e.Property?.Name ?? Local.NoneText)
                                  .Select(g => string.Format(Local.KeyCountFormat, g.Key, g.Count()))
                                  .ToList();
            var mats = onLevel.Select(e => e.Property?.Material?.Name ?? Local.NoneText).Distinct().ToList();
            int loadCount = onLevel.Sum(e => e.Loads.Count);

            return string.Format(Local.DescribeLevel_Beams, level, beams.Count, length.ToString(Local.NumberFormat, CultureInfo.InvariantCulture))
                + string.Format(Local.DescribeLevel_Shells, shells.Count, string.Join(Local.ListSeparator, sections))
                + string.Format(Local.DescribeLevel_MaterialsLoads, string.Join(Local.ListSeparator, mats), loadCount);
        }

        /// <summary>
        /// Lists the levels, sections, materials and categories present, so a message can show
        /// values that would match.
        /// </summary>
        public string FilterHints()
        {
            var levels = Elements.Select(e => LevelOf(e)).Where(l => !string.IsNullOrEmpty(l)).Distinct().OrderBy(l => l).ToList();
            var categories = Elements.SelectMany(e => CategoriesOf(e)).Distinct().OrderBy(c => c).ToList();

            return Local.FilterHints_Levels + (levels.Count > 0 ? string.Join(Local.ListSeparator, levels) : Local.NoneText)
                + Local.FilterHints_Sections + string.Join(Local.ListSeparator, Properties.Select(p => p.Name))
                + Local.FilterHints_Materials + string.Join(Local.ListSeparator, Materials.Select(m => string.Format(Local.MaterialTypeFormat, m.Name, m.Type)))
                + Local.FilterHints_Categories + (categories.Count > 0 ? string.Join(Local.ListSeparator, categories) : Local.NoneText);
        }

        /// <summary>
        /// The first LevelProperties entry decides the level; the result is null when the element
        /// has none.
        /// </summary>
        internal static string LevelOf(Element e)
        {
            return e.Properties.OfType<LevelProperties>().FirstOrDefault()?.Level;
        }

        internal static bool MatchesLevel(string level, string wanted) => SameText(level, wanted);

        /// <summary>
        /// Lazily concatenates the categories of every CategoriesProperties entry.
        /// </summary>
        internal static IEnumerable<string> CategoriesOf(Element e)
        {
            return e.Properties.OfType<CategoriesProperties>().SelectMany(c => c.Categories);
        }

        /// <summary>
        /// Treats null as empty and ignores case, so SameText(null, "") is true.
        /// </summary>
        internal static bool SameText(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        private static string KindOf(SectionProperty property)
        {
            return property is ShellSectionProperty ? Local.KindShell : Local.KindBeam;
        }

        private static string FormatLength(double value)
        {
            return value.ToString(Local.LengthFormat, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Generators

        /// <summary>
        /// Expects p1 ≠ p2 and panels ≥ 1. The up direction is the part of +Z perpendicular to the
        /// chord, or of +X when the chord is within about 8° of vertical (|axis.Z| &gt; 0.99); down
        /// flips it. For a chord along +X, Cross(+X, Cross(+Z, +X)) = Cross(+X, +Y) = +Z, so the
        /// second chord sits depth above the first.
        /// </summary>
        public string BuildTruss(Vector3 p1, Vector3 p2, double depth, int panels, string type, bool down, BeamSectionProperty sec, string level)
        {
            double length = Vector3.Distance(p1, p2);
            var axis = (p2 - p1) * (1.0 / length);
            var reference = Math.Abs(axis.Z) > 0.99 ? new Vector3(1, 0, 0) : new Vector3(0, 0, 1);
            var up = Vector3.Cross(axis, Vector3.Cross(reference, axis));
            double upLength = up.Length;
            up = upLength < 1e-09 ? new Vector3(0, 0, 1) : up * (1.0 / upLength);
            if (down) up = up * -1.0;

            int members = 0;
            for (int i = 0; i < panels; i++)
            {
                AddBeam(Chord(i), Chord(i + 1), sec, level, Local.Tag_Chord);
                members++;
                AddBeam(OffsetChord(i), OffsetChord(i + 1), sec, level, Local.Tag_Chord);
                members++;
            }

            // Pratt, Howe, Vierendeel and cross bracing get a vertical at every station; other
            // types get verticals only at both ends.
            bool allVerticals = type == Local.TrussType_Pratt || type == Local.TrussType_Howe ||
                                type == Local.TrussType_Vierendeel || type == Local.Brace_Cross;
            for (int i = 0; i <= panels; i++)
            {
                if (allVerticals || i == 0 || i == panels)
                {
                    AddBeam(Chord(i), OffsetChord(i), sec, level, Local.Tag_Web);
                    members++;
                }
            }

            if (type != Local.TrussType_Vierendeel)
            {
                // Warren adds one diagonal per panel plus a closing diagonal the opposite way in
                // the last panel. Howe slopes its diagonals the other way, cross bracing adds
                // both, and Vierendeel adds none. Any other type, Pratt included, uses the
                // diagonal from OffsetChord(i) to Chord(i+1). Example with 4 panels: Pratt gives 8
                // chords, 5 verticals and 4 diagonals, 17 members; Warren gives 8 + 2 + 5 = 15.
                for (int i = 0; i < panels; i++)
                {
                    if (type == Local.TrussType_Warren)
                    {
                        AddBeam(OffsetChord(i), Chord(i + 1), sec, level, Local.Tag_Web);
                        members++;
                        if (i == panels - 1)
                        {
                            AddBeam(Chord(i), OffsetChord(i + 1), sec, level, Local.Tag_Web);
                            members++;
                        }
                    }
                    else if (type == Local.TrussType_Howe)
                    {
                        AddBeam(Chord(i), OffsetChord(i + 1), sec, level, Local.Tag_Web);
                        members++;
                    }
                    else if (type == Local.Brace_Cross)
                    {
                        AddBeam(OffsetChord(i), Chord(i + 1), sec, level, Local.Tag_Web);
                        AddBeam(Chord(i), OffsetChord(i + 1), sec, level, Local.Tag_Web);
                        members += 2;
                    }
                    else
                    {
                        AddBeam(OffsetChord(i), Chord(i + 1), sec, level, Local.Tag_Web);
                        members++;
                    }
                }
            }

            return string.Format(Local.BuildTruss_Summary, type, FormatLength(length), panels, FormatLength(depth), members);

            // Chord(i) is station i of panels equal steps from p1; OffsetChord shifts it by depth
            // along up.
            Vector3 Chord(int i) => p1 + axis * (length * i / panels);
            Vector3 OffsetChord(int i) => Chord(i) + up * depth;
        }

        /// <summary>
        /// Builds bays + 1 plane frames spaced bay apart along +Y. Each frame has two columns with
        /// fixed supports at their bases, and either two rafters meeting at a mid-span ridge (rise
        /// &gt; 0) or one flat rafter. Eave beams with the rafter section then join the column tops
        /// of neighbouring frames. Example: bays 2 with a rise gives 3 frames, 6 columns, 6
        /// rafters, 4 eave beams and 6 supports.
        /// </summary>
        public string BuildPortalFrames(Vector3 origin, double span, double height, double rise, int bays, double bay,
                                        BeamSectionProperty col, BeamSectionProperty raf)
        {
            int columns = 0;
            int rafters = 0;
            int eaves = 0;
            for (int i = 0; i <= bays; i++)
            {
                double y = origin.Y + i * bay;
                var baseA = new Vector3(origin.X, y, origin.Z);
                var baseB = new Vector3(origin.X + span, y, origin.Z);
                var topA = new Vector3(baseA.X, y, origin.Z + height);
                var topB = new Vector3(baseB.X, y, origin.Z + height);

                AddBeam(baseA, topA, col, null, Local.Tag_Column);
                columns++;
                AddBeam(baseB, topB, col, null, Local.Tag_Column);
                columns++;
                AddSupportAt(baseA, true);
                AddSupportAt(baseB, true);

                if (rise > 0)
                {
                    var ridge = new Vector3(origin.X + span / 2, y, origin.Z + height + rise);
                    AddBeam(topA, ridge, raf, null, Local.Tag_Rafter);
                    AddBeam(ridge, topB, raf, null, Local.Tag_Rafter);
                    rafters += 2;
                }
                else
                {
                    AddBeam(topA, topB, raf, null, Local.Tag_Rafter);
                    rafters++;
                }
            }

            for (int i = 0; i < bays; i++)
            {
                double y0 = origin.Y + i * bay;
                double y1 = origin.Y + (i + 1) * bay;
                double z = origin.Z + height;
                AddBeam(new Vector3(origin.X, y0, z), new Vector3(origin.X, y1, z), raf, null, Local.Tag_EaveBeam);
                AddBeam(new Vector3(origin.X + span, y0, z), new Vector3(origin.X + span, y1, z), raf, null, Local.Tag_EaveBeam);
                eaves += 2;
            }

            return string.Format(Local.BuildPortalFrames_Summary, bays + 1, FormatLength(span), FormatLength(height))
                + (rise > 0 ? Local.ListSeparator + FormatLength(rise) + Local.BuildPortalFrames_RiseSuffix : Local.BuildPortalFrames_Flat)
                + string.Format(Local.BuildPortalFrames_Counts, columns, rafters, eaves, (bays + 1) * 2);
        }

        /// <summary>
        /// Places seg + 1 points from p1 to p2, raised along the same up direction as BuildTruss.
        /// The circular radius is that of the circle through both ends and the crown. Span 10 and
        /// rise 2 give R = 1 + 100/16 = 7.25, so h is 7.25 − 5.25 = 2 at mid-span and sqrt(7.25² −
        /// 5²) − 5.25 = 0 at each end. The parabola 4·rise·t·(1−t) also gives rise at t = 0.5 and 0
        /// at the ends.
        /// </summary>
        public string BuildArch(Vector3 p1, Vector3 p2, double rise, int seg, string shape, BeamSectionProperty sec, string level, bool supportEnds)
        {
            double span = Vector3.Distance(p1, p2);
            var axis = (p2 - p1) * (1.0 / span);
            var reference = Math.Abs(axis.Z) > 0.99 ? new Vector3(1, 0, 0) : new Vector3(0, 0, 1);
            var up = Vector3.Cross(axis, Vector3.Cross(reference, axis));
            double upLength = up.Length;
            up = upLength < 1e-09 ? new Vector3(0, 0, 1) : up * (1.0 / upLength);
            double radius = shape == Local.ArchShape_Circular ? rise / 2 + span * span / (8 * rise) : 0;

            var points = new List<Vector3>();
            for (int i = 0; i <= seg; i++)
                points.Add(Point((double)i / seg));
            int members = AddChain(points, sec, level, Local.Tag_Arch, false);

            // Both ends are at h = 0, so the pinned supports land on the arch's end nodes.
            if (supportEnds)
            {
                AddSupportAt(p1, false);
                AddSupportAt(p2, false);
            }

            return string.Format(Local.BuildArch_Summary, shape, FormatLength(span), FormatLength(rise), members)
                + (supportEnds ? Local.BuildArch_SupportedSuffix : Local.SentenceEnd);

            Vector3 Point(double t)
            {
                double x = span * t;
                double h;
                if (shape == Local.ArchShape_Parabolic)
                {
                    h = 4 * rise * t * (1 - t);
                }
                else
                {
                    double u = x - span / 2;
                    h = Math.Sqrt(Math.Max(0, radius * radius - u * u)) - (radius - rise);
                }
                return p1 + axis * x + up * h;
            }
        }

        /// <summary>
        /// Lays an nx by ny grid at height o.Z + z, with (ny + 1)·nx beams along X and (nx + 1)·ny
        /// along Y. Example: nx 2, ny 3 gives 8 + 9 = 17 members.
        /// </summary>
        public string BuildBeamGrid(Vector3 o, double lx, double ly, double z, int nx, int ny, BeamSectionProperty sec, string level)
        {
            double stepX = lx / nx;
            double stepY = ly / ny;
            int members = 0;
            for (int j = 0; j <= ny; j++)
                for (int i = 0; i < nx; i++)
                {
                    AddBeam(new Vector3(o.X + i * stepX, o.Y + j * stepY, o.Z + z),
                            new Vector3(o.X + (i + 1) * stepX, o.Y + j * stepY, o.Z + z), sec, level, Local.Tag_GridBeam);
                    members++;
                }
            for (int i = 0; i <= nx; i++)
                for (int j = 0; j < ny; j++)
                {
                    AddBeam(new Vector3(o.X + i * stepX, o.Y + j * stepY, o.Z + z),
                            new Vector3(o.X + i * stepX, o.Y + (j + 1) * stepY, o.Z + z), sec, level, Local.Tag_GridBeam);
                    members++;
                }
            return string.Format(Local.BuildBeamGrid_Summary, nx, ny, FormatLength(lx), FormatLength(ly), members);
        }

        /// <summary>
        /// Corner i takes sx when bit 0 is set, sy for bit 1 and sz for bit 2, so corner 5 (binary
        /// 101) is (o.X + sx, o.Y, o.Z + sz). The edge list forms the bottom loop 0-1-3-2, the top
        /// loop 4-5-7-6 and four verticals, 12 beams in all. Corners 0 to 3 are the bottom ones
        /// that get fixed supports.
        /// </summary>
        public string BuildBoxFrame(Vector3 o, double sx, double sy, double sz, BeamSectionProperty sec, bool supportBase)
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = new Vector3(o.X + ((i & 1) == 0 ? 0 : sx), o.Y + ((i & 2) == 0 ? 0 : sy), o.Z + ((i & 4) == 0 ? 0 : sz));

            var edges = new[] { (0, 1), (1, 3), (3, 2), (2, 0), (4, 5), (5, 7), (7, 6), (6, 4), (0, 4), (1, 5), (2, 6), (3, 7) };
            foreach (var (from, to) in edges)
                AddBeam(corners[from], corners[to], sec, null, Local.Tag_Frame);

            if (supportBase)
                for (int i = 0; i < 4; i++)
                    AddSupportAt(corners[i], true);

            return Local.BuildBoxFrame_Prefix + FormatLength(sx) + Local.DimensionSeparator + FormatLength(sy)
                + Local.DimensionSeparator + FormatLength(sz) + Local.BuildBoxFrame_Suffix;
        }

        /// <summary>
        /// Builds rings + 1 horizontal polygons of seg points. Their radius runs linearly from rBot
        /// at o.Z to rTop at o.Z + h, and verticals join them. It then adds one diagonal per cell
        /// for the diagonal brace, two for cross, and optional quad panels. Pinned supports go on
        /// the bottom ring.
        /// </summary>
        public string BuildTube(Vector3 o, double rBot, double rTop, double h, int seg, int rings, string brace,
                                BeamSectionProperty sec, ShellSectionProperty pan, bool supportBase, string label)
        {
            bool withPanels = pan != null;
            int members = 0;
            int panelCount = 0;

            for (int ring = 0; ring <= rings; ring++)
                for (int k = 0; k < seg; k++)
                {
                    var a = P(ring, k);
                    var b = P(ring, (k + 1) % seg);
                    // On a zero-radius ring, such as rTop 0, every point is the centre, so those
                    // ring segments are skipped and not counted.
                    if (a.X == b.X && a.Y == b.Y) continue;
                    AddBeam(a, b, sec, null, Local.Tag_Ring);
                    members++;
                }

            for (int ring = 0; ring < rings; ring++)
                for (int k = 0; k < seg; k++)
                {
                    AddBeam(P(ring, k), P(ring + 1, k), sec, null, Local.Tag_Vertical);
                    members++;
                    if (brace == Local.Brace_Cross || brace == Local.Brace_Diagonal)
                    {
                        AddBeam(P(ring, k), P(ring + 1, (k + 1) % seg), sec, null, Local.Tag_Brace);
                        members++;
                    }
                    if (brace == Local.Brace_Cross)
                    {
                        AddBeam(P(ring, (k + 1) % seg), P(ring + 1, k), sec, null, Local.Tag_Brace);
                        members++;
                    }
                    if (withPanels)
                    {
                        AddShell(new[] { P(ring, k), P(ring, (k + 1) % seg), P(ring + 1, (k + 1) % seg), P(ring + 1, k) }, pan, null, Local.Tag_Panel);
                        panelCount++;
                    }
                }

            if (supportBase)
                for (int k = 0; k < seg; k++)
                    AddSupportAt(P(0, k), false);

            return Local.BuildTube_Prefix + label + Local.BuildTube_Radius
                + (rTop == rBot ? FormatLength(rBot) : FormatLength(rBot) + Local.BuildTube_RadiusTo + FormatLength(rTop))
                + Local.ListSeparator + string.Format(Local.BuildTube_Counts, FormatLength(h), seg, rings, members)
                + (withPanels ? string.Format(Local.PanelsCount, panelCount) : Local.SentenceEnd);

            Vector3 P(int ringIndex, int k)
            {
                // Example: seg 4 and k 1 give angle π/2, so the point lies radius away from the
                // axis along +Y.
                double t = (double)ringIndex / rings;
                double radius = rBot + (rTop - rBot) * t;
                double angle = 2 * Math.PI * k / seg;
                return new Vector3(o.X + radius * Math.Cos(angle), o.Y + radius * Math.Sin(angle), o.Z + h * t);
            }
        }

        /// <summary>
        /// Point (ring, k) sits on a sphere of radius R centred at o, at polar angle
        /// sweepRad·ring/rings measured from the top. Ring 0 is therefore the apex, and ring rings
        /// is the base where supports go. sweepRad π/2 gives a hemisphere whose base lies at o.Z.
        /// sweepDeg is used only in the message.
        /// </summary>
        public string BuildDome(Vector3 o, double R, double sweepRad, int rings, int seg, BeamSectionProperty sec,
                                ShellSectionProperty pan, bool supportBase, double sweepDeg)
        {
            bool withPanels = pan != null;
            int members = 0;
            int panelCount = 0;

            // Ring 0 collapses to the apex, so ring beams start at ring 1.
            for (int ring = 1; ring <= rings; ring++)
                for (int k = 0; k < seg; k++)
                {
                    AddBeam(P(ring, k), P(ring, (k + 1) % seg), sec, null, Local.Tag_Ring);
                    members++;
                }

            for (int ring = 0; ring < rings; ring++)
                for (int k = 0; k < seg; k++)
                {
                    AddBeam(P(ring, k), P(ring + 1, k), sec, null, Local.Tag_Meridian);
                    members++;
                    if (withPanels)
                    {
                        // Panels in the first row have both upper corners at the apex. AddShell
                        // merges those corners, leaving three distinct nodes, so these panels
                        // become four-node shells with the apex repeated.
                        AddShell(new[] { P(ring, k), P(ring, (k + 1) % seg), P(ring + 1, (k + 1) % seg), P(ring + 1, k) }, pan, null, Local.Tag_Panel);
                        panelCount++;
                    }
                }

            if (supportBase)
                for (int k = 0; k < seg; k++)
                    AddSupportAt(P(rings, k), false);

            return string.Format(Local.BuildDome_Summary, FormatLength(R), sweepDeg)
                + string.Format(Local.BuildDome_Counts, seg, rings, members)
                + (withPanels ? string.Format(Local.PanelsCount, panelCount) : Local.SentenceEnd);

            Vector3 P(int ringIndex, int k)
            {
                double phi = sweepRad * ringIndex / rings;
                double theta = 2 * Math.PI * k / seg;
                double radius = R * Math.Sin(phi);
                double z = R * Math.Cos(phi);
                return new Vector3(o.X + radius * Math.Cos(theta), o.Y + radius * Math.Sin(theta), o.Z + z);
            }
        }

        /// <summary>
        /// Base vertices sit on a circle of radius R rotated by π/sides, so a square base has
        /// vertices at 45°, 135° and so on, with edges parallel to the axes. Each side adds a base
        /// edge and an edge to the apex, 2·sides members in all, with fixed supports at the base
        /// vertices when asked.
        /// </summary>
        public string BuildPyramid(Vector3 o, double R, double h, int sides, BeamSectionProperty sec, bool supportBase)
        {
            var apex = new Vector3(o.X, o.Y, o.Z + h);
            int members = 0;
            for (int i = 0; i < sides; i++)
            {
                AddBeam(Base(i), Base((i + 1) % sides), sec, null, Local.Tag_BaseEdge);
                members++;
                AddBeam(Base(i), apex, sec, null, Local.Tag_PyramidEdge);
                members++;
            }

            if (supportBase)
                for (int i = 0; i < sides; i++)
                    AddSupportAt(Base(i), true);

            return string.Format(Local.BuildPyramid_Summary, sides, FormatLength(R), FormatLength(h), members);

            Vector3 Base(int i)
            {
                double angle = 2 * Math.PI * i / sides + Math.PI / sides;
                return new Vector3(o.X + R * Math.Cos(angle), o.Y + R * Math.Sin(angle), o.Z);
            }
        }

        /// <summary>
        /// The vault runs along +Y for length, and each cross section is an arc of radius R
        /// spanning sweepRad, centred on the vertical. Only the arc segments count as ribs;
        /// longitudinal members are added but not counted. Pinned supports go along both springing
        /// lines.
        /// </summary>
        public string BuildBarrelVault(Vector3 o, double length, double R, double sweepRad, int along, int around,
                                       BeamSectionProperty rib, ShellSectionProperty pan, bool supportEdges)
        {
            bool withPanels = pan != null;
            int ribs = 0;
            int panelCount = 0;

            for (int i = 0; i <= along; i++)
                for (int j = 0; j < around; j++)
                {
                    AddBeam(P(i, j), P(i, j + 1), rib, null, Local.Tag_Arch);
                    ribs++;
                }

            for (int i = 0; i < along; i++)
                for (int j = 0; j <= around; j++)
                    AddBeam(P(i, j), P(i + 1, j), rib, null, Local.Tag_Longitudinal);

            if (withPanels)
                for (int i = 0; i < along; i++)
                    for (int j = 0; j < around; j++)
                    {
                        AddShell(new[] { P(i, j), P(i, j + 1), P(i + 1, j + 1), P(i + 1, j) }, pan, null, Local.Tag_VaultPanel);
                        panelCount++;
                    }

            if (supportEdges)
                for (int i = 0; i <= along; i++)
                {
                    AddSupportAt(P(i, 0), false);
                    AddSupportAt(P(i, around), false);
                }

            return string.Format(Local.BuildBarrelVault_Summary, FormatLength(length), FormatLength(R), around, along)
                + (withPanels ? string.Format(Local.BuildBarrelVault_PanelsAndRibs, panelCount, ribs)
                              : string.Format(Local.BuildBarrelVault_Ribs, ribs));

            Vector3 P(int i, int j)
            {
                double y = o.Y + length * i / along;
                double angle = -sweepRad / 2 + sweepRad * j / around;
                // Subtracting R·cos(sweep/2) puts both edges (angle ±sweep/2) at o.Z. The crown
                // then sits at R·(1 − cos(sweep/2)); for R 10 and sweep π/2 that is about 2.93.
                return new Vector3(o.X + R * Math.Sin(angle), y, o.Z + R * Math.Cos(angle) - R * Math.Cos(sweepRad / 2));
            }
        }

        /// <summary>
        /// Joins consecutive points, then adds a closing segment from the last point to the first
        /// when closed and there are more than two points. n points give n − 1 members, or n when
        /// closed.
        /// </summary>
        public int AddChain(IReadOnlyList<Vector3> pts, BeamSectionProperty sec, string level, string tag, bool closed)
        {
            int members = 0;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                AddBeam(pts[i], pts[i + 1], sec, level, tag);
                members++;
            }
            if (closed && pts.Count > 2)
            {
                AddBeam(pts[pts.Count - 1], pts[0], sec, level, tag);
                members++;
            }
            return members;
        }

        /// <summary>
        /// Uses div + 1 points from a0 to a1 inclusive. The chain is closed when the sweep is a
        /// full turn within 1e-06.
        /// </summary>
        public int BuildArc(Vector3 center, double R, double a0, double a1, int div, string plane, BeamSectionProperty sec, string level, string tag)
        {
            var points = new List<Vector3>();
            for (int i = 0; i <= div; i++)
                points.Add(EllipsePoint(center, R, R, a0 + (a1 - a0) * i / div, plane));
            bool closed = Math.Abs(Math.Abs(a1 - a0) - 2 * Math.PI) < 1e-06;
            return AddChain(points, sec, level, tag, closed);
        }

        /// <summary>
        /// Takes div points around the full turn without repeating the start, and always closes the
        /// chain, giving div members.
        /// </summary>
        public int BuildEllipse(Vector3 center, double ra, double rb, int div, string plane, BeamSectionProperty sec, string level, string tag)
        {
            var points = new List<Vector3>();
            for (int i = 0; i < div; i++)
                points.Add(EllipsePoint(center, ra, rb, 2 * Math.PI * i / div, plane));
            return AddChain(points, sec, level, tag, true);
        }

        /// <summary>
        /// plane selects XZ or YZ through the Local constants. Any other value draws in the XY
        /// plane at center.Z.
        /// </summary>
        private static Vector3 EllipsePoint(Vector3 center, double ra, double rb, double angle, string plane)
        {
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            if (plane == Local.Plane_XZ)
                return new Vector3(center.X + ra * cos, center.Y, center.Z + rb * sin);
            if (plane == Local.Plane_YZ)
                return new Vector3(center.X, center.Y + ra * cos, center.Z + rb * sin);
            return new Vector3(center.X + ra * cos, center.Y + rb * sin, center.Z);
        }

        /// <summary>
        /// Builds a spoke-wheel roof over an elliptical plan. Radial lines, one per bay, run from
        /// an outer ellipse with semi-axes aOut and bOut inward by width to an inner ellipse, each
        /// split into hangers + 1 divisions. Upper and lower cable layers share plan positions and
        /// differ in height; hangers join them, and so does a strut at the inner ring. The outer
        /// ring is a beam. Sections come from BeamSec with fixed names, so an existing section with
        /// the same name is reused.
        /// </summary>
        public string BuildCableRoof(Vector3 o, double aOut, double bOut, double width, int bays, int hangers, bool membrane,
                                     double cablePrestress, double membranePrestress, double ringHeight, double oculusRise,
                                     double incline, double inclineDir, double sag, bool supportBase,
                                     BeamSectionProperty ringSec, string material)
        {
            double aIn = aOut - width;
            double bIn = bOut - width;
            double baseZ = o.Z;
            double upperZ = baseZ + oculusRise;
            double lowerZ = upperZ - ringHeight;

            // Fixed square sizes of 600, 300, 120 and 80 go in the height and width slots. The
            // material name goes through FindMaterial, so an unknown name yields the default
            // material.
            var strutSec = BeamSec(Local.Section_Strut, 600, 600, material);
            var ringCableSec = BeamSec(Local.Section_TensionRing, 300, 300, material);
            var radialSec = BeamSec(Local.Section_RadialCable, 120, 120, material);
            var hangerSec = BeamSec(Local.Section_Hanger, 80, 80, material);
            var membraneSec = membrane ? ShellSec(Local.Section_Membrane, 5, ShellType.Membrane) : null;

            // Example: bays 12 and hangers 3 give divisions 4, so 96 radial cables, 36 hangers, 24
            // ring cables, 12 struts and 12 outer ring beams.
            int divisions = hangers + 1;
            int outerRings = 0;
            int struts = 0;
            int ringCables = 0;
            int radials = 0;
            int hangerCount = 0;
            int panels = 0;
            int supportCount = 0;

            for (int k = 0; k < bays; k++)
            {
                int next = (k + 1) % bays;
                AddBeam(Upper(k, 0), Upper(next, 0), ringSec, null, Local.Tag_OuterRing);
                outerRings++;
                AddCable(Upper(k, divisions), Upper(next, divisions), ringCableSec, null, Local.Tag_UpperTensionRing);
                ringCables++;
                AddCable(Lower(k, divisions), Lower(next, divisions), ringCableSec, null, Local.Tag_LowerTensionRing);
                ringCables++;
                AddBeam(Upper(k, divisions), Lower(k, divisions), strutSec, null, Local.Tag_Strut);
                struts++;

                for (int j = 0; j < divisions; j++)
                {
                    AddCable(Upper(k, j), Upper(k, j + 1), radialSec, null, Local.Tag_UpperRadial);
                    radials++;
                    AddCable(Lower(k, j), Lower(k, j + 1), radialSec, null, Local.Tag_LowerRadial);
                    radials++;
                }

                // Hangers skip j = 0, where the two layers meet at the outer ring, and j =
                // divisions, where the strut stands.
                for (int j = 1; j < divisions; j++)
                {
                    AddCable(Upper(k, j), Lower(k, j), hangerSec, null, Local.Tag_Hanger);
                    hangerCount++;
                }

                if (membrane)
                {
                    for (int j = 0; j < divisions; j++)
                    {
                        AddShell(new[] { Upper(k, j), Upper(next, j), Upper(next, j + 1), Upper(k, j + 1) }, membraneSec, null, Local.Section_Membrane);
                        panels++;
                    }
                }

                if (supportBase)
                {
                    // Lower(k, 0) coincides with Upper(k, 0), so each support lands on the shared
                    // outer ring node.
                    AddSupportAt(Lower(k, 0), false);
                    supportCount++;
                }
            }

            // Prestress goes to every cable in the model whose name is one of these tags,
            // including cables with those names added by earlier calls.
            var cableTags = new HashSet<string>
            {
                Local.Tag_UpperRadial, Local.Tag_LowerRadial, Local.Tag_Hanger, Local.Tag_UpperTensionRing, Local.Tag_LowerTensionRing
            };
            // Only a positive prestress is written; zero or negative leaves the cables as they
            // are.
            if (cablePrestress > 0)
            {
                foreach (var beam in LineElements.OfType<BeamElement>())
                    if (beam.BeamType == BeamType.Cable && cableTags.Contains(beam.Name))
                        beam.PrestressForce = cablePrestress;
            }
            if (membrane && membranePrestress > 0)
            {
                foreach (var shell in AreaElements.OfType<ShellElement>())
                    if (shell.Name == Local.Section_Membrane)
                        shell.Prestress = MembranePrestress.Isotropic(membranePrestress);
            }

            return Local.BuildCableRoof_Prefix + FormatLength(aOut * 2) + Local.DimensionSeparator + FormatLength(bOut * 2)
                + Local.BuildCableRoof_Width + FormatLength(width)
                + Local.BuildCableRoof_Rise + FormatLength(oculusRise) + Local.BuildCableRoof_RiseSuffix
                + string.Format(Local.BuildCableRoof_Counts, bays, hangers, outerRings, struts, ringCables)
                + string.Format(Local.BuildCableRoof_Cables, radials, hangerCount)
                + (membrane ? string.Format(Local.BuildCableRoof_Membrane, panels) : Local.NoText)
                + string.Format(Local.BuildCableRoof_Supports, supportCount);

            // Bays facing inclineDir lift their inner end by incline/2 and the opposite bays lower
            // it by incline/2, because Lift scales the tilt by t.
            double Tilt(int k)
            {
                double angle = 2 * Math.PI * k / bays;
                return 0.5 * incline * Math.Cos(angle - inclineDir);
            }

            // The sag term is zero at both ends of a radial line and largest at t = 0.5, where it
            // lowers the point by sag.
            double Lift(int k, double t) => Tilt(k) * t - sag * 4 * t * (1 - t);

            Vector3 Radial(int k)
            {
                double angle = 2 * Math.PI * k / bays;
                return new Vector3(Math.Cos(angle), Math.Sin(angle), 0);
            }

            // t runs from 0 at the outer ellipse to 1 at the inner one. The upper layer climbs
            // linearly to upperZ = baseZ + oculusRise at t = 1.
            Vector3 Upper(int k, int j)
            {
                double t = (double)j / divisions;
                var dir = Radial(k);
                double ra = aOut + (aIn - aOut) * t;
                double rb = bOut + (bIn - bOut) * t;
                return new Vector3(o.X + ra * dir.X, o.Y + rb * dir.Y, baseZ + (upperZ - baseZ) * t + Lift(k, t));
            }

            // Same as Upper except that it climbs to lowerZ = upperZ − ringHeight, so both layers
            // start at baseZ at t = 0.
            Vector3 Lower(int k, int j)
            {
                double t = (double)j / divisions;
                var dir = Radial(k);
                double ra = aOut + (aIn - aOut) * t;
                double rb = bOut + (bIn - bOut) * t;
                return new Vector3(o.X + ra * dir.X, o.Y + rb * dir.Y, baseZ + (lowerZ - baseZ) * t + Lift(k, t));
            }
        }

        /// <summary>
        /// Works from the global origin, with column lines at i·dx, j·dy for 0 ≤ i ≤ nx and 0 ≤ j ≤
        /// ny. Each line gets one column per floor, whose level name is Local.LevelPrefix plus the
        /// floor number, and a fixed support at z = 0. Each floor optionally gets beams both ways
        /// with top-centre justification, one slab per bay and four core walls. All pieces share
        /// nodes through NodeAt.
        /// </summary>
        public string GenerateBuilding(int floors, double h, int nx, int ny, double dx, double dy, bool slabs, bool beams, bool core)
        {
            var columnSec = BeamSec(Local.Section_Column, 400, 400);
            var beamSec = BeamSec(Local.Section_Beam, 500, 300);
            // Slab and core sections are made only when asked, both of type ShellKL, with 200 and
            // 250 in the thickness slot.
            var slabSec = slabs ? ShellSec(Local.Section_Slab, 200, ShellType.ShellKL) : null;
            var coreSec = core ? ShellSec(Local.Section_CoreWall, 250, ShellType.ShellKL) : null;

            int columns = 0;
            int beamCount = 0;
            int slabCount = 0;
            int walls = 0;
            int supportCount = 0;

            for (int i = 0; i <= nx; i++)
                for (int j = 0; j <= ny; j++)
                {
                    double x = i * dx;
                    double y = j * dy;
                    for (int floor = 1; floor <= floors; floor++)
                    {
                        AddBeam(new Vector3(x, y, (floor - 1) * h), new Vector3(x, y, floor * h), columnSec,
                                Local.LevelPrefix + floor.ToString(), Local.Tag_Column);
                        columns++;
                    }
                    AddSupportAt(new Vector3(x, y, 0), true);
                    supportCount++;
                }

            for (int floor = 1; floor <= floors; floor++)
            {
                double z = floor * h;
                string level = Local.LevelPrefix + floor.ToString();
                if (beams)
                {
                    for (int j = 0; j <= ny; j++)
                        for (int i = 0; i < nx; i++)
                        {
                            AddBeam(new Vector3(i * dx, j * dy, z), new Vector3((i + 1) * dx, j * dy, z), beamSec, level,
                                    Local.Tag_Beam, BeamJustification.TopCenter);
                            beamCount++;
                        }
                    for (int i = 0; i <= nx; i++)
                        for (int j = 0; j < ny; j++)
                        {
                            AddBeam(new Vector3(i * dx, j * dy, z), new Vector3(i * dx, (j + 1) * dy, z), beamSec, level,
                                    Local.Tag_Beam, BeamJustification.TopCenter);
                            beamCount++;
                        }
                }
                if (slabs)
                {
                    for (int i = 0; i < nx; i++)
                        for (int j = 0; j < ny; j++)
                        {
                            AddShell(new[]
                            {
                                new Vector3(i * dx, j * dy, z),
                                new Vector3((i + 1) * dx, j * dy, z),
                                new Vector3((i + 1) * dx, (j + 1) * dy, z),
                                new Vector3(i * dx, (j + 1) * dy, z)
                            }, slabSec, level, Local.Tag_Slab);
                            slabCount++;
                        }
                }
            }

            if (core)
            {
                // The core occupies the bay nearest the middle: nx 4 gives bay 2, and nx 3 gives
                // bay 1.
                int coreI = Math.Min(nx - 1, nx / 2);
                int coreJ = Math.Min(ny - 1, ny / 2);
                double x0 = coreI * dx;
                double x1 = (coreI + 1) * dx;
                double y0 = coreJ * dy;
                double y1 = (coreJ + 1) * dy;
                for (int floor = 1; floor <= floors; floor++)
                {
                    double z0 = (floor - 1) * h;
                    double z1 = floor * h;
                    string level = Local.LevelPrefix + floor.ToString();
                    AddCoreWall(x0, y0, x1, y0, z0, z1, coreSec, level);
                    AddCoreWall(x1, y1, x0, y1, z0, z1, coreSec, level);
                    AddCoreWall(x0, y1, x0, y0, z0, z1, coreSec, level);
                    AddCoreWall(x1, y0, x1, y1, z0, z1, coreSec, level);
                    walls += 4;
                }
            }

            return string.Format(Local.GenerateBuilding_Summary, floors, columns, beamCount, slabCount)
                + string.Format(Local.GenerateBuilding_Details, walls, supportCount, nx + 1, ny + 1, dx, dy, h);
        }

        /// <summary>
        /// One vertical quad from (x0, y0) to (x1, y1), between z0 and z1.
        /// </summary>
        private void AddCoreWall(double x0, double y0, double x1, double y1, double z0, double z1, ShellSectionProperty sec, string level)
        {
            AddShell(new[]
            {
                new Vector3(x0, y0, z0),
                new Vector3(x1, y1, z0),
                new Vector3(x1, y1, z1),
                new Vector3(x0, y0, z1)
            }, sec, level, Local.Tag_CoreWall);
        }

        /// <summary>
        /// Fills the closed three- and four-sided beam loops of the frame with shells: roof panels where every
        /// corner is a topmost node and the face is not steep, wall panels where the face is near vertical.
        /// </summary>
        public string AddCladding(string kind, double thicknessMm)
        {
            // Null or any unrecognised kind means all panels; a non-positive thickness becomes 150
            // mm.
            kind = (kind ?? Local.Cladding_All).Trim().ToLowerInvariant();
            if (kind != Local.Cladding_Roof && kind != Local.Cladding_Walls) kind = Local.Cladding_All;
            thicknessMm = thicknessMm > 0 ? thicknessMm : 150;

            var byId = Nodes.ToDictionary(n => n.Id);
            // Undirected adjacency built from beam elements only, cables included; shells and
            // links add no edges.
            var adjacency = new Dictionary<int, HashSet<int>>();
            foreach (var beam in LineElements.OfType<BeamElement>())
            {
                Link(beam.Start.Id, beam.End.Id);
                Link(beam.End.Id, beam.Start.Id);
            }
            if (adjacency.Count == 0) return Local.AddCladding_NoFrame;

            // Faces are keyed by sorted node ids, so an existing shell on the same nodes blocks a
            // duplicate whatever its corner order.
            var existing = new HashSet<string>(AreaElements.Select(e => FaceKey(e.Nodes.Select(n => n.Id))));
            var topNodes = TopNodeIds();
            var faces = FindFaces(adjacency);
            // The section name includes the thickness, so ShellSec reuses it on later calls with
            // the same thickness.
            var sec = ShellSec(string.Format(Local.AddCladding_SectionName, thicknessMm), thicknessMm, ShellType.ShellKL);

            int roofs = 0;
            int walls = 0;
            foreach (var face in faces)
            {
                if (existing.Contains(FaceKey(face))) continue;
                var pts = face.Select(id => byId[id].Position).ToList();
                if (!IsPlanarFace(pts)) continue;

                // |nz| ≥ 0.3 with every corner a top node makes a roof, and |nz| < 0.35 makes a
                // wall; the roof test comes first. A level floor bay under an upper storey has
                // nodes covered by the columns above, so it is neither and is skipped.
                double nz = Math.Abs(FaceNormal(pts).Z);
                bool isRoof = nz >= 0.3 && face.All(topNodes.Contains);
                bool isWall = nz < 0.35;
                string tag = isRoof ? Local.Tag_RoofPanel : isWall ? Local.Tag_WallPanel : null;
                if (tag == null) continue;
                if (kind == Local.Cladding_Roof && !isRoof) continue;
                if (kind == Local.Cladding_Walls && !isWall) continue;

                // Passing positions lets NodeAt return the existing frame nodes, so the panels
                // connect to the beams.
                AddShell(pts, sec, null, tag);
                existing.Add(FaceKey(face));
                if (isRoof) roofs++;
                else walls++;
            }

            if (roofs + walls == 0) return Local.AddCladding_NoneAdded;
            return string.Format(Local.AddCladding_Summary, roofs, walls, thicknessMm);

            void Link(int from, int to)
            {
                // Self-loops are ignored.
                if (from == to) return;
                if (!adjacency.TryGetValue(from, out var set))
                    adjacency[from] = set = new HashSet<int>();
                set.Add(to);
            }
        }

        /// <summary>Ids of the nodes with no other node straight above them.</summary>
        private HashSet<int> TopNodeIds()
        {
            // Seeding Aggregate with the first node needs at least one node, which AddCladding has
            // whenever the adjacency is not empty.
            var all = Nodes.ToList();
            var bounds = all.Aggregate((all[0].Position, all[0].Position), (acc, n) => (
                new Vector3(Math.Min(acc.Item1.X, n.Position.X), Math.Min(acc.Item1.Y, n.Position.Y), Math.Min(acc.Item1.Z, n.Position.Z)),
                new Vector3(Math.Max(acc.Item2.X, n.Position.X), Math.Max(acc.Item2.Y, n.Position.Y), Math.Max(acc.Item2.Z, n.Position.Z))));
            // The tolerance is 1e-4 of the bounding-box diagonal; a 50 m diagonal gives 0.005. A
            // node counts as covered when another node lies within that tolerance in X and Y and
            // sits higher by more than the tolerance.
            double tol = 0.0001 * Math.Max(1e-06, Vector3.Distance(bounds.Item1, bounds.Item2));

            var top = new HashSet<int>();
            foreach (var node in all)
            {
                bool covered = all.Any(other => other.Id != node.Id
                    && Math.Abs(other.Position.X - node.Position.X) < tol
                    && Math.Abs(other.Position.Y - node.Position.Y) < tol
                    && other.Position.Z > node.Position.Z + tol);
                if (!covered) top.Add(node.Id);
            }
            return top;
        }

        /// <summary>
        /// Walks each path a-b-c. A back-edge c-a gives a triangle, and a fourth node d linking
        /// back to a gives a quad, but only when neither diagonal a-c nor b-d is a beam, so a
        /// braced bay yields its two triangles instead. Each cycle is met from several starts and
        /// directions; the sorted key keeps the first one found, with corners in loop order.
        /// </summary>
        private static List<List<int>> FindFaces(Dictionary<int, HashSet<int>> adjacency)
        {
            var seen = new HashSet<string>();
            var faces = new List<List<int>>();
            foreach (int a in adjacency.Keys)
                foreach (int b in adjacency[a])
                    foreach (int c in adjacency[b])
                    {
                        if (c == a) continue;
                        if (adjacency[c].Contains(a))
                            AddFace(new List<int> { a, b, c });
                        foreach (int d in adjacency[c])
                            if (d != a && d != b && adjacency[d].Contains(a)
                                && !adjacency[a].Contains(c) && !adjacency[b].Contains(d))
                                AddFace(new List<int> { a, b, c, d });
                    }
            return faces;

            void AddFace(List<int> face)
            {
                if (seen.Add(FaceKey(face))) faces.Add(face);
            }
        }

        /// <summary>
        /// Order-insensitive key: ids 7, 3, 5 and 5, 7, 3 both give the same string.
        /// </summary>
        private static string FaceKey(IEnumerable<int> ids)
        {
            return string.Join(Local.KeySeparator, ids.OrderBy(i => i));
        }

        /// <summary>
        /// Rejects a first triangle whose cross-product length is below 1e-09 of the squared mean
        /// edge. Also rejects a quad whose fourth corner lies off that triangle's plane by more
        /// than 5 % of the mean of the first two edges. Example: edges of 4 and 4 allow 0.2, so a
        /// corner 0.3 off the plane is rejected.
        /// </summary>
        private static bool IsPlanarFace(List<Vector3> pts)
        {
            if (pts.Count < 3) return false;
            var normal = Vector3.Cross(pts[1] - pts[0], pts[2] - pts[0]);
            double area = normal.Length;
            double edge = (Vector3.Distance(pts[0], pts[1]) + Vector3.Distance(pts[1], pts[2])) * 0.5;
            if (area < 1e-09 * edge * edge) return false;
            if (pts.Count == 4 && Math.Abs(Vector3.Dot(normal * (1.0 / area), pts[3] - pts[0])) > 0.05 * Math.Max(1e-09, edge))
                return false;
            return true;
        }

        private static Vector3 FaceNormal(List<Vector3> pts)
        {
            // For quads, the cross product of the diagonals gives a normal that takes all four
            // corners into account. A near-zero result falls back to +Z.
            var normal = pts.Count == 4
                ? Vector3.Cross(pts[2] - pts[0], pts[3] - pts[1])
                : Vector3.Cross(pts[1] - pts[0], pts[2] - pts[0]);
            double length = normal.Length;
            return length < 1e-12 ? new Vector3(0, 0, 1) : normal * (1.0 / length);
        }

        /// <summary>
        /// Adds to existing when it is given and returns that same instance; otherwise it adds to a
        /// new model named Local.ImportedModelName. One beam section and one shell section, named
        /// after their dimensions, serve every input. Null outlines are skipped, and bare points
        /// only create nodes.
        /// </summary>
        public static StructuralModel FromGeometry(StructuralModel existing, IReadOnlyList<(Vector3, Vector3)> beams,
                                                   IReadOnlyList<IReadOnlyList<Vector3>> shells, IReadOnlyList<Vector3> points,
                                                   double beamDepthMm = 400, double beamWidthMm = 300, double shellThicknessMm = 200)
        {
            var model = existing ?? new StructuralModel(Local.ImportedModelName);
            if (beams != null && beams.Count > 0)
            {
                var sec = model.BeamSec(string.Format(Local.FromGeometry_BeamSection, beamDepthMm, beamWidthMm), beamDepthMm, beamWidthMm);
                foreach (var (start, end) in beams)
                    model.AddBeam(start, end, sec, null, Local.Tag_Beam);
            }
            if (shells != null && shells.Count > 0)
            {
                var sec = model.ShellSec(string.Format(Local.FromGeometry_ShellSection, shellThicknessMm), shellThicknessMm, ShellType.ShellKL);
                foreach (var outline in shells)
                    if (outline != null)
                        model.AddShell(outline, sec, null, Local.Tag_Shell);
            }
            if (points != null)
            {
                foreach (var p in points)
                    model.NodeAt(p);
            }
            return model;
        }

        #endregion

        #region Derived copies

        /// <summary>
        /// Copy of the model with mutable objects rebuilt; nodes, supports and solids are still shared. A mapper takes
        /// (old → new) for materials and sections so the caller decides which of the two must be replaced;
        /// a predicate decides which materials, sections and supports survive into the copy at all; and
        /// <paramref name="mapPointLoad"/> can change a point load or drop it (returning <c>null</c> removes it).
        /// </summary>
        public StructuralModel CloneWith(Func<Material, Material> mapMaterial = null,
                                         Func<SectionProperty, SectionProperty> mapProperty = null,
                                         Func<Material, bool> keepMaterial = null,
                                         Func<SectionProperty, bool> keepProperty = null,
                                         Func<Support, bool> keepSupport = null,
                                         Func<PointLoad, PointLoad> mapPointLoad = null)
        {
            // newOf caches the result per original section, so every element that used one section
            // receives the same mapped instance. The copy starts with the default Gravity.
            var newOf = new Dictionary<SectionProperty, SectionProperty>();
            var copy = new StructuralModel(Name);

            foreach (var m in Materials)
                if (keepMaterial == null || keepMaterial(m))
                    copy.Add(MappedMaterial(m));

            foreach (var p in Properties)
                if (keepProperty == null || keepProperty(p))
                    copy.Add(MappedProperty(p));

            foreach (var n in Nodes)
                copy.Add(n);

            // Elements are always rebuilt so they can point at replaced sections. Their Properties
            // and Loads lists are new but hold the same entries.
            foreach (var e in Elements)
            {
                Element ne;
                if (e is BeamElement be)
                    ne = new BeamElement(be.Id, be.Start, be.End, MappedProperty(e.Property))
                    {
                        Justification = be.Justification,
                        RotationDegrees = be.RotationDegrees,
                        Offset = be.Offset,
                        Orientation = be.Orientation,
                        BeamType = be.BeamType,
                        PrestressForce = be.PrestressForce,
                        StartRelease = be.StartRelease,
                        EndRelease = be.EndRelease
                    };
                else if (e is ShellElement se)
                    ne = new ShellElement(se.Id, se.Nodes.ToList(), (ShellSectionProperty)MappedProperty(e.Property))
                    {
                        Prestress = se.Prestress
                    };
                else if (e is LinkElement le)
                    ne = new LinkElement(le.Id, le.Start, le.End, le.Kind)
                    {
                        Dx = le.Dx, Dy = le.Dy, Dz = le.Dz, Rx = le.Rx, Ry = le.Ry, Rz = le.Rz
                    };
                else
                    continue;

                ne.Name = e.Name;
                ne.Color = e.Color;
                ne.Properties.AddRange(e.Properties);
                ne.Loads.AddRange(e.Loads);
                copy.Add(ne);
            }

            foreach (var r in Supports)
                if (keepSupport == null || keepSupport(r))
                    copy.Add(r);

            foreach (var l in Loads)
            {
                // mapPointLoad returning null drops that load.
                var m = mapPointLoad == null ? l : mapPointLoad(l);
                if (m != null) copy.Add(m);
            }

            foreach (var s in Solids) copy.AddSolid(s);
            return copy;

            // A null result from mapMaterial keeps the original material.
            Material MappedMaterial(Material m) => mapMaterial?.Invoke(m) ?? m;

            // A null from mapProperty keeps the original section. If that section's material then
            // maps to another object, the section is rebuilt with the same id, name and dimensions
            // on the new material. This is how UpdateMaterial's replacement reaches every section
            // that used the old material.
            SectionProperty MappedProperty(SectionProperty p)
            {
                if (newOf.TryGetValue(p, out var mapped)) return mapped;

                var current = mapProperty?.Invoke(p) ?? p;
                var material = MappedMaterial(current.Material);
                if (!ReferenceEquals(material, current.Material))
                    current = current is ShellSectionProperty shell
                        ? (SectionProperty)new ShellSectionProperty(shell.Id, shell.Name, material, shell.Thickness, shell.Type)
                        : current is BeamSectionProperty beam
                            ? new BeamSectionProperty(beam.Id, beam.Name, material, beam.Section)
                            : current;

                newOf[p] = current;
                return current;
            }
        }

        /// <summary>
        /// Copy of the model whose nodes are displaced by <paramref name="displacements"/> (x, y, z per node id) times
        /// <paramref name="scale"/>; elements, supports and point loads are rebuilt on the moved nodes.
        /// </summary>
        public StructuralModel WithMovedNodes(IReadOnlyDictionary<int, double[]> displacements, double scale = 1.0)
        {
            // Creates new Node objects with the same ids, leaving this model untouched; materials
            // and sections are shared. A displacement needs at least three entries, otherwise the
            // node stays where it is. Example: d = (0.01, 0, −0.02) at scale 50 moves the node by
            // (0.5, 0, −1).
            var copy = new StructuralModel(Name) { Gravity = Gravity };
            foreach (var m in Materials) copy.Add(m);
            foreach (var p in Properties) copy.Add(p);

            var moved = new Dictionary<int, Node>();
            foreach (var n in Nodes)
            {
                var position = n.Position;
                if (displacements != null && displacements.TryGetValue(n.Id, out var d) && d != null && d.Length >= 3)
                    position = new Vector3(position.X + d[0] * scale, position.Y + d[1] * scale, position.Z + d[2] * scale);
                var node = new Node(n.Id, position);
                moved[n.Id] = node;
                copy.Add(node);
            }

            foreach (var e in Elements)
            {
                Element ne;
                if (e is BeamElement be)
                    ne = new BeamElement(be.Id, moved[be.Start.Id], moved[be.End.Id], be.Property)
                    {
                        Justification = be.Justification,
                        RotationDegrees = be.RotationDegrees,
                        Offset = be.Offset,
                        Orientation = be.Orientation,
                        BeamType = be.BeamType,
                        PrestressForce = be.PrestressForce,
                        StartRelease = be.StartRelease,
                        EndRelease = be.EndRelease
                    };
                else if (e is ShellElement se)
                    ne = new ShellElement(se.Id, se.Nodes.Select(n => moved[n.Id]).ToList(), (ShellSectionProperty)se.Property)
                    {
                        Prestress = se.Prestress
                    };
                else if (e is LinkElement le)
                    ne = new LinkElement(le.Id, moved[le.Start.Id], moved[le.End.Id], le.Kind)
                    {
                        Dx = le.Dx, Dy = le.Dy, Dz = le.Dz, Rx = le.Rx, Ry = le.Ry, Rz = le.Rz
                    };
                else
                    continue;

                ne.Name = e.Name;
                ne.Color = e.Color;
                ne.Properties.AddRange(e.Properties);
                ne.Loads.AddRange(e.Loads);
                copy.Add(ne);
            }

            foreach (var s in Supports)
                copy.Add(new Support(s.Id, moved[s.Node.Id], s.Tx, s.Ty, s.Tz, s.Rx, s.Ry, s.Rz, s.Kx, s.Ky, s.Kz, s.Krx, s.Kry, s.Krz)
                {
                    FreedomCase = s.FreedomCase
                });

            foreach (var l in Loads)
                copy.Add(new PointLoad(l.Id, moved[l.Node.Id], l.Force, l.Moment));

            foreach (var s in Solids) copy.AddSolid(s);
            return copy;
        }

        /// <summary>
        /// Copy of the model where the beams listed in <paramref name="sectionByElement"/> get a section built from the
        /// given cross section (keeping their material); one section is created per material and cross section.
        /// </summary>
        public StructuralModel WithMemberSections(IReadOnlyDictionary<int, CrossSection> sectionByElement)
        {
            // Listed beams keep their current material; unlisted beams, shells and links keep
            // their section. New section ids continue after the largest existing section id, and
            // the existing sections are copied too. Nodes, point loads and solids are shared,
            // supports become new objects on the same nodes, and Gravity is left at its default.
            var copy = new StructuralModel(Name);
            foreach (var m in Materials) copy.Add(m);
            foreach (var p in Properties) copy.Add(p);

            int lastId = Properties.Count > 0 ? Properties.Max(p => p.Id) : 0;
            var created = new Dictionary<string, BeamSectionProperty>();

            foreach (var n in Nodes) copy.Add(n);

            foreach (var e in Elements)
            {
                Element ne;
                if (e is BeamElement be)
                {
                    SectionProperty property = be.Property;
                    if (sectionByElement != null && sectionByElement.TryGetValue(e.Id, out var section) && section != null)
                        property = SectionFor(be.Property?.Material, section);
                    ne = new BeamElement(be.Id, be.Start, be.End, property)
                    {
                        Justification = be.Justification,
                        RotationDegrees = be.RotationDegrees,
                        Offset = be.Offset,
                        Orientation = be.Orientation,
                        BeamType = be.BeamType,
                        PrestressForce = be.PrestressForce,
                        StartRelease = be.StartRelease,
                        EndRelease = be.EndRelease
                    };
                }
                else if (e is ShellElement se)
                    ne = new ShellElement(se.Id, se.Nodes.ToList(), (ShellSectionProperty)se.Property)
                    {
                        Prestress = se.Prestress
                    };
                else if (e is LinkElement le)
                    ne = new LinkElement(le.Id, le.Start, le.End, le.Kind)
                    {
                        Dx = le.Dx, Dy = le.Dy, Dz = le.Dz, Rx = le.Rx, Ry = le.Ry, Rz = le.Rz
                    };
                else
                    continue;

                ne.Name = e.Name;
                ne.Color = e.Color;
                ne.Properties.AddRange(e.Properties);
                ne.Loads.AddRange(e.Loads);
                copy.Add(ne);
            }

            foreach (var s in Supports)
                copy.Add(new Support(s.Id, s.Node, s.Tx, s.Ty, s.Tz, s.Rx, s.Ry, s.Rz, s.Kx, s.Ky, s.Kz, s.Krx, s.Kry, s.Krz)
                {
                    FreedomCase = s.FreedomCase
                });

            foreach (var l in Loads) copy.Add(l);
            foreach (var s in Solids) copy.AddSolid(s);
            return copy;

            BeamSectionProperty SectionFor(Material material, CrossSection section)
            {
                // The key pairs the material id (0 when there is none) with the standard name, or
                // with the cross section's hash code when it has no standard name. Beams given the
                // same cross section object and the same material therefore share one new section.
                string key = (material?.Id ?? 0).ToString() + Local.SectionKeySeparator
                    + (section.StandardName ?? section.GetHashCode().ToString());
                if (!created.TryGetValue(key, out var property))
                {
                    property = new BeamSectionProperty(++lastId, section.StandardName ?? Local.DefaultMemberSectionName, material, section);
                    created[key] = property;
                    copy.Add(property);
                }
                return property;
            }
        }

        #endregion

        #region Direct lookup

        /// <summary>
        /// Each lookup returns null when the id is absent.
        /// </summary>
        public Node GetNode(int id) => nodes.TryGetValue(id, out Node n) ? n : null;
        public Material GetMaterial(int id) => materials.TryGetValue(id, out Material m) ? m : null;
        public SectionProperty GetProperty(int id) => properties.TryGetValue(id, out SectionProperty p) ? p : null;
        public Element GetElement(int id) => elements.TryGetValue(id, out Element e) ? e : null;

        #endregion

        /// <summary>Merges coincident nodes and rebuilds models from a node map.</summary>
        public static class NodeMerger
        {
            /// <summary>
            /// Returns the input model itself when it is null, the tolerance is not positive, there
            /// are no nodes, or culling keeps every point. merged and degenerate then stay 0.
            /// </summary>
            public static StructuralModel Merge(StructuralModel model, double tolerance, out int merged, out int degenerate,
                                                PointCullMode mode = PointCullMode.First)
            {
                merged = 0;
                degenerate = 0;
                if (model == null || tolerance <= 0 || model.Nodes.Count == 0) return model;

                // Ordering by id gives PointCuller a stable index list. Each of group g's indices
                // points back into ordered, and all of them map to one new node at kept[g].
                var ordered = model.Nodes.OrderBy(n => n.Id).ToList();
                var kept = PointCuller.Cull(ordered.Select(n => n.Position).ToList(), tolerance, mode, out IReadOnlyList<IReadOnlyList<int>> groups);
                if (kept.Count == ordered.Count) return model;

                var map = new Dictionary<int, Node>();
                // Merged nodes are renumbered from 1 in group order, so the result's node ids need
                // not match the input's.
                int nextId = 0;
                for (int g = 0; g < groups.Count; g++)
                {
                    var node = new Node(++nextId, kept[g]);
                    foreach (int index in groups[g])
                        map[ordered[index].Id] = node;
                }

                // Example: 10 nodes culled to 8 groups gives merged 2.
                merged = ordered.Count - kept.Count;
                return Rebuild(model, map, null, null, out degenerate);
            }

            /// <summary>
            /// Rebuild <paramref name="src"/> with its nodes replaced through <paramref name="nodeMap"/>, sections chosen by
            /// <paramref name="propOf"/> and elements filtered by <paramref name="keep"/>. Elements that collapse are dropped
            /// and counted in <paramref name="degenerate"/>; only referenced nodes are carried over.
            /// </summary>
            public static StructuralModel Rebuild(StructuralModel src, Dictionary<int, Node> nodeMap,
                                                  Func<Element, SectionProperty> propOf, Func<Element, bool> keep, out int degenerate)
            {
                // Copies all materials and sections, whether used or not; nodes enter the result
                // only through Map.
                var result = new StructuralModel(src.Name);
                foreach (var m in src.Materials) result.Add(m);
                foreach (var p in src.Properties) result.Add(p);

                var added = new HashSet<int>();
                degenerate = 0;

                foreach (var e in src.Elements)
                {
                    if (keep != null && !keep(e)) continue;

                    // A null from propOf, or no propOf at all, keeps the element's own section.
                    var property = (propOf != null ? propOf(e) : null) ?? e.Property;
                    Element ne;
                    if (e is BeamElement be)
                    {
                        var start = Map(be.Start);
                        var end = Map(be.End);
                        // A beam collapses when both ends map to one node or lie within 1e-12 of
                        // each other.
                        if (ReferenceEquals(start, end) || Vector3.Distance(start.Position, end.Position) < 1e-12)
                        {
                            degenerate++;
                            continue;
                        }
                        ne = new BeamElement(e.Id, start, end, property)
                        {
                            Justification = be.Justification,
                            RotationDegrees = be.RotationDegrees,
                            Offset = be.Offset,
                            Orientation = be.Orientation,
                            BeamType = be.BeamType,
                            PrestressForce = be.PrestressForce,
                            StartRelease = be.StartRelease,
                            EndRelease = be.EndRelease
                        };
                    }
                    else if (e is ShellElement se)
                    {
                        var shellNodes = e.Nodes.Select(Map).ToList();
                        // A shell needs three distinct nodes after mapping. A shell with repeats
                        // but three distinct nodes survives with its repeats.
                        if (shellNodes.Select(n => n.Id).Distinct().Count() < 3)
                        {
                            degenerate++;
                            continue;
                        }
                        // A non-shell section chosen for a shell is ignored, and the shell keeps
                        // its own section.
                        var shellProperty = property as ShellSectionProperty ?? (ShellSectionProperty)e.Property;
                        ne = new ShellElement(e.Id, shellNodes, shellProperty) { Prestress = se.Prestress };
                    }
                    else if (e is LinkElement le)
                    {
                        var start = Map(le.Start);
                        var end = Map(le.End);
                        // Links collapse only when both ends map to the same node; coincident
                        // positions alone do not drop them.
                        if (ReferenceEquals(start, end))
                        {
                            degenerate++;
                            continue;
                        }
                        ne = new LinkElement(e.Id, start, end, le.Kind)
                        {
                            Dx = le.Dx, Dy = le.Dy, Dz = le.Dz, Rx = le.Rx, Ry = le.Ry, Rz = le.Rz
                        };
                    }
                    else
                    {
                        continue;
                    }

                    ne.Name = e.Name;
                    ne.Color = e.Color;
                    ne.Properties.AddRange(e.Properties);
                    ne.Loads.AddRange(e.Loads);
                    result.Add(ne);
                }

                // After merging, two supports may land on one node; the first one enumerated is
                // kept.
                var supported = new HashSet<int>();
                foreach (var s in src.Supports)
                {
                    var node = Map(s.Node);
                    if (supported.Add(node.Id))
                        result.Add(new Support(s.Id, node, s.Tx, s.Ty, s.Tz, s.Rx, s.Ry, s.Rz, s.Kx, s.Ky, s.Kz, s.Krx, s.Kry, s.Krz)
                        {
                            FreedomCase = s.FreedomCase
                        });
                }

                // Every point load is kept, even when several now share a node.
                foreach (var l in src.Loads)
                    result.Add(new PointLoad(l.Id, Map(l.Node), l.Force, l.Moment));

                foreach (var s in src.Solids)
                    result.AddSolid(s);

                return result;

                Node Map(Node n)
                {
                    // Nodes absent from the map stay as they are, and added ensures each target
                    // node is inserted into the result only once.
                    var target = nodeMap != null && nodeMap.TryGetValue(n.Id, out var replacement) ? replacement : n;
                    if (added.Add(target.Id))
                        result.Add(target);
                    return target;
                }
            }
        }
    }
}
