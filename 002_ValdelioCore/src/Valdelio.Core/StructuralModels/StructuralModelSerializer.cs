/*
 * Converts a StructuralModel to and from a JSON object tree that MiniJson serializes and parses.
 * Save writes materials, beam and shell section properties, nodes, referenced load cases, beams,
 * shells, supports and point loads as arrays, each sorted by id with ids stored as doubles. Load
 * reads them back in dependency order: materials, then the properties that point at them, nodes,
 * load cases, the elements that point at nodes and properties, and finally supports and point
 * loads. References resolve through id-keyed dictionaries filled as each array is read, so an id
 * with no earlier entry throws KeyNotFoundException. Both directions report anything they cannot
 * write or apply through an out list of warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Chat;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;

namespace Valdelio.Core.StructuralModels
{
    /// <summary>
    /// JSON serialization of a <see cref="StructuralModel"/> into the app-neutral interchange format.
    /// Everything without a slot is skipped and reported as a warning. Entity ids are preserved.
    /// </summary>
    public static class StructuralModelSerializer
    {
        /// <summary>Interchange format version.</summary>
        private const double Version = 1.0;

        /// <summary>Serializes <paramref name="model"/>. <paramref name="warnings"/> lists every entity or
        /// property slot that could not be represented.</summary>
        public static string Save(StructuralModel model, out List<string> warnings)
        {
            // The null check runs before warnings is assigned, which the language allows because
            // throwing leaves the out parameter unassigned without error.
            if (model == null) throw new ArgumentNullException(nameof(model));

            warnings = new List<string>();
            // A lambda cannot capture an out parameter, so the material lambda and the helpers
            // below use this local alias of the same list.
            var w = warnings;

            // A null model name is written as an empty string. Load checks "format" and only warns
            // on a mismatch; it never reads "version" back.
            var root = new Dictionary<string, object>
            {
                ["format"] = "model",
                ["version"] = Version,
                ["name"] = model.Name ?? string.Empty,
            };

            // Ids are stored as doubles because JSON numbers are parsed as doubles; Load's Int
            // rounds them back, so id 7 is written as 7.0 and read as 7.
            root["materials"] = model.Materials.OrderBy(m => m.Id).Select(m =>
            {
                var d = new Dictionary<string, object>
                {
                    ["id"] = (double)m.Id,
                    ["name"] = m.Name,
                    ["youngs"] = m.YoungsModulus,
                    ["poisson"] = m.PoissonsRatio,
                    ["density"] = m.Density,
                    ["type"] = m.Type.ToString(),
                };
                // "fy" is written only when a design strength exists, and Load sets DesignStrength
                // only when the key is present, so a missing value stays missing after a round
                // trip.
                if (m.DesignStrength.HasValue) d["fy"] = m.DesignStrength.Value;
                // LCA data is not written at all; only a warning records that it was dropped for
                // this material.
                if (m.Lca != null) w.Add("Material '" + m.Name + "': contribución LCA/EPD no serializable — omitida.");
                return (object)d;
            }).ToList();

            var sectionProps = new List<object>();
            var shellProps = new List<object>();
            // Properties that are neither beam nor shell section properties match neither branch,
            // so they are left out without a warning.
            foreach (var prop in model.Properties.OrderBy(p => p.Id))
            {
                if (prop is BeamSectionProperty bsp)
                {
                    var d = new Dictionary<string, object>
                    {
                        ["id"] = (double)bsp.Id,
                        ["name"] = bsp.Name,
                        ["material"] = (double)bsp.Material.Id,
                    };
                    // The section object is optional; Load builds one only when the key is present
                    // and otherwise passes null.
                    if (bsp.Section != null) d["section"] = ToJson(bsp.Section);
                    sectionProps.Add(d);
                }
                else if (prop is ShellSectionProperty ss)
                {
                    shellProps.Add(new Dictionary<string, object>
                    {
                        ["id"] = (double)ss.Id,
                        ["name"] = ss.Name,
                        ["material"] = (double)ss.Material.Id,
                        ["thickness"] = ss.Thickness,
                        ["bendingThickness"] = ss.BendingThickness,
                        ["type"] = ss.Type.ToString(),
                    });
                }
            }
            root["sectionProperties"] = sectionProps;
            root["shellProperties"] = shellProps;

            root["nodes"] = model.Nodes.OrderBy(n => n.Id).Select(n => (object)new Dictionary<string, object>
            {
                ["id"] = (double)n.Id,
                ["x"] = n.Position.X,
                ["y"] = n.Position.Y,
                ["z"] = n.Position.Z,
            }).ToList();

            // Only the load cases referenced by element or point loads are serialized, each name once.
            var referencedCases = new Dictionary<string, LoadCase>(StringComparer.Ordinal);
            // Keeps the first LoadCase seen for each name, using ordinal comparison and treating a
            // null name as empty. Two case objects that share a name collapse into whichever one
            // was recorded first.
            Action<LoadCase> record = c => { var key = c.Name ?? string.Empty; if (!referencedCases.ContainsKey(key)) referencedCases[key] = c; };

            // Elements other than beams and shells are not serializable; they are counted and reported.
            var beamRows = new List<object>();
            var shellRows = new List<object>();
            int droppedElements = 0;
            // Counts elements that carry a colour override; the colour itself is never written,
            // only a summary warning.
            int overriddenAssignments = 0;
            foreach (var el in model.Elements.OrderBy(e => e.Id))
            {
                if (el is BeamElement b)
                {
                    // Cases are recorded for every load on the element, including loads that
                    // LoadLines later drops, so their cases still appear in "loadcases".
                    foreach (var ld in b.Loads) record(ld.Case);
                    var d = new Dictionary<string, object>
                    {
                        ["id"] = (double)b.Id,
                        ["name"] = b.Name ?? string.Empty,
                        ["startId"] = (double)b.Start.Id,
                        ["endId"] = (double)b.End.Id,
                        ["section"] = (double)b.Property.Id,
                        ["justification"] = b.Justification.ToString(),
                        ["beamType"] = b.BeamType.ToString(),
                        ["rotation"] = b.RotationDegrees,
                        ["orientation"] = ToJson(b.Orientation),
                        ["offset"] = ToJson(b.Offset),
                        ["prestress"] = b.PrestressForce,
                    };
                    // Release vectors are emitted only when non-default.
                    if (b.StartRelease.Any) d["startRelease"] = ToJson(b.StartRelease);
                    // Load assigns a release only when its key is present, so an omitted release
                    // keeps whatever the BeamElement constructor sets.
                    if (b.EndRelease.Any) d["endRelease"] = ToJson(b.EndRelease);
                    // LevelOf returns the first non-empty Level among the element's
                    // LevelProperties, so only one level tag is written even when several are
                    // attached.
                    var beamLevel = LevelOf(b);
                    if (beamLevel != null) d["level"] = beamLevel;
                    // Load lines use the LoadSerialization text form and name their case; Load
                    // links each line to a case by that name.
                    d["loads"] = LoadLines(b, w);
                    if (b.Color.HasValue) overriddenAssignments++;
                    beamRows.Add(d);
                }
                else if (el is ShellElement s)
                {
                    foreach (var ld in s.Loads) record(ld.Case);
                    var d = new Dictionary<string, object>
                    {
                        ["id"] = (double)s.Id,
                        ["name"] = s.Name ?? string.Empty,
                        ["nodes"] = s.Nodes.Select(n => (object)(double)n.Id).ToList(),
                        ["section"] = (double)s.Property.Id,
                    };
                    // Written in the order Nx, Ny, Nxy, which Load reads back by index 0, 1 and 2.
                    if (s.Prestress.Any) d["prestress"] = new List<object> { s.Prestress.Nx, s.Prestress.Ny, s.Prestress.Nxy };
                    var shellLevel = LevelOf(s);
                    if (shellLevel != null) d["level"] = shellLevel;
                    d["loads"] = LoadLines(s, w);
                    if (s.Color.HasValue) overriddenAssignments++;
                    shellRows.Add(d);
                }
                else
                {
                    // Elements of any other type get no row. Only the total count is reported,
                    // after the loop.
                    droppedElements++;
                }
            }
            // Point-load cases are recorded after element cases, so when a name is used in both
            // places the element's LoadCase object is the one written.
            foreach (var pointLoad in model.Loads) record(pointLoad.Case);
            root["loadcases"] = referencedCases.Values.Select(c => (object)new Dictionary<string, object>
            {
                ["name"] = c.Name,
                ["nature"] = c.Nature.ToString(),
                ["caseType"] = c.Type.ToString(),
                ["selfWeight"] = c.SelfWeightMultiplier,
                ["description"] = c.Description ?? string.Empty,
            }).ToList();
            root["beams"] = beamRows;
            root["shells"] = shellRows;

            // The six flags are booleans and the six k values are springs. "freedomCase" is always
            // written here, although Load falls back to 1 when it is missing.
            root["supports"] = model.Supports.OrderBy(s => s.Id).Select(s => (object)new Dictionary<string, object>
            {
                ["id"] = (double)s.Id,
                ["nodeId"] = (double)s.Node.Id,
                ["tx"] = s.Tx,
                ["ty"] = s.Ty,
                ["tz"] = s.Tz,
                ["rx"] = s.Rx,
                ["ry"] = s.Ry,
                ["rz"] = s.Rz,
                ["kx"] = s.Kx,
                ["ky"] = s.Ky,
                ["kz"] = s.Kz,
                ["krx"] = s.Krx,
                ["kry"] = s.Kry,
                ["krz"] = s.Krz,
                ["freedomCase"] = (double)s.FreedomCase,
            }).ToList();

            // A point load refers to its case by name only; Load resolves that name through
            // caseByName, which creates a placeholder if the name is not listed.
            root["pointLoads"] = model.Loads.OrderBy(l => l.Id).Select(l => (object)new Dictionary<string, object>
            {
                ["id"] = (double)l.Id,
                ["nodeId"] = (double)l.Node.Id,
                ["force"] = ToJson(l.Force),
                ["moment"] = ToJson(l.Moment),
                ["case"] = l.Case.Name ?? string.Empty,
            }).ToList();

            // The summary warnings are added after all rows are built, so they come after the
            // material and load-line warnings in the list.
            if (droppedElements > 0) w.Add(droppedElements + " elementos no viga/placa fueron omitidos (pila, link, solid…): sin interfaz AssignmentProperties canónica.");
            if (overriddenAssignments > 0) w.Add(overriddenAssignments + " asignaciones llevan Elemento.Color (apariencia interna de la app, §17.7) — NO viaja (§9.5): el agente debe consultar GET …/assignments, § color en cada fila, para verlos. Se restablece en una reimportación.");
            if (model.Solids.Count > 0) w.Add(model.Solids.Count + " sólidos omitidos: el formato ModelData solo modela nodos, barras y placas.");
            // The "warnings" array is embedded only when it is not empty. Load never reads this
            // key.
            if (warnings.Count > 0) root["warnings"] = warnings.Select(x => (object)x).ToList();

            return MiniJson.Serialize(root);
        }

        /// <summary>
        /// Writes the designation and the four section values that SectionFromJson compares against
        /// the section library.
        /// </summary>
        private static Dictionary<string, object> ToJson(CrossSection s)
        {
            return new Dictionary<string, object>
            {
                ["designation"] = s.Designation,
                ["area"] = s.Area,
                ["iy"] = s.Iy,
                ["iz"] = s.Iz,
                ["j"] = s.J,
            };
        }

        /// <summary>
        /// ReadVector accepts only a list of exactly three entries, which matches this form.
        /// </summary>
        private static List<object> ToJson(Vector3 v)
        {
            return new List<object> { v.X, v.Y, v.Z };
        }

        /// <summary>
        /// The order Tx, Ty, Tz, Rx, Ry, Rz matches the Flag(0) to Flag(5) indexes in ReadRelease.
        /// </summary>
        private static List<object> ToJson(BeamRelease r)
        {
            return new List<object> { r.Tx, r.Ty, r.Tz, r.Rx, r.Ry, r.Rz };
        }

        /// <summary>Level tag of the element's <c>LevelProperties</c>, or null when it has none.</summary>
        private static string LevelOf(Element element) => element.Properties.OfType<LevelProperties>().Select(p => p.Level).FirstOrDefault(l => !string.IsNullOrEmpty(l));

        /// <summary>Line form of every load on <paramref name="element"/>; loads whose line does not parse back are
        /// warned, not written.</summary>
        private static List<object> LoadLines(Element element, List<string> w)
        {
            var lines = new List<object>();
            foreach (var ld in element.Loads)
            {
                // Each line is parsed straight back and kept only if it parses, so ApplyLoads does
                // not hit these lines on import. The parsed result is discarded.
                var line = LoadSerialization.Serialize(ld);
                Load round;
                if (LoadSerialization.TryParse(line, out round)) lines.Add(line);
                else w.Add(string.Format("El elemento {0}: carga {1} no serializable (forma no reconocida por el formato de líneas) — omitida.", element.Id, ld.GetType().Name));
            }
            return lines;
        }

        /// <summary>
        /// Parses a JSON string produced by <see cref="Save"/>. <paramref name="warnings"/> lists every field
        /// that could not be applied.
        /// </summary>
        public static StructuralModel Load(string json, out List<string> warnings)
        {
            warnings = new List<string>();
            var w = warnings;

            // A root that is not a JSON object, such as an array or a number, fails the cast and
            // becomes null, which is rejected here.
            var root = MiniJson.Parse(json) as Dictionary<string, object>;
            if (root == null) throw new FormatException("El documento no es un objeto JSON.");

            if (Str(root, "format") != "model") w.Add("Cabecera 'format' ausente o distinta — se importa igualmente.");

            // If the name is missing or is not a string, the model falls back to the name
            // "Modelo".
            var model = new StructuralModel(Str(root, "name") ?? "Modelo");

            var materialsById = new Dictionary<int, Material>();
            // The foreach casts every array entry to a dictionary, so an entry that is not a JSON
            // object throws InvalidCastException. A missing array reads as empty.
            foreach (Dictionary<string, object> row in List(root, "materials"))
            {
                // Missing numeric fields read as 0, and an unknown or missing type becomes
                // MaterialType.Other.
                var m = new Material(
                    Int(row, "id"),
                    Str(row, "name"),
                    Num(row, "youngs"),
                    Num(row, "poisson"),
                    Num(row, "density"),
                    // TryParse + the Other default, so a typo in a hand-edited file can't crash the import.
                    Enum(Str(row, "type"), MaterialType.Other),
                    null);
                if (row.ContainsKey("fy")) m.DesignStrength = Num(row, "fy");
                model.Add(m);
                // If two rows share an id, the later row overwrites the map entry, and properties
                // then point at that later material.
                materialsById[m.Id] = m;
            }

            var propertiesById = new Dictionary<int, SectionProperty>();
            foreach (Dictionary<string, object> row in List(root, "sectionProperties"))
            {
                // A "section" value that is not a JSON object throws InvalidCastException.
                var section = row.ContainsKey("section") ? SectionFromJson((Dictionary<string, object>)row["section"], Str(row, "name"), w) : null;
                // The material id must belong to a material read above; otherwise the indexer
                // throws KeyNotFoundException.
                var bsp = new BeamSectionProperty(Int(row, "id"), Str(row, "name"), materialsById[Int(row, "material")], section);
                model.Add(bsp);
                propertiesById[bsp.Id] = bsp;
            }
            foreach (Dictionary<string, object> row in List(root, "shellProperties"))
            {
                var ss = new ShellSectionProperty(
                    Int(row, "id"),
                    Str(row, "name"),
                    materialsById[Int(row, "material")],
                    Num(row, "thickness"),
                    Enum(Str(row, "type"), ShellType.ShellKL));
                // Save always writes bendingThickness. This guard only matters for files written
                // by hand.
                if (row.ContainsKey("bendingThickness")) ss.BendingThickness = Num(row, "bendingThickness");
                model.Add(ss);
                propertiesById[ss.Id] = ss;
            }

            var nodesById = new Dictionary<int, Node>();
            foreach (Dictionary<string, object> row in List(root, "nodes"))
            {
                // Node ids are rounded by Int, and missing coordinates read as 0.
                var n = new Node(Int(row, "id"), Num(row, "x"), Num(row, "y"), Num(row, "z"));
                model.Add(n);
                nodesById[n.Id] = n;
            }

            // Cases come from the document's own loadcases array; a name not listed there gets a placeholder case.
            var casesByName = new Dictionary<string, LoadCase>(StringComparer.Ordinal);
            foreach (Dictionary<string, object> row in List(root, "loadcases"))
            {
                // A missing selfWeight reads as 0. A row with no name gives a null key, which the
                // dictionary indexer on the next line rejects with ArgumentNullException.
                var c = new LoadCase(Str(row, "name"), Enum(Str(row, "nature"), LoadNature.Other), Enum(Str(row, "caseType"), LoadCaseType.LinearStatic), Num(row, "selfWeight"), Str(row, "description"));
                // When names repeat, the later row replaces the earlier one for every load that
                // refers to that name.
                casesByName[c.Name] = c;
            }
            // Each distinct name maps to a single LoadCase instance, so all loads naming the same
            // case share it. The model gets no separate Add call for cases here.
            Func<string, LoadCase> caseByName = name =>
            {
                name = name ?? string.Empty;
                LoadCase hit;
                if (casesByName.TryGetValue(name, out hit)) return hit;
                // The placeholder is stored, so later loads naming the same unlisted case reuse it
                // instead of creating another object.
                var placeholder = new LoadCase(name, LoadNature.Other, LoadCaseType.LinearStatic, 0.0, string.Empty);
                casesByName[name] = placeholder;
                return placeholder;
            };

            foreach (Dictionary<string, object> row in List(root, "beams"))
            {
                // The section id must refer to a beam property. A shell property id makes the cast
                // throw InvalidCastException.
                var b = new BeamElement(Int(row, "id"), nodesById[Int(row, "startId")], nodesById[Int(row, "endId")], (BeamSectionProperty)propertiesById[Int(row, "section")])
                {
                    Name = Str(row, "name"),
                    Justification = Enum(Str(row, "justification"), BeamJustification.GeometryCenter),
                    BeamType = Enum(Str(row, "beamType"), BeamType.Beam),
                    RotationDegrees = Num(row, "rotation"),
                    Orientation = ReadVector(row, "orientation"),
                    Offset = ReadVector(row, "offset"),
                    PrestressForce = Num(row, "prestress"),
                };
                if (row.ContainsKey("startRelease")) b.StartRelease = ReadRelease(row["startRelease"]);
                if (row.ContainsKey("endRelease")) b.EndRelease = ReadRelease(row["endRelease"]);
                if (row.ContainsKey("level")) b.Properties.Add(new LevelProperties(Str(row, "level")));
                // Loads are attached before the element is added to the model.
                ApplyLoads(b, row, caseByName, w);
                model.Add(b);
            }

            foreach (Dictionary<string, object> row in List(root, "shells"))
            {
                // "nodes" is required and must be an array. These ids are truncated by the int
                // cast rather than rounded as Int does; the exact integers Save writes give the
                // same result either way.
                var shellNodes = ((List<object>)row["nodes"]).Select(t => nodesById[(int)ToDouble(t)]).ToList();
                var s = new ShellElement(Int(row, "id"), shellNodes, (ShellSectionProperty)propertiesById[Int(row, "section")])
                {
                    Name = Str(row, "name"),
                };
                if (row.ContainsKey("prestress"))
                {
                    // The prestress list needs at least three entries; a shorter list throws
                    // ArgumentOutOfRangeException when it is indexed.
                    var p = (List<object>)row["prestress"];
                    s.Prestress = new MembranePrestress(ToDouble(p[0]), ToDouble(p[1]), ToDouble(p[2]));
                }
                if (row.ContainsKey("level")) s.Properties.Add(new LevelProperties(Str(row, "level")));
                ApplyLoads(s, row, caseByName, w);
                model.Add(s);
            }

            foreach (Dictionary<string, object> row in List(root, "supports"))
            {
                // A flag is true only for a JSON true; a missing flag or any other value is false.
                // Missing spring values read as 0.
                var s = new Support(
                    Int(row, "id"),
                    nodesById[Int(row, "nodeId")],
                    Bool(row, "tx"),
                    Bool(row, "ty"),
                    Bool(row, "tz"),
                    Bool(row, "rx"),
                    Bool(row, "ry"),
                    Bool(row, "rz"),
                    Num(row, "kx"),
                    Num(row, "ky"),
                    Num(row, "kz"),
                    Num(row, "krx"),
                    Num(row, "kry"),
                    Num(row, "krz"))
                {
                    FreedomCase = row.ContainsKey("freedomCase") ? Int(row, "freedomCase") : 1,
                };
                model.Add(s);
            }

            foreach (Dictionary<string, object> row in List(root, "pointLoads"))
            {
                // A missing "case" reads as null, which caseByName maps to the empty name.
                var l = new PointLoad(Int(row, "id"), nodesById[Int(row, "nodeId")], ReadVector(row, "force"), ReadVector(row, "moment"), caseByName(Str(row, "case")));
                model.Add(l);
            }

            return model;
        }

        /// <summary>Rebuilds the section of a property row. A listed designation whose properties match the JSON values
        /// is taken from the list; otherwise the JSON values are kept as a ValueSection (warned when a designation was given).
        /// <paramref name="factoryName"/> is the property's name used in the warning (may be null).</summary>
        private static CrossSection SectionFromJson(Dictionary<string, object> j, string factoryName, List<string> w)
        {
            var designation = Str(j, "designation") ?? string.Empty;
            var area = Num(j, "area");
            var iy = Num(j, "iy");
            var iz = Num(j, "iz");
            var jj = Num(j, "j");

            CrossSection section;
            // The library section is used only when the designation parses and all four values
            // agree. For example, a listed area of 0.00538 against 0.005380004 differs by 4e-9,
            // which is below 1e-6 times 0.005380004, about 5.38e-9, so it matches. Two zero values
            // also match.
            if (SectionFactory.TryParse(designation, out section) && section != null && Close(section.Area, area) && Close(section.Iy, iy) && Close(section.Iz, iz) && Close(section.J, jj))
            {
                return section;
            }

            // An empty designation still yields a ValueSection but adds no warning.
            if (!string.IsNullOrEmpty(designation)) w.Add("Perfil '" + designation + "'" + (string.IsNullOrEmpty(factoryName) ? "" : " del propiedad '" + factoryName + "'") + " ya no se resuelve en la lista — conservado con sus propiedades propias del JSON.");
            return new ValueSection(designation, area, iy, iz, jj);
        }

        /// <summary>Parses the element's own "loads" lines and applies each one to the matching case by name;
        /// unparseable lines are warned, not fatal.</summary>
        private static void ApplyLoads(Element element, Dictionary<string, object> row, Func<string, LoadCase> caseByName, List<string> w)
        {
            object raw;
            // A row with no "loads" key, or a value that is not an array, adds nothing and
            // produces no warning.
            if (!row.TryGetValue("loads", out raw)) return;
            var entries = raw as List<object>;
            if (entries == null) return;
            foreach (var entry in entries)
            {
                var line = entry as string;
                Load load;
                // The case comes from the name parsed out of the line, not from any field of the
                // row. Entries that are not strings get the same warning as lines that fail to
                // parse.
                if (line != null && LoadSerialization.TryParse(line, out load)) { load.Case = caseByName(load.CaseName); element.Loads.Add(load); }
                else w.Add(string.Format("El elemento {0}: línea de carga no interpretable — omitida.", element.Id));
            }
        }

        /// <param name="a">Property of the listed section.</param>
        /// <param name="b">Value carried in the JSON row.</param>
        /// <returns>True when both agree within a relative tolerance of 1e-6.</returns>
        private static bool Close(double a, double b) => Math.Abs(a - b) <= 1e-6 * Math.Max(Math.Abs(a), Math.Abs(b));

        // --- MiniJson navigation ---

        private static List<object> List(Dictionary<string, object> d, string key)
        {
            object v;
            // A missing key or a value that is not an array both give a new empty list, so the
            // loops that use it simply run zero times.
            if (d.TryGetValue(key, out v))
            {
                var list = v as List<object>;
                if (list != null) return list;
            }
            return new List<object>();
        }

        /// <summary>
        /// Reads a boxed JSON number as a double.
        /// </summary>
        /// <param name="v">Boxed JSON number.</param>
        /// <returns>The same value read as a double.</returns>
        private static double ToDouble(object v) => v is double ? (double)v : Convert.ToDouble(v);

        private static double Num(Dictionary<string, object> d, string key) { object v; return d.TryGetValue(key, out v) && v != null ? ToDouble(v) : 0.0; }

        /// <summary>
        /// Reads a numeric field as an integer, rounded to the nearest value.
        /// </summary>
        /// <param name="d">Key-value JSON object.</param>
        /// <param name="key">Field name.</param>
        /// <returns>The node, element, property or case id (0 when absent).</returns>
        private static int Int(Dictionary<string, object> d, string key) => (int)Math.Round(Num(d, key));

        /// <summary>
        /// Only a boxed true gives true. A missing key, null, a number or a string all read as
        /// false.
        /// </summary>
        private static bool Bool(Dictionary<string, object> d, string key) { object v; return d.TryGetValue(key, out v) && v is bool && (bool)v; }
        /// <summary>
        /// A value that is not a string, including a number, reads as null, the same as a missing
        /// key.
        /// </summary>
        private static string Str(Dictionary<string, object> d, string key) { object v; return d.TryGetValue(key, out v) ? v as string : null; }

        /// <summary>
        /// Parses a 3-component vector.
        /// </summary>
        /// <param name="d">Key-value JSON object.</param>
        /// <param name="key">Field name.</param>
        /// <returns>The vector, (0, 0, 0) when absent or not of three components.</returns>
        private static Vector3 ReadVector(Dictionary<string, object> d, string key)
        {
            object v;
            if (d.TryGetValue(key, out v))
            {
                var l = v as List<object>;
                // A list with two or four entries falls through to the zero vector rather than
                // throwing.
                if (l != null && l.Count == 3) return new Vector3(ToDouble(l[0]), ToDouble(l[1]), ToDouble(l[2]));
            }
            return Vector3.Zero;
        }

        /// <summary>
        /// Parses a six-DOF release flag list; a list with fewer than six entries yields no releases.
        /// </summary>
        /// <param name="raw">JSON value.</param>
        /// <returns>The release flags.</returns>
        private static BeamRelease ReadRelease(object raw)
        {
            var l = raw as List<object>;
            // Entries after the sixth are ignored. A shorter list, or a value that is not a list,
            // means no releases at all.
            if (l == null || l.Count < 6) return BeamRelease.None;
            return new BeamRelease(Flag(0), Flag(1), Flag(2), Flag(3), Flag(4), Flag(5));

            // The local function captures l, so it is only reached after l has been checked to
            // have at least six entries. An entry that is not a bool reads as false.
            bool Flag(int i) => l[i] is bool && (bool)l[i];
        }

        /// <summary>
        /// Parses an enum, tolerating unknown values (the default is returned).
        /// </summary>
        /// <typeparam name="T">Enum type.</typeparam>
        /// <param name="s">Name.</param>
        /// <param name="fallback">Value when the name does not parse.</param>
        /// <returns>The value.</returns>
        private static T Enum<T>(string s, T fallback) where T : struct
        {
            T value;
            // The method is itself named Enum, so the BCL type has to be fully qualified here.
            // Enum.TryParse is case-sensitive in this overload and also accepts numeric strings,
            // so "3" parses even when 3 is not a named member.
            return !string.IsNullOrEmpty(s) && System.Enum.TryParse(s, out value) ? value : fallback;
        }
    }
}
