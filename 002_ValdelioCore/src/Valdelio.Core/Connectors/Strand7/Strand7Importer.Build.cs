/*
 * Converts the scanned raw model into a StructuralModel, in a fixed order: nodes, then sections
 * with shared materials, then beams, plates and links, then supports, loads, combinations and the
 * stage table. Dictionaries map file ids to the created nodes, sections and elements, so later
 * steps can resolve references. An element whose node or property is missing is counted in
 * SkippedElements. A load on a missing target is dropped. Node masses and temperatures search
 * model.Elements, so they must run after every element exists. The local functions share the unit
 * factors and caches computed at the top of Build.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Connectors.Strand7
{
    public static partial class Strand7Importer
    {
        /// <param name="fallbackName">Used for the model name when the file names none.</param>
        private static Strand7ImportResult Build(RawModel raw, Strand7ImportOptions options, string fallbackName)
        {
            var result = new Strand7ImportResult();
            // A null, empty or whitespace title falls back to the name the caller supplied.
            var model = result.Model = new StructuralModel(string.IsNullOrWhiteSpace(raw.Title) ? fallbackName : raw.Title);
            double millimetresPerLength = LengthToMillimetres(raw.LengthUnits);
            // Converts file lengths into the target unit. A metre file (1000) imported into
            // millimetres (1) scales by 1000. A non-positive target is treated as 1, that is
            // millimetres.
            double toModel = millimetresPerLength / (options.TargetLengthToMillimetres > 0 ? options.TargetLengthToMillimetres : 1.0);
            // Used for per-length, per-area and per-volume conversions. For example, a millimetre
            // file gives 0.001.
            double lengthToMetres = millimetresPerLength / 1000.0;
            double toModelForce = ForceUnits.ToKilonewtons(raw.ForceUnits);
            double stressToMegapascals = StressToMegapascals(raw.StressUnits);
            // Plate vector loads are stored in kilopascals, while pressures and moduli use
            // megapascals. A kilopascal file therefore gives 0.001 × 1000 = 1.
            double stressToKilopascals = stressToMegapascals * 1000.0;
            double massToKilograms = MassToKilograms(raw.MassUnits);
            // Converts force per file length into force per metre. With a force factor of 1 and
            // millimetre lengths, the factor is 1 / 0.001 = 1000.
            double toModelPerLength = toModelForce / lengthToMetres;

            var nodes = new Dictionary<int, Node>();
            // Nodes are added in id order, so the model order is deterministic. Each node keeps
            // its file id, and the dictionary maps that id to the model's node.
            foreach (var entry in raw.Nodes.OrderBy(n => n.Key))
                nodes[entry.Key] = model.Add(new Node(entry.Key, entry.Value.X * toModel, entry.Value.Y * toModel, entry.Value.Z * toModel));

            // property tables -> sections and materials
            var materials = new Dictionary<string, Material>(StringComparer.OrdinalIgnoreCase);
            int materialId = 0;
            var beamSections = new Dictionary<int, BeamSectionProperty>();
            // A single counter numbers beam sections first and plate sections after them, so
            // section ids never collide across the two kinds.
            int sectionId = 0;
            foreach (var entry in raw.BeamProperties.OrderBy(p => p.Key))
            {
                var data = entry.Value;
                string sectionName = raw.BeamSectionNames.TryGetValue(entry.Key, out var givenName) ? givenName : $"{Strand7Keywords.BeamSection}{entry.Key}";
                var material = GetMaterial(data);
                // Section dimensions are always converted to millimetres, whatever target unit the
                // nodes use.
                var geometry = ParseSection(sectionName, data, millimetresPerLength);
                beamSections[entry.Key] = model.Add(new BeamSectionProperty(++sectionId, sectionName, material, geometry));
            }
            var shellSections = new Dictionary<int, ShellSectionProperty>();
            foreach (var entry in raw.PlateProperties.OrderBy(p => p.Key))
            {
                var data = entry.Value;
                string sectionName = raw.PlateSectionNames.TryGetValue(entry.Key, out var givenName) ? givenName : $"{Strand7Keywords.PlateSectionPrefix}{entry.Key}";
                var material = GetMaterial(data);
                // A missing thickness becomes 0. A present one is converted to millimetres.
                double thickness = data.TryGetValue(Strand7Keywords.PlateThickness, out var thicknessText) ? ToDouble(thicknessText) * millimetresPerLength : 0;
                // Without a separate bending thickness, the bending thickness equals the membrane
                // thickness.
                double bendingThickness = data.TryGetValue(Strand7Keywords.PlateBendingThickness, out var bendingText) ? ToDouble(bendingText) * millimetresPerLength : thickness;
                var section = new ShellSectionProperty(++sectionId, sectionName, material, thickness, ShellType.ShellKL);
                // BendingThickness is set only when it differs from the thickness by more than
                // 1e-9 mm.
                if (Math.Abs(bendingThickness - thickness) > 1e-9) section.BendingThickness = bendingThickness;
                shellSections[entry.Key] = model.Add(section);
            }

            // stages, inverted: each group keeps the stages it belongs to
            var stageNames = raw.Stages.ToDictionary(s => s.Id, s => s.Name);
            var stagesOfGroup = new Dictionary<int, List<int>>();
            foreach (var stage in raw.Stages)
                foreach (int member in stage.Members)
                {
                    // A group listed in several stages collects all of their ids, in file order.
                    // Tag later sorts these ids and merges them into runs.
                    if (!stagesOfGroup.TryGetValue(member, out var stageIds)) stagesOfGroup[member] = stageIds = new List<int>();
                    stageIds.Add(stage.Id);
                }

            var loadCases = new Dictionary<int, LoadCase>();
            // The mass factor is 1 or 0, taken from the flag the scan read. These cases only reach
            // the combination table at the end; they are not added to the model.
            foreach (var entry in raw.LoadCases)
                loadCases[entry.Key] = new LoadCase(entry.Value.Name, LoadCaseNaming.Infer(entry.Value.Name), LoadCaseType.LinearStatic, entry.Value.CountsMass ? 1.0 : 0.0, Strand7Keywords.Blank);

            // Beams, plates and links share this counter, so element ids are unique and follow
            // that order. Skipped elements consume no number because the checks run before ++seq.
            int seq = 0;
            var beams = new Dictionary<int, BeamElement>();
            foreach (var entry in raw.Beams.OrderBy(b => b.Key))
            {
                var (group, property, n1, n2, reference) = entry.Value;
                // The beam is skipped when either end node is missing.
                if (!nodes.TryGetValue(n1, out var startNode) || !nodes.TryGetValue(n2, out var endNode)) { result.SkippedElements++; continue; }
                if (!beamSections.TryGetValue(property, out var section)) { result.SkippedElements++; continue; }
                // The element id is the sequence number. The file's beam id survives only as the
                // Name.
                var element = new BeamElement(++seq, startNode, endNode, section) { Name = entry.Key.ToString(CultureInfo.InvariantCulture) };
                // The property colour is set first. Tag then applies the group colour only when no
                // colour has been set.
                if (raw.BeamPropertyColours.TryGetValue(property, out int colour)) element.Color = ToRgb(colour);
                // When the beam has no angle row, TryGetValue leaves angle at 0, and Orientation
                // skips the roll.
                raw.BeamAngles.TryGetValue(entry.Key, out double angle);
                var start = startNode.Position; var end = endNode.Position;
                // The reference node is used only when the row had one and that node exists.
                // Otherwise Orientation picks a default direction.
                Vector3 orientation = Orientation(start, end, reference.HasValue && nodes.TryGetValue(reference.Value, out var refNode) ? refNode.Position : (Vector3?)null, angle);
                // ReferenceNodeId is recorded even when that node was not found.
                element.Properties.Add(new BeamOrientationProperties { ReferenceNodeId = reference, Vector = orientation });
                var releases = Releases(raw, entry.Key);
                if (releases != null) element.Properties.Add(releases);
                Tag(element, group);
                beams[entry.Key] = element;
                model.Add(element);
            }

            var shells = new Dictionary<int, ShellElement>();
            // With IncludeAreas off, shells stays empty, so all plate loads, pressures and masses
            // are dropped silently later.
            if (options.IncludeAreas)
                foreach (var entry in raw.Plates.OrderBy(p => p.Key))
                {
                    var (group, property, cornerIds) = entry.Value;
                    if (!shellSections.TryGetValue(property, out var section)) { result.SkippedElements++; continue; }
                    var corners = new List<Node>(cornerIds.Length);
                    // Corner ids with no node are left out rather than skipping the plate.
                    foreach (int nodeId in cornerIds) if (nodes.TryGetValue(nodeId, out var corner)) corners.Add(corner);
                    // At least three distinct nodes are needed. A quad that lost two corners is
                    // skipped. A quad with corners 1, 2, 3, 3 is kept, and the repeated node stays
                    // in its corner list.
                    if (corners.Select(n => n.Id).Distinct().Count() < 3) { result.SkippedElements++; continue; }
                    var element = new ShellElement(++seq, corners, section) { Name = entry.Key.ToString(CultureInfo.InvariantCulture) };
                    if (raw.PlatePropertyColours.TryGetValue(property, out int colour)) element.Color = ToRgb(colour);
                    Tag(element, group);
                    shells[entry.Key] = element;
                    model.Add(element);
                }

            // Links are processed in file order, not sorted by id.
            foreach (var link in raw.Links)
            {
                if (!nodes.TryGetValue(link.N1, out var start) || !nodes.TryGetValue(link.N2, out var end)) { result.SkippedElements++; continue; }
                var element = new LinkElement(++seq, start, end, link.Kind) { Name = link.Id.ToString(CultureInfo.InvariantCulture) };
                // A null freedom text becomes empty. Upper-casing makes the substring checks
                // ignore case.
                string v = (link.Dofs ?? string.Empty).ToUpperInvariant();
                if (link.Kind == LinkKind.Rigid)
                {
                    // A rigid link that names the all-keyword, or names nothing, ties all six
                    // freedoms. Otherwise only the named translations are tied and every rotation
                    // stays free.
                    bool all = v.Contains(Strand7Keywords.LinkAll) || v.Length == 0;
                    element.Dx = all || v.Contains(Strand7Keywords.AxisX);
                    element.Dy = all || v.Contains(Strand7Keywords.AxisY);
                    element.Dz = all || v.Contains(Strand7Keywords.AxisZ);
                    element.Rx = element.Ry = element.Rz = all;
                }
                else
                {
                    // A master-slave link ties each freedom whose code appears anywhere in the
                    // text.
                    element.Dx = v.Contains(Strand7Keywords.FreedomDx); element.Dy = v.Contains(Strand7Keywords.FreedomDy); element.Dz = v.Contains(Strand7Keywords.FreedomDz);
                    element.Rx = v.Contains(Strand7Keywords.FreedomRx); element.Ry = v.Contains(Strand7Keywords.FreedomRy); element.Rz = v.Contains(Strand7Keywords.FreedomRz);
                }
                Tag(element, link.Group);
                model.Add(element);
            }

            // nodal freedom cases -> supports
            int supportId = 0;
            // Freedom cases are visited in ascending order, and supports are numbered straight
            // across them. A node restrained in two cases gets two supports. A missing node is
            // dropped without being counted.
            foreach (int freedomCase in raw.Restraints.Keys.OrderBy(k => k))
                foreach (var (nodeId, dofText) in raw.Restraints[freedomCase])
                    if (nodes.TryGetValue(nodeId, out var at))
                    {
                        string dofs = dofText.ToUpperInvariant();
                        model.Add(new Support(++supportId, at,
                            dofs.Contains(Strand7Keywords.FreedomDx), dofs.Contains(Strand7Keywords.FreedomDy), dofs.Contains(Strand7Keywords.FreedomDz),
                            dofs.Contains(Strand7Keywords.FreedomRx), dofs.Contains(Strand7Keywords.FreedomRy), dofs.Contains(Strand7Keywords.FreedomRz),
                            0, 0, 0, 0, 0, 0) { FreedomCase = freedomCase });
                    }

            // loads
            int pointLoadId = 0;
            foreach (var force in raw.NodeForces)
                if (nodes.TryGetValue(force.Node, out var at))
                    model.Add(new PointLoad(++pointLoadId, at, new Vector3(force.Force[0] * toModelForce, force.Force[1] * toModelForce, force.Force[2] * toModelForce), default, Case(force.LoadCase)));

            foreach (var b in raw.BeamLoads)
                if (beams.TryGetValue(b.Beam, out var member))
                {
                    // Both end magnitudes share one axis and sign, taken from the row's direction
                    // code.
                    Vector3 first = Direction(b.Direction, b.Start * toModelPerLength);
                    Vector3 second = Direction(b.Direction, b.End * toModelPerLength);
                    member.Loads.Add(new LineLoad(Case(b.LoadCase), first, second, 0, 1, b.Local ? LoadAxes.Local : LoadAxes.Global));
                }

            foreach (var s in raw.PlateLoads)
                if (shells.TryGetValue(s.Plate, out var quad))
                {
                    var forcePerArea = new Vector3(s.Values[0] * stressToKilopascals, s.Values[1] * stressToKilopascals, s.Values[2] * stressToKilopascals);
                    // A plate whose property came from a load-patch header receives a two-way load
                    // patch. Every other plate receives a plain area vector load.
                    if (raw.Plates.TryGetValue(s.Plate, out var plate) && raw.LoadPatchProperties.Contains(plate.Property))
                        quad.Loads.Add(new LoadPatch(Case(s.LoadCase), forcePerArea, LoadPatchDistribution.TwoWay));
                    else
                        quad.Loads.Add(new AreaVectorLoad(Case(s.LoadCase), forcePerArea));
                }

            foreach (var p in raw.PlatePressures)
                if (shells.TryGetValue(p.Plate, out var quad)) quad.Loads.Add(new AreaPressureLoad(Case(p.LoadCase), p.Value * stressToMegapascals));

            foreach (var a in raw.PlateMasses)
                if (shells.TryGetValue(a.Plate, out var quad)) quad.Loads.Add(new AddedMassLoad(Case(a.LoadCase), a.Value * massToKilograms / (lengthToMetres * lengthToMetres), MassDistribution.PerArea, null));
            foreach (var b in raw.BeamMasses)
                if (beams.TryGetValue(b.Beam, out var member)) member.Loads.Add(new AddedMassLoad(Case(b.LoadCase), b.Value * massToKilograms / lengthToMetres, MassDistribution.PerLength, null));
            if (raw.NodeMasses.Count > 0)
            {
                var nodeElements = new Dictionary<int, Element>();
                // Each node is mapped to the first element in model.Elements that uses it. A
                // lumped mass goes onto that one element.
                foreach (var element in model.Elements)
                    foreach (var node in element.Nodes) if (!nodeElements.ContainsKey(node.Id)) nodeElements[node.Id] = element;
                int unplaced = 0;
                foreach (var m in raw.NodeMasses)
                    if (nodes.TryGetValue(m.Node, out var node) && nodeElements.TryGetValue(node.Id, out var element))
                        element.Loads.Add(new AddedMassLoad(Case(m.LoadCase), m.Value * massToKilograms, MassDistribution.Lumped, null));
                    else unplaced++;
                // A mass whose node is missing or used by no element is counted. The total is
                // reported as one warning.
                if (unplaced > 0) result.Warnings.Add(string.Format(Strand7Keywords.UnplacedNodeMassesWarning, unplaced));
            }
            if (raw.NodeTemperatures.Count > 0)
            {
                // Temperatures are grouped by load case and then by node. A node repeated within a
                // case keeps its first value.
                var byLoadCase = raw.NodeTemperatures.GroupBy(t => t.LoadCase).ToDictionary(g => g.Key, g => g.GroupBy(t => t.Node).ToDictionary(x => x.Key, x => x.First().Value));
                foreach (var loadCase in byLoadCase)
                    foreach (var element in model.Elements)
                        if (element.Type != ElementType.Link)
                        {
                            double sum = 0; int count = 0;
                            // Each non-link element gets the mean of the temperatures at those of
                            // its nodes that have one. Nodes at 20 and 30 give 25. An element with
                            // none gets no thermal load. The values are not unit-converted.
                            foreach (var node in element.Nodes) if (loadCase.Value.TryGetValue(node.Id, out double v)) { sum += v; count++; }
                            if (count > 0) element.Loads.Add(new ThermalLoad(Case(loadCase.Key), sum / count, 0));
                        }
            }

            // combinations
            var combinations = new List<LoadCombination>();
            foreach (var entry in raw.Combinations)
            {
                var factors = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                foreach (var member in entry.Members)
                {
                    // Factors are keyed by case name, ignoring case. A case repeated in one
                    // combination keeps its last factor, and an unknown case id contributes the
                    // name that Case builds for it.
                    factors[Case(member.LoadCase).Name] = member.Factor;
                }
                combinations.Add(new LoadCombination(entry.Title, factors, LoadCombinationType.LinearAdd));
            }
            // Load cases enter the table in ascending id order.
            result.LoadCombinations = new LoadCombinationTable(loadCases.OrderBy(c => c.Key).Select(c => c.Value), combinations);

            // staging
            result.StagesCsv = BuildStagesCsv(raw);
            return result;

            // One material per distinct name, modulus and density.
            Material GetMaterial(Dictionary<string, string> fields)
            {
                // A missing or blank name falls back to the default material name.
                string materialName = fields.TryGetValue(Strand7Keywords.MaterialName, out var nameText) && !string.IsNullOrWhiteSpace(nameText) ? nameText : Strand7Keywords.DefaultMaterialName;
                // The modulus is read from the main key, then from the alternate key, else it is
                // 0. It is converted to megapascals.
                double modulus = (fields.TryGetValue(Strand7Keywords.Modulus, out var modulusText) ? ToDouble(modulusText) : fields.TryGetValue(Strand7Keywords.ModulusAlternate, out var modulusAlternate) ? ToDouble(modulusAlternate) : 0) * stressToMegapascals;
                double poisson = fields.TryGetValue(Strand7Keywords.PoissonRatio, out var poissonText) ? ToDouble(poissonText) : fields.TryGetValue(Strand7Keywords.PoissonRatioAlternate, out var poissonAlternate) ? ToDouble(poissonAlternate) : 0.2;
                // Density is converted to kilograms per cubic metre. A millimetre file turns 1 kg
                // per cubic millimetre into 1e9.
                double density = fields.TryGetValue(Strand7Keywords.Density, out var densityText) ? ToDouble(densityText) * massToKilograms / (lengthToMetres * lengthToMetres * lengthToMetres) : 0;
                // The key covers name, modulus and density but not Poisson's ratio. Two properties
                // that differ only in that ratio share whichever material was created first.
                string cacheKey = string.Format(Strand7Keywords.MaterialKeyFormat, materialName, modulus, density);
                if (materials.TryGetValue(cacheKey, out var existing)) return existing;
                // A ratio at or below -1, or at or above 0.5, falls back to 0.2. This check runs
                // only when a new material is created.
                if (poisson <= -1 || poisson >= 0.5) poisson = 0.2;
                // Negative modulus and density are clamped to 0. Classification receives the
                // values before clamping.
                var created = model.Add(new Material(++materialId, materialName, Math.Max(0, modulus), poisson, Math.Max(0, density), MaterialClassifier.Classify(materialName, density, modulus), null));
                materials[cacheKey] = created;
                return created;
            }

            // Mark a converted element with its group's colour, categories and construction stages.
            void Tag(Element target, int groupId)
            {
                if (!target.Color.HasValue && raw.GroupColours.TryGetValue(groupId, out int groupColour)) target.Color = ToRgb(groupColour);
                if (raw.GroupPaths.TryGetValue(groupId, out var path) && !string.IsNullOrWhiteSpace(path))
                    target.Properties.Add(new CategoriesProperties(path.Split('\\').Select(part => part.Trim()).Where(part => part.Length > 0)));
                if (raw.Stages.Count > 0 && stagesOfGroup.TryGetValue(groupId, out var stageIds))
                {
                    var staging = new StagingProperties();
                    // Stage ids are merged into consecutive runs. Ids 1, 2, 3 and 5 give the
                    // ranges (1,3) and (5,5).
                    foreach (var (first, last) in CoalesceRuns(stageIds)) staging.Ranges.Add((first, last));
                    foreach (int stageId in stageIds)
                        if (stageNames.TryGetValue(stageId, out var stageName)) staging.StageNames[stageId] = stageName;
                    target.Properties.Add(staging);
                }
            }

            // The imported load case, or a stand-in named after the id.
            LoadCase Case(int caseId) =>
                loadCases.TryGetValue(caseId, out var found) ? found : new LoadCase(Strand7Keywords.LoadCasePrefix + caseId, LoadNature.Other, LoadCaseType.LinearStatic, 0, Strand7Keywords.Blank);
        }

        /// <summary>Build a beam section from the property fields Strand7 carries, in millimetres.</summary>
        private static CrossSection ParseSection(string sectionName, Dictionary<string, string> data, double lengthToMillimetres)
        {
            // When no shape field is present, the default shape keyword is used.
            string construct = data.TryGetValue(Strand7Keywords.SectionShape, out var c) ? c : Strand7Keywords.SectionShapeDefault;
            double width = Dimension(Strand7Keywords.SectionWidth);
            double depth = Dimension(Strand7Keywords.SectionDepth);
            double first = Dimension(Strand7Keywords.Dimension1);
            double second = Dimension(Strand7Keywords.Dimension2);
            double third = Dimension(Strand7Keywords.Dimension3);
            switch (construct)
            {
                case Strand7Keywords.SectionConstructRectangular:
                    // When one of depth and width is zero, the other is used for both, which gives
                    // a square.
                    return new SolidRectangleSection(sectionName, depth > 0 ? depth : width, width > 0 ? width : depth);
                case Strand7Keywords.SectionConstructHollowRectangle:
                    // The two wall values fill in for each other when either is zero.
                    return new HollowRectangleSection(sectionName, depth, width, first > 0 ? first : second, second > 0 ? second : first);
                case Strand7Keywords.SectionConstructCircular:
                    return new SolidCircleSection(sectionName, depth);
                case Strand7Keywords.SectionConstructTube:
                    return new HollowCircleSection(sectionName, depth, first);
                case Strand7Keywords.SectionConstructISection:
                    // The middle value is taken from the third dimension, or from the second when
                    // the third is zero.
                    return new ISection(sectionName, depth, width, width, third > 0 ? third : second, first, first);
                default:
                    // an unmodelled shape: let the section factory read the name, else fall back to the section values
                    if (SectionFactory.TryParse(sectionName, out var parsed) && parsed != null) return parsed;
                    double area = data.TryGetValue(Strand7Keywords.SectionArea, out var areaString) ? ToDouble(areaString) * lengthToMillimetres * lengthToMillimetres : 0;
                    // Areas scale by the square of the length factor and inertias by its fourth
                    // power. A metre file gives 1e6 and 1e12, so 0.01 m² becomes 10000 mm².
                    double pow4 = lengthToMillimetres * lengthToMillimetres * lengthToMillimetres * lengthToMillimetres;
                    double izz = data.TryGetValue(Strand7Keywords.SectionMomentOfInertiaZZ, out var izzString) ? ToDouble(izzString) * pow4 : 0;
                    double iyy = data.TryGetValue(Strand7Keywords.SectionMomentOfInertiaYY, out var iyyString) ? ToDouble(iyyString) * pow4 : 0;
                    double j = data.TryGetValue(Strand7Keywords.SectionTorsionalConstant, out var jString) ? ToDouble(jString) * pow4 : 0;
                    return new ValueSection(sectionName, area, izz, iyy, j);
            }

            // A missing dimension reads as 0. A present one is converted to millimetres.
            double Dimension(string key) => data.TryGetValue(key, out var text) ? ToDouble(text) * lengthToMillimetres : 0;
        }

        /// <summary>The local y axis of a member from its end points, an optional reference point and a roll angle.</summary>
        public static Vector3 Orientation(Vector3 start, Vector3 end, Vector3? reference, double angleDegrees)
        {
            // A zero-length member makes Unit return the global X axis.
            var ex = Unit(end - start);
            Vector3 ey;
            // The reference direction is projected onto the plane normal to the member. A
            // reference point lying on the member line leaves a zero vector, and Unit then returns
            // the global X axis.
            if (reference.HasValue) { var e = reference.Value - start; ey = Unit(e - ex * Dot(e, ex)); }
            else if (Math.Sqrt(ex.X * ex.X + ex.Y * ex.Y) < 1e-8) ey = new Vector3(0, 1, 0);
            else ey = Unit(Cross(new Vector3(0, 0, 1), ex));
            if (Math.Abs(angleDegrees) > 1e-12)
            {
                double radians = angleDegrees * Math.PI / 180.0;
                double cosine = Math.Cos(radians), sine = Math.Sin(radians);
                // Rotates ey about ex by the roll angle. Because ey is perpendicular to ex, the
                // last term is near zero. A 90° roll of Y about X gives Z.
                ey = ey * cosine + Cross(ex, ey) * sine + ex * (Dot(ex, ey) * (1 - cosine));
                ey = Unit(ey);
            }

            return ey;
        }

        /// <summary>The end releases of one beam, or null when it has none.</summary>
        private static ReleaseProperties? Releases(RawModel raw, int id)
        {
            ReleaseProperties? releases = null;
            for (int end = 1; end <= 2; end++)
                if (raw.BeamReleases.TryGetValue((id, end), out var list))
                {
                    releases ??= new ReleaseProperties();
                    bool start = end == 1;
                    foreach (var token in list)
                        switch (token.ToUpperInvariant())
                        {
                            case Strand7Keywords.Dimension3: if (start) releases.PI = true; else releases.PJ = true; break;
                            case Strand7Keywords.Dimension1: if (start) releases.V2I = true; else releases.V2J = true; break;
                            case Strand7Keywords.Dimension2: if (start) releases.V3I = true; else releases.V3J = true; break;
                            case Strand7Keywords.Rotation3: if (start) releases.TI = true; else releases.TJ = true; break;
                            case Strand7Keywords.Rotation1: if (start) releases.M2I = true; else releases.M2J = true; break;
                            case Strand7Keywords.Rotation2: if (start) releases.M3I = true; else releases.M3J = true; break;
                        }
                }

            // A beam whose codes set no flag returns null, the same as a beam with no release
            // rows.
            return releases != null && releases.Any ? releases : null;
        }

        /// <summary>Serialise the construction stages as CSV: one column per stage, one row per group.</summary>
        private static string BuildStagesCsv(RawModel raw)
        {
            // With no stages the CSV is empty, with not even a header line.
            if (raw.Stages.Count == 0) return string.Empty;
            var text = new StringBuilder();
            text.Append(Strand7Keywords.StagesCsvHeader);
            foreach (var stage in raw.Stages) text.Append(',').Append(Csv(stage.Name));
            text.Append('\n');
            // One row per distinct group id, in ascending order, covering every group that appears
            // in any stage.
            foreach (int id in raw.Stages.SelectMany(s => s.Members).Distinct().OrderBy(x => x).ToList())
            {
                // The group path is used as the row label, falling back to the prefix plus the id.
                string name = raw.GroupPaths.TryGetValue(id, out var title) ? title : Strand7Keywords.GroupPrefix + id;
                text.Append(Csv(name));
                // Each cell holds the AxisX keyword when the group belongs to that stage, and
                // Blank otherwise. The columns follow the order in which the stages were read.
                foreach (var stage in raw.Stages) text.Append(',').Append(stage.Members.Contains(id) ? Strand7Keywords.AxisX : Strand7Keywords.Blank);
                text.Append('\n');
            }

            return text.ToString();
        }

        /// <summary>Order indices into runs of consecutive indices.</summary>
        internal static List<(int First, int Last)> CoalesceRuns(List<int> ids)
        {
            var runs = new List<(int First, int Last)>();
            if (ids == null || ids.Count == 0) return runs;
            // Duplicates are removed and the ids sorted first. For example, 5, 1, 2, 2, 3 gives
            // (1,3) and (5,5).
            var distinct = ids.Distinct().OrderBy(i => i).ToList();
            int first = distinct[0], last = distinct[0];
            for (int i = 1; i < distinct.Count; i++)
                if (distinct[i] == last + 1) last = distinct[i];
                else { runs.Add((first, last)); first = last = distinct[i]; }
            runs.Add((first, last));
            return runs;
        }

        /// <summary>A load vector along the named axis; a leading minus sign reverses it.</summary>
        private static Vector3 Direction(string axis, double magnitude)
        {
            // A null axis falls back to Z. The code is trimmed and upper-cased before matching.
            string code = (axis ?? Strand7Keywords.AxisZ).Trim().ToUpperInvariant();
            bool negative = code.StartsWith(Strand7Keywords.NegativePrefix, StringComparison.OrdinalIgnoreCase);
            // The negative prefix is stripped and the sign flipped. So the prefix followed by the
            // Y code, with magnitude 2, gives (0, -2, 0).
            if (negative) code = code.Substring(Strand7Keywords.NegativePrefix.Length);
            double signed = negative ? -magnitude : magnitude;
            if (code == Strand7Keywords.AxisX || code == Strand7Keywords.AxisXAlternate || code == Strand7Keywords.Code1) return new Vector3(signed, 0, 0);
            if (code == Strand7Keywords.AxisY || code == Strand7Keywords.AxisYAlternate || code == Strand7Keywords.Code2) return new Vector3(0, signed, 0);
            // Any code that is neither an X nor a Y code falls through to the Z axis.
            return new Vector3(0, 0, signed);
        }

        /// <summary>Millimetres per unit of the file's length unit; metres when unknown.</summary>
        private static double LengthToMillimetres(string units)
        {
            // The unit text is trimmed and lower-cased before it is compared with the keywords.
            switch ((units ?? Strand7Keywords.LengthMetre).Trim().ToLowerInvariant())
            {
                case Strand7Keywords.LengthMillimetre: return 1;
                case Strand7Keywords.LengthCentimetre: return 10;
                case Strand7Keywords.LengthMetre: return 1000;
                case Strand7Keywords.LengthInch: return 25.4;
                case Strand7Keywords.LengthFoot: return 304.8;
                // An unrecognised length unit is read as metres.
                default: return 1000;
            }
        }

        /// <summary>Megapascals per unit of the file's stress unit; kilopascals when unknown.</summary>
        private static double StressToMegapascals(string units)
        {
            switch ((units ?? Strand7Keywords.StressDefault).Trim().ToLowerInvariant())
            {
                case Strand7Keywords.StressPascal: return 1e-6;
                case Strand7Keywords.StressKilopascal: return 0.001;
                case Strand7Keywords.StressMegapascal: return 1;
                case Strand7Keywords.StressGigapascal: return 1000;
                // Psi and ksi use 6894.757 Pa per psi, expressed here in megapascals.
                case Strand7Keywords.StressPsi: return 0.006894757;
                case Strand7Keywords.StressKsi: return 6.894757;
                // An unrecognised stress unit is read as kilopascals.
                default: return 0.001;
            }
        }

        /// <summary>Kilograms per unit of the file's mass unit; kilograms when unknown.</summary>
        private static double MassToKilograms(string units)
        {
            switch ((units ?? Strand7Keywords.MassKilogram).Trim().ToLowerInvariant())
            {
                case "g": return 0.001;
                case Strand7Keywords.MassKilogram: return 1;
                case "t":
                case Strand7Keywords.MassTonne: return 1000;
                case Strand7Keywords.MassPound:
                case Strand7Keywords.MassPoundAlternate: return 0.45359237;
                case Strand7Keywords.MassSlug: return 14.5939;
                // An unrecognised mass unit is read as kilograms.
                default: return 1;
            }
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        private static double Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>The unit vector along <paramref name="v"/>, or the X axis for a zero vector.</summary>
        private static Vector3 Unit(Vector3 v)
        {
            double length = Math.Sqrt(Dot(v, v));
            // The negated comparison also catches a NaN length, which returns the X axis as well.
            if (!(length > 1e-12)) return new Vector3(1, 0, 0);
            return v * (1.0 / length);
        }

        /// <summary>A Strand7 colour code (red in the low byte) as an opaque colour.</summary>
        internal static RgbColor? ToRgb(int colour) =>
            new RgbColor((byte)(colour & 255), (byte)(colour >> 8 & 255), (byte)(colour >> 16 & 255), 255);
    }
}
