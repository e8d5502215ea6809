/*
 * Holds a structural model's definitions in one id-keyed dictionary per kind, with solid
 * assignments kept apart in a list. Objects enter through Add, which picks the dictionary by the
 * item's runtime type and hands off to Register, which rejects a repeated id within that kind.
 * Validate then checks, by id only, that the materials, nodes and properties referenced from
 * stored items are themselves registered, and reports problems as messages instead of throwing.
 * ShallowClone copies the dictionaries and the list, so adding to the copy leaves the original's
 * membership alone, while the stored objects are shared by both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Model
{
    /// <summary>
    /// The complete definition of a structural analysis model: nodes, materials, properties,
    /// elements, supports and loads, each stored under its id.
    /// </summary>
    public sealed class StructuralModel
    {
        /// <summary>
        /// Ids are unique only within one kind, so node 1 and element 1 may coexist in different
        /// dictionaries.
        /// </summary>
        private readonly Dictionary<int, Node> _nodes = new Dictionary<int, Node>();
        private readonly Dictionary<int, Material> _materials = new Dictionary<int, Material>();
        private readonly Dictionary<int, SectionProperty> _properties = new Dictionary<int, SectionProperty>();
        private readonly Dictionary<int, Element> _elements = new Dictionary<int, Element>();
        private readonly Dictionary<int, Support> _supports = new Dictionary<int, Support>();
        private readonly Dictionary<int, PointLoad> _loads = new Dictionary<int, PointLoad>();
        /// <summary>
        /// Defaults to the standard acceleration of gravity acting along negative Z.
        /// </summary>
        private Vector3 _gravity = new Vector3(0.0, 0.0, -9.80665);
        /// <summary>
        /// Solids carry no id here, so there is no duplicate check and the same assignment can be
        /// added twice; insertion order is kept.
        /// </summary>
        private readonly List<SolidAssignment> _solids = new List<SolidAssignment>();

        public StructuralModel(string name = "Untitled")
        {
            // Null, empty or whitespace-only names become "Untitled", but the public Name setter
            // applies no such rule afterwards.
            Name = string.IsNullOrWhiteSpace(name) ? "Untitled" : name;
        }

        public string Name { get; set; }

        public Vector3 Gravity { get => _gravity; set => _gravity = value; }

        /// <summary>
        /// These are live views over the dictionaries, so they reflect later additions, and
        /// Dictionary does not guarantee their enumeration order.
        /// </summary>
        public IReadOnlyCollection<Node> Nodes => _nodes.Values;
        public IReadOnlyCollection<Material> Materials => _materials.Values;
        public IReadOnlyCollection<SectionProperty> Properties => _properties.Values;
        public IReadOnlyCollection<Element> Elements => _elements.Values;
        /// <summary>
        /// Filtering runs again on every enumeration; elements whose Type is neither Beam nor Shell
        /// appear only in Elements.
        /// </summary>
        public IEnumerable<Element> LineElements => _elements.Values.Where(e => e.Type == ElementType.Beam);
        public IEnumerable<Element> AreaElements => _elements.Values.Where(e => e.Type == ElementType.Shell);
        public IReadOnlyCollection<Support> Supports => _supports.Values;
        public IReadOnlyCollection<PointLoad> Loads => _loads.Values;
        public IReadOnlyList<SolidAssignment> Solids => _solids;

        /// <summary>
        /// Adds a solid element assignment and returns it.
        /// </summary>
        public SolidAssignment AddSolid(SolidAssignment solid)
        {
            if (solid is null)
            {
                throw new ArgumentNullException(nameof(solid));
            }

            _solids.Add(solid);
            return solid;
        }

        /// <summary>
        /// Removes every matching assignment and returns how many went, which is zero when none
        /// match.
        /// </summary>
        public int RemoveSolids(Func<SolidAssignment, bool> predicate)
        {
            if (predicate is null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            return _solids.RemoveAll(s => predicate(s));
        }

        public StructuralModel ShallowClone()
        {
            // The constructor cannot turn the name into "Untitled" here unless the original Name
            // was itself blank.
            StructuralModel clone = new StructuralModel(Name);
            foreach (KeyValuePair<int, Node> item in _nodes)
            {
                clone._nodes.Add(item.Key, item.Value);
            }

            foreach (KeyValuePair<int, Material> item in _materials)
            {
                clone._materials.Add(item.Key, item.Value);
            }

            foreach (KeyValuePair<int, SectionProperty> item in _properties)
            {
                clone._properties.Add(item.Key, item.Value);
            }

            foreach (KeyValuePair<int, Element> item in _elements)
            {
                clone._elements.Add(item.Key, item.Value);
            }

            foreach (KeyValuePair<int, Support> item in _supports)
            {
                clone._supports.Add(item.Key, item.Value);
            }

            foreach (KeyValuePair<int, PointLoad> item in _loads)
            {
                clone._loads.Add(item.Key, item.Value);
            }

            clone._solids.AddRange(_solids);
            clone._gravity = _gravity;
            return clone;
        }

        /// <summary>
        /// Adds an already-created definition object under its own id.
        /// Returns the same object for chaining.
        /// </summary>
        public T Add<T>(T item) where T : class
        {
            if (item is null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Dispatch uses the runtime type, so a call typed as Add<object>(node) still lands in
            // the node dictionary; an unsupported type throws before anything is stored.
            switch (item)
            {
                case Node node:
                    Register(_nodes, node.Id, node, "node");
                    break;
                case Material material:
                    Register(_materials, material.Id, material, "material");
                    break;
                case SectionProperty property:
                    Register(_properties, property.Id, property, "property");
                    break;
                case Element element:
                    Register(_elements, element.Id, element, "element");
                    break;
                case Support support:
                    Register(_supports, support.Id, support, "support");
                    break;
                case PointLoad load:
                    Register(_loads, load.Id, load, "load");
                    break;
                default:
                    throw new ArgumentException("Unsupported model item type: " + item.GetType().Name, nameof(item));
            }

            // Returns the argument unchanged and typed as T so calls can be chained or assigned.
            return item;
        }

        private static T Register<T>(Dictionary<int, T> map, int id, T item, string kind) where T : class
        {
            // Add has already rejected null, so this check only matters for other callers; kind
            // becomes the exception's parameter name.
            if (item == null)
            {
                throw new ArgumentNullException(kind);
            }

            // A repeated id throws and leaves the dictionary unchanged, for example a second node
            // with Id 5 gives "node id 5 is already defined."
            if (map.ContainsKey(id))
            {
                throw new InvalidOperationException(kind + " id " + id + " is already defined.");
            }

            map.Add(id, item);
            return item;
        }

        /// <summary>
        /// These lookups return null for an unknown id instead of throwing, so callers must check
        /// the result.
        /// </summary>
        public Node GetNode(int id) => _nodes.TryGetValue(id, out Node node) ? node : null;

        public Material GetMaterial(int id) => _materials.TryGetValue(id, out Material material) ? material : null;

        public SectionProperty GetProperty(int id) => _properties.TryGetValue(id, out SectionProperty property) ? property : null;

        public Element GetElement(int id) => _elements.TryGetValue(id, out Element element) ? element : null;

        /// <summary>Cheap consistency checks; returns a message for each problem found.</summary>
        public IReadOnlyList<string> Validate()
        {
            List<string> warnings = new List<string>();
            foreach (SectionProperty property in _properties.Values)
            {
                // Only the id is compared, so a different Material object that shares a registered
                // id is not reported.
                if (!_materials.ContainsKey(property.Material.Id))
                {
                    warnings.Add(string.Format("Property {0} references undefined material {1}.", property.Id, property.Material.Id));
                }
            }

            foreach (Element element in _elements.Values)
            {
                // Each node reference is checked on its own, so an element with two unregistered
                // nodes yields two messages.
                foreach (Node node in element.Nodes)
                {
                    if (!_nodes.ContainsKey(node.Id))
                    {
                        warnings.Add(string.Format("Element {0} references undefined node {1}.", element.Id, node.Id));
                    }
                }

                // An element with no property is accepted without a message; only a property whose
                // id is unregistered is reported.
                if (element.Property != null && !_properties.ContainsKey(element.Property.Id))
                {
                    warnings.Add(string.Format("Element {0} references undefined property {1}.", element.Id, element.Property.Id));
                }
            }

            foreach (Support support in _supports.Values)
            {
                if (!_nodes.ContainsKey(support.Node.Id))
                {
                    warnings.Add(string.Format("Support {0} references undefined node {1}.", support.Id, support.Node.Id));
                }
            }

            foreach (PointLoad load in _loads.Values)
            {
                if (!_nodes.ContainsKey(load.Node.Id))
                {
                    warnings.Add(string.Format("Load {0} references undefined node {1}.", load.Id, load.Node.Id));
                }
            }

            // An empty list means no unregistered references were found.
            return warnings;
        }

        public override string ToString()
        {
            // Node, element, material, property and solid counts always appear, while supports and
            // loads are appended only when nonzero, e.g. "Model 'Frame': 4 nodes, 3 elements, 1
            // materials, 1 properties, 0 solids, 2 supports".
            string summary = "Model '" + Name + "': " +
                             string.Format("{0} nodes, ", _nodes.Count) +
                             string.Format("{0} elements, ", _elements.Count) +
                             string.Format("{0} materials, ", _materials.Count) +
                             string.Format("{0} properties, ", _properties.Count) +
                             string.Format("{0} solids", _solids.Count);
            if (_supports.Count > 0)
            {
                summary += string.Format(", {0} supports", _supports.Count);
            }

            if (_loads.Count > 0)
            {
                summary += string.Format(", {0} loads", _loads.Count);
            }

            return summary;
        }
    }
}
