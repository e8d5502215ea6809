/*
 * Converts a parsed e2k model into a StructuralModel in one pass, returning the model with its
 * warnings, skipped-element count and unresolved section names in an EtabsImportResult. Materials
 * are built first, then the beam and shell sections that refer to them, then frame elements, area
 * elements, supports and point loads, each stage looking up what earlier stages added. Nodes are
 * shared through a dictionary keyed by point name and elevation, so a point reused by several
 * members maps to one node per elevation. Load cases are created on first use and cached by
 * pattern name. Load combinations and a levels CSV are produced at the end from the source model
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// Builds a Valdelio <see cref="StructuralModel"/> from a parsed e2k file.
    /// Frame sections that cannot be converted are recorded and replaced by a
    /// generic section; elements that cannot be built are skipped, with a warning
    /// where the reason is known, rather than failing the whole import.
    /// </summary>
    public static class EtabsImporter
    {
        /// <summary>
        /// The file name without its directory becomes the model name.
        /// </summary>
        public static EtabsImportResult ImportFile(string path, EtabsImportOptions options = null)
        {
            return Import(EtabsModel.FromFile(path), Path.GetFileName(path), options);
        }

        /// <summary>
        /// Text input has no file name, so a fixed model name is used.
        /// </summary>
        public static EtabsImportResult ImportText(string text, EtabsImportOptions options = null)
        {
            return Import(EtabsModel.FromText(text), "ETABS model", options);
        }

        /// <summary>
        /// A null options argument is replaced by default options. The stages run in a fixed order:
        /// materials before sections, sections before elements, and elements before supports and
        /// point loads, because each stage looks up what the earlier ones added to the model.
        /// </summary>
        public static EtabsImportResult Import(EtabsModel etabs, string modelName, EtabsImportOptions options = null)
        {
            if (options == null)
            {
                options = new EtabsImportOptions();
            }

            var model = new StructuralModel(modelName);
            var result = new EtabsImportResult(model, etabs);
            var materials = BuildMaterials(etabs, model, result, options);
            var sections = BuildSections(etabs, model, result, materials);

            // Elements, supports and point loads each get their own id sequence starting at 1.
            // Beams and shells share the element counter.
            int nodeId = 0;
            int elementId = 0;
            int supportId = 0;
            int loadId = 0;
            // Node cache shared by the local functions below; its keys are built in GetOrAddNode.
            var nodeByKey = new Dictionary<string, Node>(StringComparer.Ordinal);
            // Length factor from source units to target units, via millimetres. For source metres
            // and a millimetre target it is 1000 / 1 = 1000. A target factor of zero or less falls
            // back to 1, i.e. millimetres.
            double scale = etabs.Units.LengthToMillimetres / (options.TargetLengthToMillimetres > 0 ? options.TargetLengthToMillimetres : 1.0);
            double forceScale = etabs.Units.ForceToKilonewtons;
            double lengthToMetres = etabs.Units.LengthToMetres > 0 ? etabs.Units.LengthToMetres : 1.0;
            // Load scales to kN/m and kN/m². With forces in N and lengths in mm, lineLoadScale is
            // 0.001 / 0.001 = 1 and areaLoadScale is 0.001 / 0.000001 = 1000, since 1 N/mm² equals
            // 1000 kN/m². A length factor of zero or less is treated as 1 so the divisions stay
            // finite.
            double lineLoadScale = forceScale / lengthToMetres;
            double areaLoadScale = forceScale / (lengthToMetres * lengthToMetres);
            var caseByName = new Dictionary<string, LoadCase>(StringComparer.Ordinal);
            // Frame and area loads are grouped by object name once, so each element finds its
            // loads with one lookup instead of scanning the whole load list.
            var lineLoadsByObject = etabs.Loads
                .Where(l => l.Target == EtabsLoadTarget.Frame)
                .GroupBy(l => l.Object)
                .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.Ordinal);
            var areaLoadsByObject = etabs.Loads
                .Where(l => l.Target == EtabsLoadTarget.Area)
                .GroupBy(l => l.Object)
                .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.Ordinal);
            // Node for a point at a given elevation in source units. A point missing from the
            // point table is placed at plan position (0, 0). When the point carries an explicit Z,
            // that value is subtracted from the elevation, so Z is measured downward from the
            // given level.
            Node NodeAt(string point, double z)
            {
                EtabsPoint p;
                if (!etabs.Points.TryGetValue(point, out p))
                {
                    p = new EtabsPoint(point, 0, 0);
                }

                double nodeZ = p.HasExplicitZ ? z - p.Z.Value : z;
                return GetOrAddNode(point, p, nodeZ);
            }
            // Same as NodeAt, but the elevation is that of the named story.
            Node NodeFor(string point, string story)
            {
                EtabsPoint p;
                if (!etabs.Points.TryGetValue(point, out p))
                {
                    p = new EtabsPoint(point, 0, 0);
                }

                double nodeZ = p.HasExplicitZ ? etabs.ElevationOf(story) - p.Z.Value : etabs.ElevationOf(story);
                return GetOrAddNode(point, p, nodeZ);
            }
            // The key is the point name plus the elevation rounded to three decimals in source
            // units. For example, point "12" at 3.0004 gives "12_3", so tiny elevation differences
            // reuse one node. Coordinates are scaled to target units only when a node is first
            // created.
            Node GetOrAddNode(string point, EtabsPoint p, double z)
            {
                string key = point + "_" + Math.Round(z, 3).ToString(CultureInfo.InvariantCulture);
                Node node;
                if (nodeByKey.TryGetValue(key, out node))
                {
                    return node;
                }

                node = model.Add(new Node(++nodeId, p.X * scale, p.Y * scale, z * scale));
                nodeByKey[key] = node;
                return node;
            }
            // An empty pattern name yields a new case named Eccentricity on each call; it is not
            // cached.
            LoadCase CaseFor(string pattern)
            {
                if (string.IsNullOrEmpty(pattern))
                {
                    return new LoadCase("Eccentricity", LoadNature.Other);
                }

                LoadCase cached;
                if (caseByName.TryGetValue(pattern, out cached))
                {
                    return cached;
                }

                // The nature comes from the pattern's declared type. When that is missing or maps
                // to Other, it is inferred from the pattern name instead.
                var nature = LoadNature.Other;
                string etabsType;
                if (etabs.LoadPatterns.TryGetValue(pattern, out etabsType))
                {
                    nature = MapLoadPatternType(etabsType);
                }

                if (nature == LoadNature.Other)
                {
                    nature = LoadCaseNaming.Infer(pattern);
                }

                // Caching makes every load of the same pattern share one LoadCase instance.
                return caseByName[pattern] = new LoadCase(pattern, nature);
            }

            // Each assignment that passes the checks becomes one beam element, so a line assigned
            // on several stories yields one element per assignment.
            foreach (EtabsLineAssign line in etabs.LineAssigns)
            {
                EtabsLine def;
                // Assignments to undefined lines, or to line types excluded by the options, are
                // dropped without being counted as skipped.
                if (!etabs.Lines.TryGetValue(line.Line, out def) || !IncludeLine(def.Type, options))
                {
                    continue;
                }

                BeamSectionProperty section;
                // A missing section name only counts the element as skipped. A name with no
                // converted section is also recorded as unresolved for the summary warning.
                if (line.Section == null || !sections.Beams.TryGetValue(line.Section, out section))
                {
                    if (line.Section != null)
                    {
                        result.UnresolvedSections.Add(line.Section);
                    }

                    result.SkippedElements++;
                    continue;
                }

                double zTop = etabs.ElevationOf(line.Story);
                int offsetLevels = def.PointI == def.PointJ ? Math.Max(1, def.LevelOffset) : def.LevelOffset;
                double zBottom = etabs.ElevationLevelsBelow(line.Story, offsetLevels);
                Node ni = NodeAt(def.PointI, zBottom);
                Node nj = NodeAt(def.PointJ, zTop);
                // Ends that resolve to the same position give a zero-length member, which is
                // counted as skipped rather than built.
                if (Vector3.Distance(ni.Position, nj.Position) < 1e-6)
                {
                    result.SkippedElements++;
                    continue;
                }

                // The cardinal point sets the justification, and the assigned angle becomes the
                // section rotation in degrees.
                var beam = new BeamElement(++elementId, ni, nj, section)
                {
                    Name = line.Line,
                    Justification = MapCardinalPoint(line.CardinalPoint),
                    RotationDegrees = line.Angle,
                };
                if (!string.IsNullOrEmpty(line.Story))
                {
                    beam.Properties.Add(new LevelProperties(line.Story));
                }

                AddCategories(beam, etabs.LineGroups, line.Line);
                // Empty release and modifier sets are not attached, so elements without them carry
                // no such properties.
                ReleaseProperties releases = MapReleases(line.Release);
                if (releases.Any)
                {
                    beam.Properties.Add(releases);
                }

                StiffnessModifierProperties modifiers = MapModifiers(line.Modifiers);
                if (modifiers.Any)
                {
                    beam.Properties.Add(modifiers);
                }

                List<EtabsObjectLoad> loads;
                if (lineLoadsByObject.TryGetValue(line.Line, out loads))
                {
                    foreach (EtabsObjectLoad load in loads)
                    {
                        // Story-specific loads attach only to the assignment on that story; loads
                        // without a story attach to every assignment of the line.
                        if (!SameStory(load, line.Story))
                        {
                            continue;
                        }

                        // Temperature loads keep their raw value; the force and length scales are
                        // not applied.
                        if (string.Equals(load.Kind, "TEMP", StringComparison.OrdinalIgnoreCase))
                        {
                            beam.Loads.Add(new ThermalLoad(CaseFor(load.LoadPattern), load.Value, 0));
                            continue;
                        }

                        // A direction containing "local" selects local axes, and LocalLoadVector
                        // picks axis 1, 2 or 3 from the digit in it; other directions go through
                        // GlobalVector. Start and end magnitudes are scaled separately, so a
                        // varying load keeps its variation between PosStart and PosEnd.
                        bool local = (load.Direction ?? string.Empty).ToLowerInvariant().Contains("local");
                        double a = load.Value * lineLoadScale;
                        double b = load.ValueEnd * lineLoadScale;
                        Vector3 from = local ? LocalLoadVector(load.Direction, a) : GlobalVector(load.Direction, a);
                        Vector3 to = local ? LocalLoadVector(load.Direction, b) : GlobalVector(load.Direction, b);
                        beam.Loads.Add(new LineLoad(CaseFor(load.LoadPattern), from, to, load.PosStart, load.PosEnd,
                            local ? LoadAxes.Local : LoadAxes.Global));
                    }
                }

                model.Add(beam);
            }

            // Area import can be switched off entirely through the options.
            if (options.IncludeAreas)
            {
                foreach (EtabsAreaAssign assign in etabs.AreaAssigns)
                {
                    EtabsArea area;
                    // Assignments to undefined areas are dropped without being counted.
                    if (!etabs.Areas.TryGetValue(assign.Area, out area))
                    {
                        continue;
                    }

                    ShellSectionProperty section;
                    // A missing section, or one whose thickness was rejected in BuildSections,
                    // counts the element as skipped but is not recorded as unresolved.
                    if (assign.Section == null || !sections.Shells.TryGetValue(assign.Section, out section))
                    {
                        result.SkippedElements++;
                        continue;
                    }

                    // CornerNodes counts and warns about its own failures, so a null result is
                    // simply passed over here.
                    List<Node> nodes = CornerNodes(area, assign.Story, etabs, NodeFor, NodeAt, result);
                    if (nodes == null)
                    {
                        continue;
                    }

                    // Any exception while building or adding the shell becomes a warning, so the
                    // remaining areas still import.
                    try
                    {
                        var shell = new ShellElement(++elementId, nodes, section) { Name = assign.Area };
                        if (!string.IsNullOrEmpty(assign.Story))
                        {
                            shell.Properties.Add(new LevelProperties(assign.Story));
                        }

                        AddCategories(shell, etabs.AreaGroups, assign.Area);
                        StiffnessModifierProperties modifiers = MapModifiers(assign.Modifiers);
                        if (modifiers.Any)
                        {
                            shell.Properties.Add(modifiers);
                        }
                        List<EtabsObjectLoad> loads;
                        if (areaLoadsByObject.TryGetValue(assign.Area, out loads))
                        {
                            foreach (EtabsObjectLoad load in loads)
                            {
                                if (!SameStory(load, assign.Story))
                                {
                                    continue;
                                }

                                if (string.Equals(load.Kind, "TEMP", StringComparison.OrdinalIgnoreCase))
                                {
                                    shell.Loads.Add(new ThermalLoad(CaseFor(load.LoadPattern), load.Value, 0));
                                    continue;
                                }

                                // Area loads are always applied in global axes and scaled by
                                // areaLoadScale. A direction that GlobalVector does not recognise
                                // becomes a downward Z load.
                                shell.Loads.Add(new AreaVectorLoad(CaseFor(load.LoadPattern),
                                    GlobalVector(load.Direction, load.Value * areaLoadScale)));
                            }
                        }

                        model.Add(shell);
                    }
                    catch (Exception ex)
                    {
                        result.SkippedElements++;
                        result.Warnings.Add("Area " + assign.Area + " could not be built: " + ex.Message);
                    }
                }
            }

            if (options.IncludeSupports)
            {
                // Translational spring stiffness uses the force-per-length factor, e.g. N/mm to
                // kN/m. Rotational stiffness uses force times length, e.g. N·mm to kN·m.
                double translationalStiffnessScale = lineLoadScale;
                double rotationalStiffnessScale = etabs.Units.ForceToKilonewtons * lengthToMetres;
                foreach (EtabsPointAssign point in etabs.PointAssigns)
                {
                    // A spring may exist without restraints (stiffness at a free point is rare).
                    EtabsPointSpring spring = !string.IsNullOrWhiteSpace(point.SpringProp) &&
                                              etabs.PointSprings.TryGetValue(point.SpringProp, out EtabsPointSpring s)
                        ? s
                        : null;
                    // Points with neither restraint codes nor a known spring need no support.
                    if (string.IsNullOrWhiteSpace(point.Restraint) && spring == null)
                    {
                        continue;
                    }

                    Node node = NodeFor(point.Point, point.Story);
                    // Restraint codes are matched as substrings of the upper-cased text, so "UX UY
                    // UZ" fixes the three translations and leaves the rotations free. A missing
                    // spring contributes zero stiffness in every direction.
                    string r = (point.Restraint ?? string.Empty).ToUpperInvariant();
                    model.Add(new Support(++supportId, node,
                        r.Contains("UX"), r.Contains("UY"), r.Contains("UZ"),
                        r.Contains("RX"), r.Contains("RY"), r.Contains("RZ"),
                        (spring?.Ux ?? 0) * translationalStiffnessScale, (spring?.Uy ?? 0) * translationalStiffnessScale, (spring?.Uz ?? 0) * translationalStiffnessScale,
                        (spring?.Rx ?? 0) * rotationalStiffnessScale, (spring?.Ry ?? 0) * rotationalStiffnessScale, (spring?.Rz ?? 0) * rotationalStiffnessScale));
                }
            }

            // Point loads carry only a force vector in global axes, scaled to kN; the moment
            // vector is always zero. Loads with a value of zero are skipped.
            foreach (EtabsObjectLoad load in etabs.Loads.Where(l => l.Target == EtabsLoadTarget.Point))
            {
                if (load.Value == 0)
                {
                    continue;
                }

                // The point is resolved at its story elevation, so a point load and a support on
                // the same point and story share one node.
                Node node = NodeFor(load.Object, load.Story);
                model.Add(new PointLoad(++loadId, node, GlobalVector(load.Direction, load.Value * forceScale),
                    new Vector3(), CaseFor(load.LoadPattern)));
            }

            // The warning lists at most ten unresolved names in sorted order and ends with " ..."
            // when more exist.
            if (result.UnresolvedSections.Count > 0)
            {
                result.Warnings.Add(string.Format(CultureInfo.InvariantCulture,
                    "{0} ETABS frame section(s) could not be converted to an RENNENOR cross section (enabled reinforcement or size data was unsupported or inconsistent): ",
                    result.UnresolvedSections.Count)
                    + string.Join(", ", result.UnresolvedSections.OrderBy(n => n).Take(10))
                    + (result.UnresolvedSections.Count > 10 ? " ..." : "."));
            }

            // Combinations and the levels table depend only on the source model, not on which
            // elements were imported.
            result.LoadCombinations = BuildCombinations(etabs);
            result.LevelsCsv = BuildLevelsCsv(etabs, scale);
            return result;
        }

        /// <summary>
        /// Pattern types are compared trimmed and case-insensitively. Both spellings of
        /// superimposed dead map to one nature, as do "quake" and "seismic". Unknown types give
        /// Other, so CaseFor falls back to inferring the nature from the name.
        /// </summary>
        private static LoadNature MapLoadPatternType(string etabsType)
        {
            string key = (etabsType ?? string.Empty).Trim().ToLowerInvariant();
            switch (key)
            {
                case "dead": return LoadNature.Dead;
                case "superdead": return LoadNature.SuperimposedDead;
                case "super dead": return LoadNature.SuperimposedDead;
                case "live": return LoadNature.Live;
                case "reducible live": return LoadNature.LiveReducible;
                case "roof live": return LoadNature.LiveRoof;
                case "wind": return LoadNature.Wind;
                case "quake": return LoadNature.Seismic;
                case "seismic": return LoadNature.Seismic;
                case "snow": return LoadNature.Snow;
                case "temperature": return LoadNature.Thermal;
                default: return LoadNature.Other;
            }
        }

        /// <summary>
        /// Only x, y and z with an optional minus sign are recognised, case-insensitively after
        /// trimming. Anything else, including null or empty, becomes a load of the given value
        /// pointing down Z; for example, a value of 5 gives (0, 0, -5).
        /// </summary>
        private static Vector3 GlobalVector(string direction, double value)
        {
            string d = (direction ?? string.Empty).Trim().ToLowerInvariant();
            if (d == "x" || d == "-x")
            {
                return new Vector3(d == "-x" ? -value : value, 0, 0);
            }
            if (d == "y" || d == "-y")
            {
                return new Vector3(0, d == "-y" ? -value : value, 0);
            }
            if (d == "z" || d == "-z")
            {
                return new Vector3(0, 0, d == "-z" ? -value : value);
            }

            return new Vector3(0, 0, -value);
        }

        /// <summary>
        /// The first digit test wins: a direction containing "1" maps to local x, otherwise one
        /// containing "2" maps to local y, and everything else maps to local z. Unlike
        /// GlobalVector, the sign of the value is never changed.
        /// </summary>
        private static Vector3 LocalLoadVector(string direction, double value)
        {
            string d = (direction ?? string.Empty).ToLowerInvariant();
            if (d.Contains("1"))
            {
                return new Vector3(value, 0, 0);
            }
            if (d.Contains("2"))
            {
                return new Vector3(0, value, 0);
            }

            return new Vector3(0, 0, value);
        }

        private static void AddCategories(Element element, IReadOnlyDictionary<string, List<string>> groups, string objectName)
        {
            List<string> categories;
            // Objects without a group entry, or with an empty category list, get no categories
            // property.
            if (objectName != null && groups.TryGetValue(objectName, out categories) && categories.Count > 0)
            {
                // ETABS assign categories become structural categories on import.
                element.Properties.Add(new CategoriesProperties(categories));
            }
        }

        /// <summary>End-release definition from an ETABS <c>RELEASE</c> code.</summary>
        private static ReleaseProperties MapReleases(string release)
        {
            // An empty or blank code gives a release set with nothing released.
            var result = new ReleaseProperties();
            if (string.IsNullOrWhiteSpace(release))
            {
                return result;
            }

            // "ALL" releases only the bending moments M2 and M3 at both ends; axial, shear and
            // torsion stay connected.
            if (release.Trim().Equals("ALL", StringComparison.OrdinalIgnoreCase))
            {
                result.M2I = result.M3I = result.M2J = result.M3J = true;
                return result;
            }

            // Codes are separated by spaces or tabs and matched case-insensitively. Unknown codes
            // are ignored, and a repeated code just sets the same flag again.
            string[] codes = release.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < codes.Length; i++)
            {
                switch (codes[i].ToUpperInvariant())
                {
                    case "PI": result.PI = true; break;
                    case "V2I": result.V2I = true; break;
                    case "V3I": result.V3I = true; break;
                    case "TI": result.TI = true; break;
                    case "M2I": result.M2I = true; break;
                    case "M3I": result.M3I = true; break;
                    case "PJ": result.PJ = true; break;
                    case "V2J": result.V2J = true; break;
                    case "V3J": result.V3J = true; break;
                    case "TJ": result.TJ = true; break;
                    case "M2J": result.M2J = true; break;
                    case "M3J": result.M3J = true; break;
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the ETABS stiffness modifiers whose factor differs from one.
        /// </summary>
        private static StiffnessModifierProperties MapModifiers(IReadOnlyDictionary<string, double> modifiers)
        {
            var result = new StiffnessModifierProperties();
            if (modifiers != null)
            {
                foreach (KeyValuePair<string, double> kv in modifiers)
                {
                    // Values within 1e-9 of one are treated as unmodified, so a factor of 0.35 is
                    // kept and 1.0 is dropped. Entries keep the source modifier names as their
                    // keys.
                    if (Math.Abs(kv.Value - 1.0) > 1e-9)
                    {
                        result.Factors[kv.Key] = kv.Value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Maps an ETABS cardinal point (1 to 11) to a beam justification;
        /// anything else is placed at the geometric centre.
        /// </summary>
        private static BeamJustification MapCardinalPoint(int? cardinalPoint)
        {
            // Points 10 and 11 and a missing value all give the geometric centre.
            if (cardinalPoint.HasValue)
            {
                switch (cardinalPoint.Value)
                {
                    case 1: return BeamJustification.BottomLeft;
                    case 2: return BeamJustification.BottomCenter;
                    case 3: return BeamJustification.BottomRight;
                    case 4: return BeamJustification.MiddleLeft;
                    case 5: return BeamJustification.MiddleCenter;
                    case 6: return BeamJustification.MiddleRight;
                    case 7: return BeamJustification.TopLeft;
                    case 8: return BeamJustification.TopCenter;
                    case 9: return BeamJustification.TopRight;
                    case 10: return BeamJustification.GeometryCenter;
                    case 11: return BeamJustification.GeometryCenter;
                }
            }

            return BeamJustification.GeometryCenter;
        }

        /// <summary>
        /// Line types other than beam, column and brace follow the beam option.
        /// </summary>
        private static bool IncludeLine(EtabsLineType type, EtabsImportOptions options)
        {
            switch (type)
            {
                case EtabsLineType.Beam: return options.IncludeBeams;
                case EtabsLineType.Column: return options.IncludeColumns;
                case EtabsLineType.Brace: return options.IncludeBraces;
                default: return options.IncludeBeams;
            }
        }

        /// <summary>
        /// A load without a story applies on every story its object is assigned
        /// to; otherwise the story names must match.
        /// </summary>
        internal static bool SameStory(EtabsObjectLoad load, string story)
        {
            // Story names are compared case-insensitively, so "L1" matches "l1".
            return string.IsNullOrEmpty(load.Story) ||
                   string.Equals(load.Story, story, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A reference that appears twice in one combination has its factors summed; for example,
        /// 1.2 and 0.2 give 1.4. Each distinct reference across all combinations, compared
        /// case-insensitively, becomes one load case in first-seen order.
        /// </summary>
        private static LoadCombinationTable BuildCombinations(EtabsModel etabs)
        {
            var combinations = new List<LoadCombination>();
            var references = new List<string>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (EtabsCombo combo in etabs.Combos)
            {
                var factors = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                foreach (EtabsComboComponent component in combo.Components)
                {
                    double existing;
                    factors.TryGetValue(component.Reference, out existing);
                    factors[component.Reference] = existing + component.ScaleFactor;
                    if (seen.Add(component.Reference))
                    {
                        references.Add(component.Reference);
                    }
                }

                combinations.Add(new LoadCombination(combo.Name, factors, MapComboType(combo.Type)));
            }

            return new LoadCombinationTable(references.Select(r => new LoadCase(r)).ToList(), combinations);
        }

        /// <summary>
        /// The header row is fixed, followed by one row per story in source order. Height and
        /// elevation use the same length scale as node coordinates, and a story without a height
        /// gets an empty height cell.
        /// </summary>
        private static string BuildLevelsCsv(EtabsModel etabs, double scale)
        {
            var sb = new StringBuilder();
            sb.Append("name,height [m],height above [m]\n");
            foreach (EtabsStory story in etabs.Stories)
            {
                string height = story.Height.HasValue ? Num(story.Height.Value * scale) : string.Empty;
                sb.Append(CsvCell(story.Name) + "," + height + "," + Num(etabs.ElevationOf(story.Name) * scale) + "\n");
            }

            return sb.ToString();
        }

        internal static string Num(double value)
        {
            // The round-trip format with invariant culture writes text that parses back to the
            // same double and always uses a dot as the decimal separator.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        internal static string CsvCell(string value)
        {
            // A value is quoted only when it contains a comma or a quote, and inner quotes are
            // doubled, so Level "A" becomes "Level ""A""".
            if (value.IndexOf(',') < 0 && value.IndexOf('"') < 0)
            {
                return value;
            }

            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private static ShellType MapShellType(string modelingType)
        {
            // Unknown or missing modeling types fall back to ShellKL, the same as shell-thin.
            string key = (modelingType ?? string.Empty).Trim().ToLowerInvariant();
            switch (key)
            {
                case "membrane": return ShellType.Membrane;
                case "plate-thin": return ShellType.Plate;
                case "shell": return ShellType.ShellRM;
                case "plate-thick": return ShellType.Shell3D;
                case "shell-thin": return ShellType.ShellKL;
                default: return ShellType.ShellKL;
            }
        }

        private static LoadCombinationType MapComboType(string type)
        {
            // Combination types are matched trimmed and case-insensitively. Anything not listed,
            // including a missing type, is treated as a linear addition.
            string key = (type ?? string.Empty).Trim().ToLowerInvariant();
            switch (key)
            {
                case "envelope": return LoadCombinationType.Envelope;
                case "absadd": return LoadCombinationType.AbsoluteAdd;
                case "srss": return LoadCombinationType.SRSS;
                case "rangeadd": return LoadCombinationType.RangeAdd;
                default: return LoadCombinationType.LinearAdd;
            }
        }

        private static Dictionary<string, Material> BuildMaterials(EtabsModel etabs, StructuralModel model, EtabsImportResult result, EtabsImportOptions options)
        {
            // Materials are keyed by name with ordinal comparison and receive ids 1, 2, 3 in the
            // order the source table enumerates them.
            var materials = new Dictionary<string, Material>(StringComparer.Ordinal);
            int id = 0;
            double forceScale = etabs.Units.ForceToKilonewtons;
            double lengthScale = etabs.Units.LengthToMillimetres;
            foreach (EtabsMaterial def in etabs.Materials.Values)
            {
                // A material without a positive elastic modulus is left out, and sections that
                // name it use the fallback material instead.
                if (!def.E.HasValue || def.E.Value <= 0)
                {
                    result.Warnings.Add("Material " + def.Name + " has no elastic modulus and was not imported.");
                    continue;
                }

                double poisson = def.Poisson ?? options.DefaultPoisson;
                // Poisson ratios outside the open range (-1, 0.5) are replaced by the default, so
                // 0.5 itself is rejected.
                if (poisson <= -1.0 || poisson >= 0.5)
                {
                    poisson = options.DefaultPoisson;
                }

                double emodule = MaterialUnits.YoungsToMpa(def.E.Value, forceScale, lengthScale);
                // A negative or missing weight per volume is treated as zero before conversion to
                // a mass density.
                double density = MaterialUnits.WeightPerVolumeToMassDensity(Math.Max(0, def.WeightPerVolume ?? 0), forceScale, lengthScale);
                // Classification uses the name together with the converted density and modulus.
                MaterialType type = MaterialClassifier.Classify(def.Name, density, emodule);
                materials[def.Name] = model.Add(new Material(++id, def.Name, emodule, poisson, density, type));
            }

            return materials;
        }

        private static (Dictionary<string, BeamSectionProperty> Beams, Dictionary<string, ShellSectionProperty> Shells) BuildSections(
            EtabsModel etabs, StructuralModel model, EtabsImportResult result, Dictionary<string, Material> materials)
        {
            var beams = new Dictionary<string, BeamSectionProperty>(StringComparer.Ordinal);
            var shells = new Dictionary<string, ShellSectionProperty>(StringComparer.Ordinal);
            int id = 0;
            Material fallback = null;
            // Lazily chosen material for sections whose own material is missing or was not
            // imported. It is the first imported material or, when there is none, a placeholder
            // with id int.MaxValue that is added to the model once. The choice is remembered, so
            // later calls return the same instance.
            Material Fallback()
            {
                if (fallback != null)
                {
                    return fallback;
                }
                Material first = materials.Values.FirstOrDefault();
                return fallback = first ?? model.Add(new Material(int.MaxValue, "Imported section material", 1.0, 0.2, 0, MaterialType.Other));
            }

            foreach (EtabsFrameSection def in etabs.FrameSections.Values)
            {
                Material material = def.Material != null && materials.TryGetValue(def.Material, out Material m) ? m : Fallback();
                CrossSection section;
                // A frame section that cannot be converted is still registered, with a
                // GenericSection carrying its name, so lines using it are imported; its name is
                // recorded as unresolved.
                if (!SectionPropertyCalculator.TryBuildCrossSection(def, etabs.Units.LengthToMillimetres, out section))
                {
                    result.UnresolvedSections.Add(def.Name);
                    section = new GenericSection(def.Name);
                }

                // Beam and shell sections share one id counter, so their ids never collide.
                beams[def.Name] = model.Add(new BeamSectionProperty(++id, def.Name, material, section));
            }

            foreach (EtabsShellProperty def in etabs.ShellProperties.Values)
            {
                // Shell properties without a positive thickness are left out of the shells table,
                // so areas assigned to them are counted as skipped when areas are imported.
                if (!def.Thickness.HasValue || def.Thickness.Value <= 0)
                {
                    result.Warnings.Add("Shell property " + def.Name + " has no thickness and cannot be converted to a shell section.");
                    continue;
                }

                Material material = def.Material != null && materials.TryGetValue(def.Material, out Material m) ? m : Fallback();
                // Thickness is converted to millimetres, not to the target length unit.
                shells[def.Name] = model.Add(new ShellSectionProperty(++id, def.Name, material, def.Thickness.Value * etabs.Units.LengthToMillimetres,
                    MapShellType(def.ModelingType)));
            }

            return (beams, shells);
        }

        private static List<Node> CornerNodes(EtabsArea area, string story, EtabsModel etabs, Func<string, string, Node> nodeFor, Func<string, double, Node> nodeAt, EtabsImportResult result)
        {
            // Floor areas use NodeFor at the story elevation; zBottom and zTop are used only for
            // vertical panels.
            double zTop = etabs.ElevationOf(story);
            double zBottom = etabs.ElevationBelow(story);

            // Vertical areas span from the level below up to this story; explicit
            // level offsets per point take precedence when they are complete.
            if (string.Equals(area.Kind, "PANEL", StringComparison.OrdinalIgnoreCase))
            {
                IReadOnlyList<string> pts = area.Points;
                IReadOnlyList<int> offsets = area.LevelOffsets;
                // When every one of three or four points has a level offset, each corner is placed
                // that many levels below the story.
                if ((pts.Count == 3 || pts.Count == 4) && offsets.Count == pts.Count)
                {
                    var verticalNodes = new List<Node>(pts.Count);
                    for (int i = 0; i < pts.Count; i++)
                    {
                        verticalNodes.Add(nodeAt(pts[i], etabs.ElevationLevelsBelow(story, offsets[i])));
                    }

                    return verticalNodes;
                }
                // Without complete offsets, the first two corners sit on the level below and the
                // remaining ones on the story.
                if (pts.Count == 4)
                {
                    return new List<Node> { nodeAt(pts[0], zBottom), nodeAt(pts[1], zBottom), nodeAt(pts[2], zTop), nodeAt(pts[3], zTop) };
                }
                if (pts.Count == 3)
                {
                    return new List<Node> { nodeAt(pts[0], zBottom), nodeAt(pts[1], zBottom), nodeAt(pts[2], zTop) };
                }

                result.SkippedElements++;
                result.Warnings.Add(string.Format(CultureInfo.InvariantCulture,
                    "Vertical area {0} has {1} corner point(s); only 3 or 4 are supported.", area.Name, pts.Count));
                return null;
            }

            // Repeated consecutive points and a closing point equal to the start are
            // dropped; any polygon with at least three points is kept.
            var ring = new List<string>();
            // Only consecutive repeats are removed; for example, points A, B, B, C, A become the
            // ring A, B, C.
            foreach (string point in area.Points)
            {
                if (ring.Count == 0 || ring[ring.Count - 1] != point)
                {
                    ring.Add(point);
                }
            }

            if (ring.Count > 1 && ring[0] == ring[ring.Count - 1])
            {
                ring.RemoveAt(ring.Count - 1);
            }

            if (ring.Count >= 3)
            {
                return ring.Select(point => nodeFor(point, story)).ToList();
            }

            result.SkippedElements++;
            result.Warnings.Add(string.Format(CultureInfo.InvariantCulture,
                "Area {0} has {1} boundary point(s); at least 3 are required.", area.Name, ring.Count));
            return null;
        }
    }
}
