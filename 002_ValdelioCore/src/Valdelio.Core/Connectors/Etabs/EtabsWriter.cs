/*
 * Turns a structural model into the text of an ETABS .e2k file, written as a sequence of keyword
 * tables: units and preferences, storeys, points, materials, sections, frame and area connectivity
 * and assignments, supports, groups, load patterns, loads and combinations. A LevelStack is built
 * first and decides the storey of every node. The connectivity, assignment, support and load rows
 * all read that storey. Frame and area labels are handed out once per call by NameAllocator and
 * reused by every later table through dictionaries keyed by element. OutputBuilder buffers each
 * table's rows and drops any table that ends up empty, so the writer can open every table
 * unconditionally. Lengths, forces and derived quantities pass through local conversion functions
 * built from the chosen output units.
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
using Valdelio.Core.Sap2000;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Connectors.Etabs
{
    /// <summary>
    /// Writes a <see cref="StructuralModel"/> as an ETABS text file (.e2k).
    /// </summary>
    public static class EtabsWriter
    {
        /// <summary>Scale applied to stresses and pressures before the unit conversion.</summary>
        private const double StressScale = 1000.0;

        /// <summary>Kilonewtons per kilogram under standard gravity.</summary>
        private const double KilonewtonsPerKilogram = 0.00980665;

        /// <summary>Metres per millimetre.</summary>
        private const double MetresPerMillimetre = 0.001;

        /// <summary>
        /// Serialises <paramref name="model"/> to an e2k string.
        /// </summary>
        public static string Write(StructuralModel model, EtabsWriteOptions options = null)
        {
            // The full overload still builds the storey table; it is simply dropped here.
            IReadOnlyList<EtabsStoryRow> ignored;
            return Write(model, options, out ignored);
        }

        /// <summary>
        /// Serialises <paramref name="model"/> to an e2k string, also returning the complete
        /// storey table that was written.
        /// </summary>
        /// <remarks>
        /// The returned table is the one the file defines, with each storey's elevation and its
        /// height above the storey below. It is returned rather than re-derived by the caller
        /// because only the writer knows which storeys had to be added to place every node.
        /// </remarks>
        public static string Write(
            StructuralModel model, EtabsWriteOptions options, out IReadOnlyList<EtabsStoryRow> stories)
        {
            // A null options argument falls back to default options, so every later read of
            // options needs no null check.
            if (options == null)
                options = new EtabsWriteOptions();

            // lengthToMetres converts model lengths (node coordinates and level elevations) to
            // metres, and lengthToEtabs converts metres to the output unit, so a coordinate takes
            // both factors: 2500 model units with lengthToMetres 0.001 written in centimetres
            // gives 2500 × 0.001 × 100 = 250.
            var lengthToMetres = options.ModelLengthToMetres;
            var (lengthKeyword, lengthToEtabs) = LengthUnitOf(options.LengthUnit);
            // LengthUnitOf and ForceUnitOf return keyword and factor as one pair, so the units row
            // always names the units the factors convert to, including the metre and kilonewton
            // fallbacks.
            var (forceKeyword, forceToEtabs) = ForceUnitOf(options.ForceUnit);

            var o = new OutputBuilder();

            o.Table(Keywords.FileHeader);
            o.Row(Keywords.Units, Quote(forceKeyword), Quote(lengthKeyword), Quote(Keywords.TemperatureUnit));

            if (!string.IsNullOrWhiteSpace(options.Title1))
                o.Row(Keywords.Title1, Quote(options.Title1));
            if (!string.IsNullOrWhiteSpace(options.Title2))
                o.Row(Keywords.Title2, Quote(options.Title2));

            // The merge tolerance is held in millimetres and goes through LengthFromMillimetres; 1
            // mm written in metres becomes 0.001.
            o.Row(Keywords.Preference, Keywords.MergeTolerance, Number(LengthFromMillimetres(options.MergeToleranceMm)));

            if (!string.IsNullOrWhiteSpace(options.LiveLoadReductionMethod))
                o.Row(Keywords.LiveLoadReduction, Keywords.ReductionMethod,
                      Quote(options.LiveLoadReductionMethod), Keywords.UseDefaultMinimum, Quote(Keywords.Yes));

            // The stack must exist before any point, frame, area, support or load row is written,
            // because each of those rows names a storey it resolves.
            var stack = LevelStack.Build(model, options, lengthToMetres);

            o.Table(Keywords.Stories);
            // Storeys come highest first because SetStories sorts them by descending elevation; a
            // storey's position in this order is the index the connectivity offsets count with.
            foreach (var (storyName, storyElevation) in stack.Stories)
                o.Row(Keywords.Story, Quote(storyName), Keywords.Elevation, Number(Length(storyElevation)));

            var rows = new List<EtabsStoryRow>(stack.Stories.Count);
            for (int i = 0; i < stack.Stories.Count; i++)
            {
                var (name, elevation) = stack.Stories[i];
                // Each storey's height is its elevation minus that of the next storey down, and
                // the lowest storey gets 0: storeys at 6, 3 and 0 m give heights 3, 3 and 0. Both
                // values are converted to output length units before being returned.
                var height = i < stack.Stories.Count - 1 ? elevation - stack.Stories[i + 1].Elevation : 0.0;
                rows.Add(new EtabsStoryRow(name, Length(elevation), Length(height)));
            }
            stories = rows;

            o.Table(Keywords.PointCoordinates);
            // Nodes are written in ascending Id order so the point table does not depend on the
            // order the model stores them.
            foreach (var node in model.Nodes.OrderBy(n => n.Id))
            {
                // The third value is how far the node lies below its storey, storey elevation
                // minus node elevation in metres, then converted: a node at 2.5 m on a storey at
                // 3.0 m gets 0.5, a node on its storey gets 0, and without authored levels a node
                // at 3 m on the base storey at 0 gets −3.
                o.Row(Keywords.Point,
                    Quote(node.Id.ToString()),
                    Number(Length(node.Position.X * lengthToMetres)),
                    Number(Length(node.Position.Y * lengthToMetres)),
                    Number(Length(stack.ElevationOf(stack.StoryOf(node)) - node.Position.Z * lengthToMetres)));
            }

            o.Table(Keywords.Materials);
            // Materials are grouped by name with default string equality and only the first of
            // each name is written, so a second material sharing a name contributes no row.
            foreach (var material in model.Materials
                .GroupBy(m => m.Name)
                .Select(g => g.First()))
            {
                // The modulus and weight density go through the local conversion functions below;
                // Poisson's ratio has no unit and is written as is.
                o.Row(Keywords.Material,
                    Quote(material.Name),
                    Keywords.Type, Quote(MaterialTypeName(material.Type)),
                    Keywords.ElasticModulus, Number(Modulus(material.YoungsModulus)),
                    Keywords.PoissonsRatio, Number(material.PoissonsRatio),
                    Keywords.WeightPerVolume, Number(WeightDensity(material.Density)));
            }

            o.Table(Keywords.FrameSections);
            foreach (var group in model.Properties.OfType<BeamSectionProperty>().GroupBy(p => p.Name).Select(g => g.First()))
            {
                // Shape and dimensions come from Sap2000Writer.ResolveBeamSection; every dimension
                // is treated as millimetres here.
                var (shape, depth, width, flangeThickness, webThickness) = Sap2000Writer.ResolveBeamSection(group.Section);
                var record = new List<string>
                {
                    Keywords.FrameSection, Quote(group.Name),
                    Keywords.Material, Quote(group.Material.Name),
                    Keywords.Shape, Quote(shape)
                };
                // A dimension is written only when positive, so a shape that reports zero for
                // width, flange or web carries just the dimensions it has, each key followed by
                // its converted value.
                if (depth > 0.0)           { record.Add(Keywords.Depth);           record.Add(Number(LengthFromMillimetres(depth))); }
                if (width > 0.0)           { record.Add(Keywords.Width);           record.Add(Number(LengthFromMillimetres(width))); }
                if (flangeThickness > 0.0) { record.Add(Keywords.FlangeThickness); record.Add(Number(LengthFromMillimetres(flangeThickness))); }
                if (webThickness > 0.0)    { record.Add(Keywords.WebThickness);    record.Add(Number(LengthFromMillimetres(webThickness))); }
                o.Row(record.ToArray());
            }

            o.Table(Keywords.ShellSections);
            // Every shell section is written with the slab property type whatever its shell type,
            // and its thickness is taken as millimetres; as with frames, the first property of
            // each name wins.
            foreach (var group in model.Properties.OfType<ShellSectionProperty>().GroupBy(p => p.Name).Select(g => g.First()))
                o.Row(Keywords.ShellSection,
                    Quote(group.Name),
                    Keywords.PropertyType, Quote(Keywords.Slab),
                    Keywords.Material, Quote(group.Material.Name),
                    Keywords.ShellType, Quote(ShellTypeName(group.Type)),
                    Keywords.Thickness, Number(LengthFromMillimetres(group.Thickness)));

            // Cast requires every line element to be a BeamElement and every area element a
            // ShellElement; any other type throws InvalidCastException when the lists are built.
            var beams = model.LineElements.Cast<BeamElement>().ToList();
            var shells = model.AreaElements.Cast<ShellElement>().ToList();

            // Fresh counters on every Write: an element's label must not depend on how many
            // files the model was written to before.
            var frameNames = new NameAllocator();
            var areaNames = new NameAllocator();
            // Labels are allocated in list order while each dictionary is built, so the first
            // column gets the column prefix plus 1 and the first beam the beam prefix plus 1, each
            // prefix counting on its own.
            var beamNames = beams.ToDictionary(b => b, FrameName);
            var shellNames = shells.ToDictionary(s => s, AreaName);
            // A frame belongs to the storey of its end node; the start node's storey is then
            // expressed as an offset in the connectivity table.
            var beamStories = beams.ToDictionary(b => b, FrameStory);

            // A shell sits on its assigned level when none of its nodes lies above it, otherwise
            // on the highest storey of its nodes. A triangle or quadrilateral whose nodes lie on
            // other storeys carries each node's storey offset.
            var shellStories = new Dictionary<ShellElement, string>();
            var shellOffsets = new Dictionary<ShellElement, List<int>>();
            foreach (var shell in shells)
            {
                // Each node's storey comes from the stack, and IndexOf turns it into a position in
                // the highest-first list, so a smaller index means a higher storey.
                var nodeStories = shell.Nodes.Select(stack.StoryOf).ToList();
                // The node storey with the smallest index is the highest; a shell with no nodes
                // would make First throw.
                var topStory = nodeStories.OrderBy(stack.IndexOf).First();
                var assigned = stack.ResolveLevel(LevelOf(shell));
                // The assigned level is kept only when every node sits on it or below it (index
                // not smaller): assigned index 2 with nodes on 2 and 3 keeps it, nodes on 1 and 2
                // move the shell to storey 1. A missing or unknown level falls back to the top
                // storey.
                var story = assigned != null && nodeStories.All(ns => stack.IndexOf(ns) >= stack.IndexOf(assigned))
                    ? assigned
                    : topStory;
                shellStories[shell] = story;
                var spansStories = nodeStories.Any(ns => ns != story);
                // Offsets are each node's storey index minus the shell's, so they are zero or
                // positive counts of storeys below: a shell on index 1 with nodes on 1, 1, 2, 2
                // gets 0, 0, 1, 1. Shells with another node count, or with every node on one
                // storey, get null.
                shellOffsets[shell] = spansStories && (shell.Nodes.Count == 3 || shell.Nodes.Count == 4)
                    ? nodeStories.Select(ns => stack.IndexOf(ns) - stack.IndexOf(story)).ToList()
                    : null;
            }

            o.Table(Keywords.FrameConnectivity);
            foreach (var beam in beams)
            {
                // The offset counts how many storeys the start node lies below the frame's storey,
                // which is the end node's: start on index 3 and end on index 2 gives 1, and a
                // start above the end gives a negative number.
                var offset = stack.IndexOf(stack.StoryOf(beam.Start)) - stack.IndexOf(beamStories[beam]);

                o.Row(Keywords.Line,
                    Quote(beamNames[beam]),
                    Orientation(beam),
                    Quote(beam.Start.Id.ToString()),
                    Quote(beam.End.Id.ToString()),
                    offset.ToString(CultureInfo.InvariantCulture),
                    Keywords.FrameConnectivitySuffix);
            }

            o.Table(Keywords.AreaConnectivity);
            foreach (var shell in shells)
            {
                var offsets = shellOffsets[shell];

                var record = new List<string>
                {
                    Keywords.Area, Quote(shellNames[shell])
                };
                // The keyword chosen here marks whether per-node storey offsets follow the node
                // labels; when they do, they are appended in the same node order.
                record.Add(offsets != null ? Keywords.AreaWithOffsets : Keywords.AreaWithoutOffsets);
                record.Add(shell.Nodes.Count.ToString(CultureInfo.InvariantCulture));
                foreach (var node in shell.Nodes)
                    record.Add(Quote(node.Id.ToString()));
                if (offsets != null)
                    foreach (var offset in offsets)
                        record.Add(offset.ToString(CultureInfo.InvariantCulture));
                o.Row(record.ToArray());
            }

            o.Table(Keywords.FrameAssigns);
            foreach (var beam in beams)
            {
                var row = new List<string>
                {
                    Keywords.LineAssign, Quote(beamNames[beam]), Quote(beamStories[beam]),
                    Keywords.Section, Quote(beam.Property.Name)
                };
                // Code 10 is what JustificationCode returns for anything outside the nine grid
                // positions, and only codes 1 to 9 are written as a cardinal point.
                var justification = JustificationCode(beam.Justification);
                if (justification != 10)
                {
                    row.Add(Keywords.CardinalPoint);
                    row.Add(justification.ToString(CultureInfo.InvariantCulture));
                }
                // Rotations within 1e-9 degrees of zero count as none and are omitted.
                if (Math.Abs(beam.RotationDegrees) > 1e-9)
                {
                    row.Add(Keywords.Angle);
                    row.Add(Number(beam.RotationDegrees));
                }
                // Releases returns null when the beam has no release property or nothing is
                // released, and then no releases pair is written.
                var releases = Releases(beam);
                if (releases != null)
                {
                    row.Add(Keywords.Releases);
                    row.Add(Quote(releases));
                }
                // Stiffness modifiers, if present, are appended as prefixed key and value pairs at
                // the end of the row.
                AddModifiers(row, beam);

                o.Row(row.ToArray());
            }

            o.Table(Keywords.AreaAssigns);
            foreach (var shell in shells)
            {
                var row = new List<string>
                {
                    Keywords.AreaAssign, Quote(shellNames[shell]), Quote(shellStories[shell]),
                    Keywords.Section, Quote(shell.Property.Name)
                };
                AddModifiers(row, shell);

                o.Row(row.ToArray());
            }

            // Supports, groups and loads reuse the stack and the label dictionaries, so every
            // label and storey matches what the earlier tables wrote.
            WriteSupports(o, model, stack, lengthToEtabs, forceToEtabs);
            WriteGroups(o, beams, beamNames, shells, shellNames);

            // Every case a combination refers to must be defined, even when no load uses it.
            var loadCases = CollectLoadCases(model);
            // A case named by a combination but missing from the collected cases is added as a
            // linear static case whose nature LoadCaseNaming.Infer derives from its name. The
            // match is case-insensitive, so a name differing only in letter case reuses the
            // existing case.
            foreach (var combination in options.Combinations)
                foreach (var caseName in combination.Factors.Keys)
                    if (!loadCases.Any(lc => string.Equals(lc.Name, caseName, StringComparison.OrdinalIgnoreCase)))
                        loadCases.Add(new LoadCase(caseName, LoadCaseNaming.Infer(caseName), LoadCaseType.LinearStatic, 0.0, string.Empty));

            // The pattern table is opened only when there is a case; each pattern's type keyword
            // comes from NatureName.
            if (loadCases.Count > 0)
            {
                o.Table(Keywords.LoadPatterns);
                foreach (var loadCase in loadCases)
                    o.Row(Keywords.LoadPattern, Quote(loadCase.Name), Keywords.Type, Quote(NatureName(loadCase.Nature)));
            }

            // WriteLoads needs the element labels and storeys computed above and opens each of its
            // three load tables only when it has rows.
            WriteLoads(o, beams, beamNames, beamStories, shells, shellNames, shellStories, model, stack, lengthToEtabs, forceToEtabs);

            if (options.Combinations.Count > 0)
            {
                o.Table(Keywords.Combinations);
                foreach (var combination in options.Combinations)
                {
                    // Each combination gets one header row with its linear type, then one row per
                    // case with its scale factor; factors carry no unit and are written
                    // unconverted.
                    o.Row(Keywords.Combo, Quote(combination.Name), Keywords.Type, Quote(Keywords.LinearComboType));
                    foreach (var factor in combination.Factors)
                        o.Row(Keywords.Combo, Quote(combination.Name),
                              Keywords.LoadCaseKey, Quote(factor.Key),
                              Keywords.ScaleFactor, Number(factor.Value));
                }
            }

            return o.ToString();

            // Length expects metres, so model coordinates must already be multiplied by
            // lengthToMetres.
            double Length(double metres) => metres * lengthToEtabs;

            double LengthFromMillimetres(double millimetres) => millimetres * MetresPerMillimetre * lengthToEtabs;

            // The modulus is scaled by StressScale, then by force units over squared length units:
            // 30 in kilonewtons and metres gives 30 × 1000 = 30000, and in newtons and millimetres
            // gives 30 × 1000 × 1000 / (1000 × 1000) = 30.
            double Modulus(double modulus) => modulus * StressScale * forceToEtabs / (lengthToEtabs * lengthToEtabs);

            // Mass density becomes weight per volume through standard gravity: 2500 in kilonewtons
            // and metres gives 2500 × 0.00980665 = 24.516625, and switching to millimetres also
            // divides by 1000 cubed.
            double WeightDensity(double density)
                => density * KilonewtonsPerKilogram * forceToEtabs / (lengthToEtabs * lengthToEtabs * lengthToEtabs);

            // Frame labels use the column prefix when Orientation classes the element as a column,
            // otherwise the beam prefix.
            string FrameName(BeamElement element)
                => frameNames.Allocate(Orientation(element) == Keywords.Column ? Keywords.ColumnPrefix : Keywords.BeamPrefix);

            string AreaName(ShellElement element) => areaNames.Allocate(Keywords.AreaPrefix);

            string FrameStory(BeamElement element) => stack.StoryOf(element.End);
        }

        /// <summary>
        /// Writes the spring properties and the restraint assignments of the supports of the
        /// lowest freedom case.
        /// </summary>
        private static void WriteSupports(
            OutputBuilder o, StructuralModel model, LevelStack stack, double lengthToEtabs, double forceToEtabs)
        {
            // Only the supports of the lowest freedom case number are written; with no supports
            // the fallback of 1 matches nothing, and the method returns below.
            var freedomCase = model.Supports.Count > 0 ? model.Supports.Min(s => s.FreedomCase) : 1;
            // A support with no restraint and no spring has nothing to write and is dropped.
            var supports = model.Supports
                .Where(s => s.FreedomCase == freedomCase && (s.Tx || s.Ty || s.Tz || s.Rx || s.Ry || s.Rz || s.HasSpring))
                .ToList();
            // When nothing remains, neither the spring table nor the point assignment table is
            // opened.
            if (supports.Count == 0)
                return;

            var springs = supports.Where(s => s.HasSpring).ToList();
            if (springs.Count > 0)
            {
                o.Table(Keywords.SpringProperties);
                // Each spring property is named from the spring prefix and the node Id, the same
                // name the point assignment below refers to.
                foreach (var support in springs)
                    o.Row(Keywords.SpringProperty, Quote(Keywords.SpringPrefix + support.Node.Id.ToString()),
                          Keywords.TranslationX, Number(TranslationalStiffness(support.Kx)),
                          Keywords.TranslationY, Number(TranslationalStiffness(support.Ky)),
                          Keywords.TranslationZ, Number(TranslationalStiffness(support.Kz)),
                          Keywords.RotationX, Number(RotationalStiffness(support.Krx)),
                          Keywords.RotationY, Number(RotationalStiffness(support.Kry)),
                          Keywords.RotationZ, Number(RotationalStiffness(support.Krz)));
            }

            o.Table(Keywords.PointAssigns);
            foreach (var support in supports)
            {
                var row = new List<string>
                {
                    Keywords.PointAssign, Quote(support.Node.Id.ToString()), Quote(stack.StoryOf(support.Node))
                };
                // An empty restraint string means the support has only a spring, and the
                // restraints pair is then left out.
                var restraints = Restraints(support);
                if (restraints.Length > 0)
                {
                    row.Add(Keywords.Restraints);
                    row.Add(Quote(restraints));
                }
                if (support.HasSpring)
                {
                    row.Add(Keywords.Spring);
                    row.Add(Quote(Keywords.SpringPrefix + support.Node.Id.ToString()));
                }
                o.Row(row.ToArray());
            }

            // Translational stiffness is divided by the length factor and rotational stiffness
            // multiplied by it: 1000 in kilonewtons and metres becomes 1 when written in
            // kilonewtons and millimetres for translation, and 1000000 for rotation.
            double TranslationalStiffness(double stiffness) => stiffness * forceToEtabs / lengthToEtabs;

            double RotationalStiffness(double stiffness) => stiffness * forceToEtabs * lengthToEtabs;
        }

        /// <summary>
        /// Writes one group assignment per category of each frame and shell.
        /// </summary>
        private static void WriteGroups(
            OutputBuilder o,
            List<BeamElement> beams, Dictionary<BeamElement, string> beamNames,
            List<ShellElement> shells, Dictionary<ShellElement, string> shellNames)
        {
            // Assignments are collected first so the group table is opened only when at least one
            // exists; the kind token reuses the connectivity keywords for frames and areas.
            var assignments = new List<(string Group, string Kind, string Name)>();
            foreach (var beam in beams)
                foreach (var group in GroupsOf(beam))
                    assignments.Add((group, Keywords.Line, beamNames[beam]));
            foreach (var shell in shells)
                foreach (var group in GroupsOf(shell))
                    assignments.Add((group, Keywords.Area, shellNames[shell]));

            if (assignments.Count == 0)
                return;

            o.Table(Keywords.GroupAssigns);
            // One row is written per category per element, with every frame before every area: an
            // element in three categories gives three rows.
            foreach (var (group, kind, name) in assignments)
                o.Row(Keywords.Group, Quote(group), kind, Quote(name));
        }

        /// <summary>
        /// Writes the frame, area and point loads. Tables without rows are left out.
        /// </summary>
        private static void WriteLoads(
            OutputBuilder o,
            List<BeamElement> beams, Dictionary<BeamElement, string> beamNames, Dictionary<BeamElement, string> beamStories,
            List<ShellElement> shells, Dictionary<ShellElement, string> shellNames, Dictionary<ShellElement, string> shellStories,
            StructuralModel model, LevelStack stack,
            double lengthToEtabs, double forceToEtabs)
        {
            var frameLoads = new List<string[]>();
            foreach (var beam in beams)
            {
                // Only line loads give force rows here; thermal loads are gathered in a second
                // pass so they follow every force row.
                foreach (var load in beam.Loads.OfType<LineLoad>())
                {
                    // Components yields one entry per non-zero axis, so a load with X and Z parts
                    // becomes two rows under the same pattern.
                    foreach (var (direction, start, end) in Components(load.ForcePerLengthStart, load.ForcePerLengthEnd, load.Axes))
                    {
                        var row = new List<string>
                        {
                            Keywords.LineLoad, Quote(beamNames[beam]), Quote(beamStories[beam]),
                            Keywords.Type, Quote(Keywords.ForceLoadType),
                            Keywords.Direction, Quote(direction),
                            Keywords.Pattern, Quote(load.CaseName)
                        };
                        // A single value is written only when start and end agree within 1e-12 and
                        // the load spans the whole member (start at or below 0, end at or above
                        // 1). Otherwise start and end values with relative positions are written:
                        // −5 at both ends from 0 to 1 gives one value, the same load from 0.2 to 1
                        // gives four.
                        if (Math.Abs(start - end) < 1e-12 && load.StartPosition <= 0.0 && load.EndPosition >= 1.0)
                        {
                            row.Add(Keywords.Value);
                            row.Add(Number(ForcePerLength(start)));
                        }
                        else
                        {
                            row.Add(Keywords.StartValue);
                            row.Add(Number(ForcePerLength(start)));
                            row.Add(Keywords.EndValue);
                            row.Add(Number(ForcePerLength(end)));
                            row.Add(Keywords.RelativeStart);
                            row.Add(Number(load.StartPosition));
                            row.Add(Keywords.RelativeEnd);
                            row.Add(Number(load.EndPosition));
                        }
                        frameLoads.Add(row.ToArray());
                    }
                }
            }
            // This second pass appends each thermal row after all force rows, across all beams.
            foreach (var beam in beams)
            {
                foreach (var load in beam.Loads.OfType<ThermalLoad>())
                    frameLoads.Add(new[]
                    {
                        Keywords.LineLoad, Quote(beamNames[beam]), Quote(beamStories[beam]),
                        Keywords.Type, Quote(Keywords.TemperatureLoadType),
                        Keywords.Pattern, Quote(load.CaseName),
                        Keywords.TemperatureChange, Number(load.TemperatureChange)
                    });
            }
            if (frameLoads.Count > 0)
            {
                o.Table(Keywords.FrameLoads);
                foreach (var row in frameLoads)
                    o.Row(row);
            }

            var areaLoads = new List<string[]>();
            foreach (var shell in shells)
            {
                foreach (var load in shell.Loads)
                {
                    Vector3 forcePerArea;
                    // Vector loads, patches and added masses reduce to a force-per-area vector
                    // split into axis rows below. Pressures are added as a single pressure row.
                    // Any other kind, thermal loads included, is skipped in this pass.
                    switch (load)
                    {
                        case AreaVectorLoad vectorLoad:
                            forcePerArea = vectorLoad.ForcePerArea;
                            break;
                        case LoadPatch patch:
                            forcePerArea = patch.ForcePerArea;
                            break;
                        case AddedMassLoad massLoad:
                            var directionLength = massLoad.Direction.Length;
                            // A zero-length direction cannot be normalised, so such an added mass
                            // load is skipped.
                            if (directionLength < 1e-12)
                                continue;
                            // The mass is turned into weight by standard gravity and spread along
                            // the unit direction: value 100 with direction (0, 0, −2) gives (0, 0,
                            // −0.980665).
                            forcePerArea = massLoad.Direction * (massLoad.Value * KilonewtonsPerKilogram / directionLength);
                            break;
                        case AreaPressureLoad pressureLoad:
                            // The pressure gets the same StressScale as material moduli before the
                            // force-per-area conversion, so 2 written in kilonewtons and metres
                            // becomes 2000.
                            areaLoads.Add(new[]
                            {
                                Keywords.AreaLoad, Quote(shellNames[shell]), Quote(shellStories[shell]),
                                Keywords.Direction, Quote(Keywords.PressureDirection),
                                Keywords.Pattern, Quote(pressureLoad.CaseName),
                                Keywords.Value, Number(ForcePerArea(pressureLoad.Pressure * StressScale))
                            });
                            continue;
                        default:
                            continue;
                    }

                    // Area vectors are split on global axes; passing the vector as both start and
                    // end makes the two equal, so only the start value is used.
                    foreach (var (direction, value, _) in Components(forcePerArea, forcePerArea, LoadAxes.Global))
                        areaLoads.Add(new[]
                        {
                            Keywords.AreaLoad, Quote(shellNames[shell]), Quote(shellStories[shell]),
                            Keywords.Direction, Quote(direction),
                            Keywords.Pattern, Quote(load.CaseName),
                            Keywords.Value, Number(ForcePerArea(value))
                        });
                }
            }
            foreach (var shell in shells)
            {
                // Thermal rows for shells are appended after every area force and pressure row.
                foreach (var load in shell.Loads.OfType<ThermalLoad>())
                    areaLoads.Add(new[]
                    {
                        Keywords.AreaLoad, Quote(shellNames[shell]), Quote(shellStories[shell]),
                        Keywords.Type, Quote(Keywords.TemperatureLoadType),
                        Keywords.Pattern, Quote(load.CaseName),
                        Keywords.TemperatureChange, Number(load.TemperatureChange)
                    });
            }
            if (areaLoads.Count > 0)
            {
                o.Table(Keywords.AreaLoads);
                foreach (var row in areaLoads)
                    o.Row(row);
            }

            var pointLoads = new List<string[]>();
            // The foreach casts every model load to a point load, so any other kind in model.Loads
            // throws InvalidCastException.
            foreach (StructuralModels.PointLoad load in model.Loads)
            {
                // Each non-zero global component becomes its own row, placed on the storey of the
                // loaded node.
                foreach (var (direction, value, _) in Components(load.Force, load.Force, LoadAxes.Global))
                    pointLoads.Add(new[]
                    {
                        Keywords.PointLoad, Quote(load.Node.Id.ToString()), Quote(stack.StoryOf(load.Node)),
                        Keywords.Direction, Quote(direction),
                        Keywords.Pattern, Quote(load.CaseName),
                        Keywords.Value, Number(Force(value))
                    });
            }
            if (pointLoads.Count > 0)
            {
                o.Table(Keywords.PointLoads);
                foreach (var row in pointLoads)
                    o.Row(row);
            }

            // Force, ForcePerLength and ForcePerArea divide by zero, one or two powers of the
            // length factor: 10 per metre written in kilonewtons and millimetres becomes 0.01.
            double Force(double force) => force * forceToEtabs;

            double ForcePerLength(double force) => force * forceToEtabs / lengthToEtabs;

            double ForcePerArea(double force) => force * forceToEtabs / (lengthToEtabs * lengthToEtabs);
        }

        /// <summary>The first non-blank level an element's level properties name, or null.</summary>
        private static string LevelOf(Element element)
            => element.Properties.OfType<LevelProperties>()
                .Select(p => p.Level)
                .FirstOrDefault(level => !string.IsNullOrWhiteSpace(level));

        /// <summary>
        /// The non-zero components of a start/end vector pair, with the direction token of
        /// <paramref name="axes"/>.
        /// </summary>
        private static IEnumerable<(string Direction, double Start, double End)> Components(
            Vector3 start, Vector3 end, LoadAxes axes)
        {
            // Local axes map to the local axis tokens and any other axes value maps to the global
            // tokens.
            var x = axes == LoadAxes.Local ? Keywords.LocalAxis1 : Keywords.GlobalX;
            var y = axes == LoadAxes.Local ? Keywords.LocalAxis2 : Keywords.GlobalY;
            var z = axes == LoadAxes.Local ? Keywords.LocalAxis3 : Keywords.GlobalZ;

            // A component is yielded when either end is non-zero under exact comparison, so a load
            // zero at one end and non-zero at the other still gives its row; components come in X,
            // Y, Z order.
            if (start.X != 0.0 || end.X != 0.0)
                yield return (x, start.X, end.X);
            if (start.Y != 0.0 || end.Y != 0.0)
                yield return (y, start.Y, end.Y);
            if (start.Z != 0.0 || end.Z != 0.0)
                yield return (z, start.Z, end.Z);
        }

        private static void AddModifiers(List<string> row, Element element)
        {
            // Only the first stiffness modifier property is used; later ones on the same element
            // are ignored.
            var modifiers = element.Properties.OfType<StiffnessModifierProperties>().FirstOrDefault();
            if (modifiers == null)
                return;

            foreach (var factor in modifiers.Factors)
            {
                // Each factor becomes the modifier prefix plus its name, followed by its value, in
                // the dictionary's enumeration order.
                row.Add(Keywords.ModifierPrefix + factor.Key);
                row.Add(Number(factor.Value));
            }
        }

        /// <summary>The released degrees of freedom of a beam, or null when none is released.</summary>
        private static string Releases(BeamElement beam)
        {
            // Only the first release property counts, and its Any flag returns null early when
            // nothing is released.
            var release = beam.Properties.OfType<ReleaseProperties>().FirstOrDefault();
            if (release == null || !release.Any)
                return null;

            var released = new List<string>();
            Add(release.PI, Keywords.ReleasePI);
            Add(release.V2I, Keywords.ReleaseV2I);
            Add(release.V3I, Keywords.ReleaseV3I);
            Add(release.TI, Keywords.ReleaseTI);
            Add(release.M2I, Keywords.ReleaseM2I);
            Add(release.M3I, Keywords.ReleaseM3I);
            Add(release.PJ, Keywords.ReleasePJ);
            Add(release.V2J, Keywords.ReleaseV2J);
            Add(release.V3J, Keywords.ReleaseV3J);
            Add(release.TJ, Keywords.ReleaseTJ);
            Add(release.M2J, Keywords.ReleaseM2J);
            Add(release.M3J, Keywords.ReleaseM3J);
            return string.Join(Keywords.Separator, released);

            void Add(bool isReleased, string degreeOfFreedom)
            {
                if (isReleased)
                    released.Add(degreeOfFreedom);
            }
        }

        private static string Restraints(Support support)
        {
            // Restraints are listed in Tx, Ty, Tz, Rx, Ry, Rz order; a support with none yields an
            // empty string, which the caller tests by length.
            var restrained = new List<string>();
            if (support.Tx)
                restrained.Add(Keywords.TranslationX);
            if (support.Ty)
                restrained.Add(Keywords.TranslationY);
            if (support.Tz)
                restrained.Add(Keywords.TranslationZ);
            if (support.Rx)
                restrained.Add(Keywords.RotationX);
            if (support.Ry)
                restrained.Add(Keywords.RotationY);
            if (support.Rz)
                restrained.Add(Keywords.RotationZ);
            return string.Join(Keywords.Separator, restrained);
        }

        private static List<string> GroupsOf(Element element)
        {
            // A missing property or a null category list gives an empty list, so callers iterate
            // without null checks.
            var categories = element.Properties.OfType<CategoriesProperties>().FirstOrDefault();
            return categories?.Categories?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// The dead load case followed by every distinct load case an element or point load refers to.
        /// </summary>
        private static List<LoadCase> CollectLoadCases(StructuralModel model)
        {
            // Cases are keyed by name with ordinal comparison. The dead case goes in first, so a
            // model case with that exact name is ignored in its favour, and for any other name the
            // first case seen wins.
            var map = new Dictionary<string, LoadCase>(StringComparer.Ordinal);
            Add(new LoadCase(Keywords.Dead, LoadNature.Dead, LoadCaseType.LinearStatic, 0.0, string.Empty));

            // Element loads are read before model loads, which decides which LoadCase object
            // represents a name used by both.
            foreach (var element in model.Elements)
                foreach (var load in element.Loads)
                    Add(load.Case);
            foreach (var load in model.Loads)
                Add(load.Case);

            return map.Values.ToList();

            void Add(LoadCase loadCase)
            {
                // Cases with a null or empty name are never added.
                if (!string.IsNullOrEmpty(loadCase.Name) && !map.ContainsKey(loadCase.Name))
                    map[loadCase.Name] = loadCase;
            }
        }

        /// <summary>A frame steeper than horizontal is a column, any other a beam.</summary>
        private static string Orientation(BeamElement beam)
        {
            // The vertical rise is compared with the horizontal run: delta (3, 4, 6) has run 5 and
            // is a column, while delta (3, 4, 5) is exactly 45 degrees and stays a beam.
            var delta = beam.End.Position - beam.Start.Position;
            var horizontal = Math.Sqrt(delta.X * delta.X + delta.Y * delta.Y);
            // The negated greater-than also sends a NaN comparison to the beam branch.
            if (!(Math.Abs(delta.Z) > horizontal))
                return Keywords.Beam;
            return Keywords.Column;
        }

        private static int JustificationCode(BeamJustification justification)
        {
            // Codes 1 to 9 number the grid bottom row first and left to right within each row; any
            // other justification maps to 10, which the caller leaves unwritten.
            switch (justification)
            {
                case BeamJustification.BottomLeft: return 1;
                case BeamJustification.BottomCenter: return 2;
                case BeamJustification.BottomRight: return 3;
                case BeamJustification.MiddleLeft: return 4;
                case BeamJustification.MiddleCenter: return 5;
                case BeamJustification.MiddleRight: return 6;
                case BeamJustification.TopLeft: return 7;
                case BeamJustification.TopCenter: return 8;
                case BeamJustification.TopRight: return 9;
                default: return 10;
            }
        }

        private static string MaterialTypeName(MaterialType type)
        {
            // Material types outside the five listed map to the generic other keyword.
            switch (type)
            {
                case MaterialType.Concrete: return Keywords.Concrete;
                case MaterialType.Steel: return Keywords.Steel;
                case MaterialType.Timber: return Keywords.Timber;
                case MaterialType.Aluminium: return Keywords.Aluminium;
                case MaterialType.Masonry: return Keywords.Masonry;
                default: return Keywords.Other;
            }
        }

        private static string ShellTypeName(ShellType type)
        {
            // Any shell type not listed maps to the default shell keyword.
            switch (type)
            {
                case ShellType.Membrane: return Keywords.Membrane;
                case ShellType.Plate: return Keywords.Plate;
                case ShellType.ShellRM: return Keywords.ShellRM;
                case ShellType.Shell3D: return Keywords.Shell3D;
                default: return Keywords.DefaultShell;
            }
        }

        private static string NatureName(LoadNature nature)
        {
            // Thermal nature is written with the temperature keyword, and natures not listed map
            // to other.
            switch (nature)
            {
                case LoadNature.Dead: return Keywords.Dead;
                case LoadNature.SuperimposedDead: return Keywords.SuperimposedDead;
                case LoadNature.Live: return Keywords.Live;
                case LoadNature.LiveReducible: return Keywords.LiveReducible;
                case LoadNature.LiveRoof: return Keywords.LiveRoof;
                case LoadNature.Wind: return Keywords.Wind;
                case LoadNature.Seismic: return Keywords.Seismic;
                case LoadNature.Snow: return Keywords.Snow;
                case LoadNature.Thermal: return Keywords.Temperature;
                default: return Keywords.Other;
            }
        }

        /// <summary>
        /// A null value becomes an empty quoted token, and any quote mark inside the value is
        /// replaced by the substitute so it cannot end the token early.
        /// </summary>
        private static string Quote(string value)
            => Keywords.QuoteMark + (value ?? string.Empty).Replace(Keywords.QuoteMark, Keywords.QuoteSubstitute) + Keywords.QuoteMark;

        /// <summary>
        /// Invariant culture keeps the decimal separator fixed whatever the machine's culture,
        /// under one shared number format.
        /// </summary>
        private static string Number(double value)
            => value.ToString(Keywords.NumberFormat, CultureInfo.InvariantCulture);

        /// <summary>The unit keyword and the number of those units in one metre.</summary>
        private static (string Keyword, double PerMetre) LengthUnitOf(EtabsLengthUnit unit)
        {
            // The factor counts units per metre, so multiplying converts a metre value: 2.5 m
            // becomes 2500 mm or about 8.2 ft. An unknown unit falls back to metres.
            switch (unit)
            {
                case EtabsLengthUnit.Millimeters: return (Keywords.MillimetreUnit, 1000.0);
                case EtabsLengthUnit.Centimeters: return (Keywords.CentimetreUnit, 100.0);
                case EtabsLengthUnit.Meters: return (Keywords.MetreUnit, 1.0);
                case EtabsLengthUnit.Inches: return (Keywords.InchUnit, 39.37007874015748);
                case EtabsLengthUnit.Feet: return (Keywords.FootUnit, 3.280839895013123);
                default: return (Keywords.MetreUnit, 1.0);
            }
        }

        /// <summary>The unit keyword and the number of those units in one kilonewton.</summary>
        private static (string Keyword, double PerKilonewton) ForceUnitOf(EtabsForceUnit unit)
        {
            // The factor counts units per kilonewton: 10 kN becomes 10000 N or about 2.248 kip. An
            // unknown unit falls back to kilonewtons.
            switch (unit)
            {
                case EtabsForceUnit.Newton: return (Keywords.NewtonUnit, 1000.0);
                case EtabsForceUnit.Kilonewton: return (Keywords.KilonewtonUnit, 1.0);
                case EtabsForceUnit.Pound: return (Keywords.PoundUnit, 224.80894309971046);
                case EtabsForceUnit.Kip: return (Keywords.KipUnit, 0.22480894309971047);
                default: return (Keywords.KilonewtonUnit, 1.0);
            }
        }

        /// <summary>
        /// The storey table every node and element is placed on, highest storey first.
        /// </summary>
        /// <remarks>
        /// Without authored levels a single base storey holds every node. Otherwise the storeys
        /// are the authored levels plus one per level named by element properties; a node lying
        /// below all of them adds a base storey. A node on an element with a level takes the
        /// nearest of those storeys; any other node takes the storey at its elevation, a new
        /// intermediate storey when those are enabled, or else the lowest storey above it.
        /// </remarks>
        private sealed class LevelStack
        {
            /// <summary>Elevations closer together than this, in metres, are the same storey.</summary>
            private const double ElevationTolerance = 0.0001;

            /// <summary>
            /// Storeys highest first; set only by SetStories, which both branches of Build call
            /// before returning, and read by StoryOf for its fallback.
            /// </summary>
            private List<(string Name, double Elevation)> descending;

            public IReadOnlyList<(string Name, double Elevation)> Stories => descending;

            /// <summary>The storey of a node; nodes without one fall to the lowest storey.</summary>
            public string StoryOf(Node node)
                => storyByNode.TryGetValue(node.Id, out var name) ? name : descending[descending.Count - 1].Name;

            /// <summary>
            /// Unknown names give elevation 0 and index 0, the highest storey, rather than
            /// throwing.
            /// </summary>
            public double ElevationOf(string name) => elevationByName.TryGetValue(name, out var elevation) ? elevation : 0.0;

            public int IndexOf(string name) => indexByName.TryGetValue(name, out var index) ? index : 0;

            /// <summary>The storey written for a level name, or null.</summary>
            public string ResolveLevel(string level)
            {
                // Keys are the allocated names of authored levels and the level names taken from
                // element properties, matched case-insensitively; anything else resolves to null.
                if (level == null || !storyByKey.TryGetValue(level, out var name))
                    return null;
                return name;
            }

            public static LevelStack Build(StructuralModel model, EtabsWriteOptions options, double lengthToMetres)
            {
                // Storey names are kept unique case-insensitively across authored, element-named,
                // base and intermediate storeys.
                var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var stack = new LevelStack();
                var stories = new List<(string Name, double Elevation)>();

                // Without authored levels every node lands on one base storey at elevation 0;
                // element levels are ignored and no intermediate storey is created.
                if (options.Levels.Count == 0)
                {
                    var baseStory = Allocate(Keywords.BaseStory);
                    stories.Add((baseStory, 0.0));
                    foreach (var node in model.Nodes)
                        stack.storyByNode[node.Id] = baseStory;
                    stack.SetStories(stories);
                    return stack;
                }

                // Authored levels are taken in elevation order and scaled to metres; each
                // allocated name is its own key, so an element naming it resolves to it.
                foreach (var level in options.Levels.OrderBy(l => l.Elevation))
                {
                    var name = Allocate(level.Name);
                    stories.Add((name, level.Elevation * lengthToMetres));
                    stack.storyByKey[name] = name;
                }

                var tagged = model.Elements
                    .Select(element => (Element: element, Level: LevelOf(element)))
                    .Where(t => t.Level != null)
                    .ToList();

                // Element levels are grouped case-insensitively; a name matching no authored
                // storey becomes a new storey at the highest node Z of all elements naming it. Two
                // slabs tagged roof with top nodes at 9 and 9.2, lengthToMetres 1, give a roof
                // storey at 9.2.
                foreach (var group in tagged.GroupBy(t => t.Level, StringComparer.OrdinalIgnoreCase))
                {
                    if (!stack.storyByKey.ContainsKey(group.Key))
                    {
                        // Max over an element with no nodes throws, so every element carrying a
                        // level needs at least one node.
                        var elevation = group.Max(t => t.Element.Nodes.Max(n => n.Position.Z)) * lengthToMetres;
                        var name = Allocate(group.Key);
                        stories.Add((name, elevation));
                        stack.storyByKey[group.Key] = name;
                    }
                }

                // A node more than the tolerance below the lowest storey adds a base storey at
                // that node's elevation, so it has a storey to sit on.
                if (model.Nodes.Count > 0)
                {
                    var lowestNode = model.Nodes.Min(n => n.Position.Z) * lengthToMetres;
                    var lowestStory = stories.Min(entry => entry.Elevation);
                    if (lowestNode < lowestStory - ElevationTolerance)
                        stories.Add((Allocate(Keywords.BaseStory), lowestNode));
                }

                // Elevations are taken before any intermediate storey exists; the candidates below
                // are only authored and element-named storeys, which are all in this map.
                var elevations = stories.ToDictionary(entry => entry.Name, entry => entry.Elevation, StringComparer.OrdinalIgnoreCase);

                // A node collects the storeys of every tagged element it belongs to, without
                // duplicates.
                var candidatesByNode = new Dictionary<int, List<string>>();
                foreach (var (element, level) in tagged)
                {
                    var story = stack.storyByKey[level];
                    foreach (var node in element.Nodes)
                    {
                        if (!candidatesByNode.TryGetValue(node.Id, out var candidates))
                            candidatesByNode[node.Id] = candidates = new List<string>();
                        if (!candidates.Contains(story))
                            candidates.Add(story);
                    }
                }

                foreach (var node in model.Nodes)
                {
                    if (candidatesByNode.TryGetValue(node.Id, out var candidates))
                    {
                        var z = node.Position.Z * lengthToMetres;
                        // A tagged node takes the candidate nearest its elevation, with ties going
                        // to the higher storey: a node at 3 with candidates at 0 and 6 takes 6,
                        // and with candidates at 0 and 3 takes 3.
                        stack.storyByNode[node.Id] = candidates
                            .OrderBy(candidate => Math.Abs(elevations[candidate] - z))
                            .ThenByDescending(candidate => elevations[candidate])
                            .First();
                    }
                }

                // Intermediate storeys are keyed by elevation rounded to the tolerance, so nodes
                // that round alike share one storey.
                var intermediate = new Dictionary<long, string>();
                foreach (var node in model.Nodes)
                {
                    if (!stack.storyByNode.ContainsKey(node.Id))
                    {
                        var z = node.Position.Z * lengthToMetres;
                        string nearest = null;
                        var nearestDistance = double.MaxValue;
                        // An untagged node first looks for an existing storey within the tolerance
                        // and takes the closest; intermediate storeys added earlier in this loop
                        // are searched too.
                        foreach (var story in stories)
                        {
                            var distance = Math.Abs(story.Elevation - z);
                            if (distance <= ElevationTolerance && distance < nearestDistance)
                            {
                                nearest = story.Name;
                                nearestDistance = distance;
                            }
                        }

                        if (nearest != null)
                        {
                            stack.storyByNode[node.Id] = nearest;
                        }
                        else if (options.CreateIntermediateLevels)
                        {
                            // For example 3.25004 and 3.24996 both round to key 32500 and share
                            // one intermediate storey.
                            var key = (long)Math.Round(z / ElevationTolerance);
                            if (!intermediate.TryGetValue(key, out var name))
                            {
                                // The name shows the elevation back in model units, with a guard
                                // against a zero factor; Allocate adds a suffix if the name
                                // clashes.
                                name = Allocate(Keywords.IntermediateStoryPrefix + Number(z / (lengthToMetres > 0.0 ? lengthToMetres : 1.0)));
                                intermediate[key] = name;
                                stories.Add((name, z));
                            }
                            stack.storyByNode[node.Id] = name;
                        }
                        else
                        {
                            // Without intermediate storeys the node takes the lowest storey at or
                            // above it within tolerance, or the highest storey when all are below:
                            // with storeys at 0, 3 and 6, a node at 4 takes 6, and a node at 7
                            // also takes 6.
                            string above = null;
                            var aboveElevation = double.MaxValue;
                            foreach (var story in stories)
                            {
                                if (story.Elevation >= z - ElevationTolerance && story.Elevation < aboveElevation)
                                {
                                    above = story.Name;
                                    aboveElevation = story.Elevation;
                                }
                            }
                            stack.storyByNode[node.Id] = above ?? stories.OrderByDescending(entry => entry.Elevation).First().Name;
                        }
                    }
                }

                stack.SetStories(stories);
                return stack;

                string Allocate(string requested)
                {
                    // A blank name becomes the unnamed-story keyword; a taken name gets the
                    // duplicate separator and a counter starting at 2, so a second Level 1 becomes
                    // Level 1, the separator, then 2.
                    var baseName = string.IsNullOrWhiteSpace(requested) ? Keywords.UnnamedStory : requested.Trim();
                    var candidate = baseName;
                    var suffix = 1;
                    while (!taken.Add(candidate))
                        candidate = baseName + Keywords.DuplicateSeparator + (++suffix).ToString();
                    return candidate;
                }
            }

            private void SetStories(List<(string Name, double Elevation)> ascending)
            {
                // Sorting by descending elevation, then by name for equal elevations, makes index
                // 0 the highest storey and keeps the order stable.
                descending = ascending
                    .OrderByDescending(entry => entry.Elevation)
                    .ThenBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                // The index and elevation maps are rebuilt from this order and are what IndexOf
                // and ElevationOf read.
                for (int i = 0; i < descending.Count; i++)
                {
                    indexByName[descending[i].Name] = i;
                    elevationByName[descending[i].Name] = descending[i].Elevation;
                }
            }

            private readonly Dictionary<string, int> indexByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            private readonly Dictionary<string, double> elevationByName = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Maps node Id to storey name; filled by Build for every node of the model.
            /// </summary>
            private readonly Dictionary<int, string> storyByNode = new Dictionary<int, string>();
            /// <summary>
            /// Maps level keys to storey names; only authored and element-named levels appear here.
            /// </summary>
            private readonly Dictionary<string, string> storyByKey = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Collects the lines of one e2k file, grouping consecutive rows under each keyword.
        /// </summary>
        private sealed class OutputBuilder
        {
            /// <summary>
            /// Keyword of the open table; null before the first Table call and after each flush.
            /// </summary>
            private string pending;
            /// <summary>
            /// Set once a table is written, so a blank line separates tables but none comes before
            /// the first.
            /// </summary>
            private bool wroteTable;

            /// <summary>Starts a new keyword table.</summary>
            public void Table(string keyword)
            {
                // Opening a table first flushes the previous one, so tables appear in the order
                // Table is called.
                Emit();
                pending = keyword;
            }

            /// <summary>Adds a row to the current table.</summary>
            public void Row(params string[] tokens)
            {
                // Rows are buffered until the next Table or ToString; a row added before any Table
                // is dropped on the next flush because pending is null.
                rows.Add(Keywords.RowIndent + string.Join(Keywords.Separator, tokens));
            }

            /// <summary>
            /// Flushes the buffered keyword and its rows to the output.
            /// </summary>
            /// <remarks>
            /// A keyword with no rows is dropped.
            /// </remarks>
            private void Emit()
            {
                // Both conditions must hold for output, and the buffer is cleared either way.
                if (pending != null && rows.Count > 0)
                {
                    if (wroteTable)
                        builder.Append('\n');
                    // Each table is the table-start marker, the keyword and a newline, then one
                    // line per row; every line ends with a bare newline whatever the platform.
                    builder.Append(Keywords.TableStart).Append(pending).Append('\n');
                    foreach (var row in rows)
                        builder.Append(row).Append('\n');
                    wroteTable = true;
                }
                pending = null;
                rows.Clear();
            }

            public override string ToString()
            {
                // ToString flushes the last open table; calling it again returns the same text
                // because the flush then finds nothing pending.
                Emit();
                return builder.ToString();
            }

            private readonly StringBuilder builder = new StringBuilder();
            private readonly List<string> rows = new List<string>();
        }

        /// <summary>
        /// Hands out names made of a prefix and a running number, never the same name twice.
        /// </summary>
        private sealed class NameAllocator
        {
            public string Allocate(string prefix)
            {
                // A prefix never seen starts from 0, so its first name ends in 1.
                counts.TryGetValue(prefix, out int count);
                string name;

                // Numbers whose name is already taken are skipped, which happens when one prefix
                // and number spell another's: once prefix P1 has produced P11, prefix P reaching
                // 11 moves on to P12.
                do
                    name = prefix + (++count).ToString();
                while (!taken.Add(name));

                // The counter is stored after any skips, so skipped numbers are not tried again.
                counts[prefix] = count;
                return name;
            }

            /// <summary>
            /// Ordinal comparison makes names that differ only in letter case distinct.
            /// </summary>
            private readonly Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.Ordinal);
            private readonly HashSet<string> taken = new HashSet<string>(StringComparer.Ordinal);
        }
    }
}
