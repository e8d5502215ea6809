/*
 * Turns a structural model into a single Strand7 text deck, built in one StringBuilder and written
 * in a fixed section order: header and solver settings, groups, stages, nodes, elements, beam
 * angles and releases, properties, load cases, restraints, loads and combinations. Elements are
 * numbered per kind in ascending Id order, and those numbers are kept in dictionaries so that
 * releases and loads written later can refer back to them. Category strings are interned into
 * 1-based group numbers, which the group table, stage lists and element lines all share. Load
 * cases are gathered into one list whose positions give the case numbers used by loads and
 * combinations. Stage membership comes either from a CSV in the options or from the elements'
 * staging properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Valdelio.Core.Connectors.Strand7.Strand7.LocalizationFiles;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Connectors.Strand7;

/// <summary>
/// Serialises a <see cref="StructuralModel"/> into Strand7 plain-text deck
/// format: the nodes, beam/shell/link elements, section and material
/// properties, load cases and combinations, nodal supports and loads, stage
/// command blocks and per-element category strings.
/// </summary>
/// <remarks>
/// Node coordinates are written in metres via
/// <see cref="Strand7WriteOptions.ModelLengthToMetres"/>. Beam section
/// dimensions and shell thicknesses are converted from millimetres, section
/// areas from mm² and second moments of area from mm⁴.
/// </remarks>
public static class Strand7Writer
{
    /// <summary>
    /// Builds the whole deck in one pass over the model and returns it as a string; a null options
    /// argument uses default write options. The local functions at the end share sb, categoryIndex,
    /// cases and the release lists, so the order of the sections below also fixes which numbers
    /// exist when each line is written.
    /// </summary>
    public static string Write(StructuralModel model, Strand7WriteOptions options = null)
    {
        options = options ?? new Strand7WriteOptions();
        // Scales node coordinates only; section, thickness and material values use their own fixed
        // factors below.
        double lengthToMetres = options.ModelLengthToMetres;
        var sb = new StringBuilder();
        sb.Append(Strand7Labels.InputFileHeading);
        sb.Append(Strand7Labels.ForceUnitLine);
        sb.Append(Strand7Labels.LengthUnitLine);
        Heading(Strand7Labels.ModelInformationTitle);
        Line(Strand7Labels.ModelType, Strand7Labels.ThreeDimensional);
        Line(Strand7Labels.Title, Quote(model.Name));
        Heading(Strand7Labels.SolverOptionsTitle);
        Line(Strand7Labels.SolverType, Strand7Labels.LinearStatic);
        Line(Strand7Labels.SolverScheme, Strand7Labels.Sparse);
        Line(Strand7Labels.StressAveraging, Strand7Labels.Nodal);
        Line(Strand7Labels.AccelerationAnalysis, Strand7Labels.Off);
        Line(SupportsPropertyText.Compute, SupportsPropertyText.Reaction);
        Line(Strand7Labels.ResultFile, Strand7Labels.Binary);
        // Maps a category string to its 1-based group number, ignoring case, so "Deck" and "DECK"
        // share one group.
        var categoryIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // Every element's category is interned here, before the group table is written, so later
        // InternCategory calls while writing elements only look up existing numbers and never add
        // groups after the table.
        foreach (Element elem in model.Elements)
            InternCategory(elem);
        // With no elements, one default group is still written so the group table is never empty.
        if (categoryIndex.Count == 0)
            categoryIndex[Strand7Labels.DefaultCategory] = 1;
        // A null result means no usable CSV, which sends staging down the element-properties
        // branch below.
        var stages = ParseStagesCsv(options.StagesCsv);
        // Categories named only in the CSV get the next free numbers; for example, with two
        // element categories a new CSV category becomes group 3.
        if (stages != null)
            foreach ((string _, List<string> categories) in stages)
            foreach (string category in categories)
                if (!categoryIndex.ContainsKey(category))
                    categoryIndex[category] = categoryIndex.Count + 1;
        Heading(Strand7Labels.GroupDefinitionsTitle);
        // Groups are written in number order, which is also their first-seen order.
        foreach (KeyValuePair<string, int> entry in categoryIndex.OrderBy(kvp => kvp.Value, Comparer<int>.Default))
            Line(Strand7Labels.Group, entry.Value.ToString(CultureInfo.InvariantCulture), Strand7Labels.Standard, Strand7Labels.F, Strand7Labels.F, Strand7Labels.A, Quote(entry.Key));

        if (stages != null && stages.Count > 0)
        {
            Heading(Strand7Labels.StageDefinitionsTitle);
            for (int i = 0; i < stages.Count; i++)
                WriteStage(i + 1, stages[i].Item1, stages[i].Item2.Select(CategoryIndex));
        }
        else
        {
            // Fallback staging: each inclusive (start, end) range on any element adds every stage
            // id in it; the SortedSet keeps ids unique and ascending, so a range (2, 4) adds
            // stages 2, 3 and 4.
            var stageIdSet = new SortedSet<int>();
            var stageNameById = new Dictionary<int, string>();
            foreach (Element elem in model.Elements)
            {
                foreach (StagingProperties staging in elem.Properties.OfType<StagingProperties>())
                {
                    foreach ((int start, int end) in staging.Ranges)
                        for (int id = start; id <= end; id++)
                            stageIdSet.Add(id);
                    // When several elements name the same stage id, the name seen last wins.
                    foreach (KeyValuePair<int, string> kv in staging.StageNames)
                        stageNameById[kv.Key] = kv.Value;
                }
            }
            if (stageIdSet.Count > 0)
            {
                // Each stage collects the group numbers of elements whose ranges cover it, not
                // element ids; the SortedSet drops repeats from elements sharing a category.
                var stageMembers = stageIdSet.ToDictionary(id => id, _ => new SortedSet<int>());
                foreach (Element elem in model.Elements)
                {
                    StagingProperties staging = elem.Properties.OfType<StagingProperties>().FirstOrDefault();
                    if (staging == null)
                        continue;
                    int elemIndex = InternCategory(elem);
                    foreach ((int start, int end) in staging.Ranges)
                        for (int id = start; id <= end; id++)
                            if (stageMembers.TryGetValue(id, out SortedSet<int> members))
                                members.Add(elemIndex);
                }
                // A stage with no stored name is written as the stage name prefix followed by its
                // id.
                Heading(Strand7Labels.StageDefinitionsTitle);
                foreach (int id in stageIdSet)
                    WriteStage(id, stageNameById.TryGetValue(id, out string name) ? name : Strand7Labels.StageNamePrefix + id, stageMembers[id]);
            }
        }
        Heading(Strand7Labels.NodeCoordinatesTitle);
        // Nodes are written in ascending Id order with coordinates multiplied by the length
        // factor, so a model in millimetres with a factor of 0.001 turns X = 2500 into 2.5.
        foreach (Node node in model.Nodes.OrderBy(n => n.Id))
            Line(Strand7Labels.Node, node.Id.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, Num(node.Position.X * lengthToMetres), Num(node.Position.Y * lengthToMetres), Num(node.Position.Z * lengthToMetres));

        List<BeamSectionProperty> beamSections = model.Properties.OfType<BeamSectionProperty>().ToList();
        List<ShellSectionProperty> shellSections = model.Properties.OfType<ShellSectionProperty>().ToList();
        // Property numbers are 1-based positions in model.Properties filtered by kind; a section
        // object that appears twice makes ToDictionary throw.
        var beamSectionIndex = beamSections.Select((s, i) => (s, i)).ToDictionary(x => x.s, x => x.i + 1);
        var shellSectionIndex = shellSections.Select((s, i) => (s, i)).ToDictionary(x => x.s, x => x.i + 1);
        // Sorting by Id fixes the Strand7 numbering: the k-th beam in Id order becomes beam k,
        // whatever its model Id.
        List<BeamElement> beamElements = model.LineElements.Cast<BeamElement>().OrderBy(e => e.Id).ToList();
        List<ShellElement> shellElements = model.AreaElements.Cast<ShellElement>().OrderBy(e => e.Id).ToList();
        List<LinkElement> linkElements = model.Elements.OfType<LinkElement>().OrderBy(e => e.Id).ToList();

        Heading(Strand7Labels.BeamElementsTitle);
        int beamCount = 0;
        // Kept so releases, line loads and added masses written later can find each beam's Strand7
        // number.
        var beamStrandId = new Dictionary<BeamElement, int>();
        // Collected while writing beams because the angle section comes after the link section.
        var beamRotations = new List<(int Beam, double Angle)>();
        foreach (BeamElement beam in beamElements)
        {
            beamStrandId[beam] = ++beamCount;
            // A beam whose property is not one of the listed beam sections falls back to property
            // 1.
            int beamProp = beam.Property is BeamSectionProperty bsp && beamSectionIndex.TryGetValue(bsp, out int bi) ? bi : 1;
            BeamOrientationProperties orientation = beam.Properties.OfType<BeamOrientationProperties>().FirstOrDefault();
            // A reference node that exists in the model fixes the orientation, so a three-node
            // beam line is written and no angle is recorded for it.
            if (orientation != null && orientation.ReferenceNodeId.HasValue && model.GetNode(orientation.ReferenceNodeId.Value) != null)
            {
                Line(Strand7Labels.Beam3, beamCount.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, InternCategory(beam).ToString(CultureInfo.InvariantCulture), beamProp.ToString(CultureInfo.InvariantCulture), beam.Start.Id.ToString(CultureInfo.InvariantCulture), beam.End.Id.ToString(CultureInfo.InvariantCulture), orientation.ReferenceNodeId.Value.ToString(CultureInfo.InvariantCulture));
                continue;
            }
            Line(Strand7Labels.Beam2, beamCount.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, InternCategory(beam).ToString(CultureInfo.InvariantCulture), beamProp.ToString(CultureInfo.InvariantCulture), beam.Start.Id.ToString(CultureInfo.InvariantCulture), beam.End.Id.ToString(CultureInfo.InvariantCulture));
            double beamRotation = beam.RotationDegrees;
            // Without a usable reference node, the angle is the signed rotation about the beam
            // axis from the orientation returned by Strand7Importer.Orientation (null reference,
            // zero angle) to the stored orientation vector; if there are no orientation properties
            // at all, RotationDegrees is used as it stands.
            if (orientation != null)
                beamRotation = AngleBetweenDegrees(Strand7Importer.Orientation(beam.Start.Position, beam.End.Position, null, 0D), orientation.Vector, BeamAxis(beam));
            // Angles within 1e-9 degrees of zero are dropped, so only beams that are actually
            // rotated appear in the angle section.
            if (Math.Abs(beamRotation) > 1e-9)
                beamRotations.Add((beamCount, beamRotation));
        }
        Heading(Strand7Labels.PlateElementsTitle);
        int shellCount = 0;
        // One shell can produce several plates, so each shell keeps the list of plate numbers
        // generated for it; loads are later repeated on every plate in that list.
        var shellStrandIds = new Dictionary<ShellElement, List<int>>();
        foreach (ShellElement shell in shellElements)
        {
            int shellProp = shell.Property is ShellSectionProperty ssp && shellSectionIndex.TryGetValue(ssp, out int si) ? si : 1;
            var generatedStrandIds = new List<int>();
            shellStrandIds[shell] = generatedStrandIds;
            System.Collections.Generic.IReadOnlyList<Node> shellNodes = shell.Nodes;
            // Shells with three nodes are written as Tri3 and those with up to four as Quad4, with
            // the node ids in the shell's own order.
            if (shellNodes.Count <= 4)
            {
                generatedStrandIds.Add(++shellCount);
                var tokens = new List<string> { (shellNodes.Count == 3 ? Strand7Labels.Tri3 : Strand7Labels.Quad4), shellCount.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, InternCategory(shell).ToString(CultureInfo.InvariantCulture), shellProp.ToString(CultureInfo.InvariantCulture) };
                tokens.AddRange(shellNodes.Select(n => n.Id.ToString(CultureInfo.InvariantCulture)));
                Line(tokens.ToArray());
            }
            else
            {
                // Polygons with more than four nodes are fanned into
                // triangles from the first node.
                for (int i = 1; i + 1 < shellNodes.Count; i++)
                {
                    generatedStrandIds.Add(++shellCount);
                    Line(Strand7Labels.Tri3, shellCount.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, InternCategory(shell).ToString(CultureInfo.InvariantCulture), shellProp.ToString(CultureInfo.InvariantCulture), shellNodes[0].Id.ToString(CultureInfo.InvariantCulture), shellNodes[i].Id.ToString(CultureInfo.InvariantCulture), shellNodes[i + 1].Id.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
        if (linkElements.Count > 0)
        {
            Heading(Strand7Labels.LinkElementsTitle);
            // Rigid and master-slave links are numbered separately, each starting at 1.
            int rigidLinkCount = 0, masterSlaveLinkCount = 0;
            foreach (LinkElement lk in linkElements)
            {
                if (lk.Kind == LinkKind.Rigid)
                {
                    // The axis string joins the labels of the translational freedoms set on the
                    // link, in X, Y, Z order.
                    string axes = (lk.Dx ? Strand7Labels.AxisX : Strand7Labels.Empty)
                                    + (lk.Dy ? Strand7Labels.AxisY : Strand7Labels.Empty)
                                    + (lk.Dz ? Strand7Labels.AxisZ : Strand7Labels.Empty);
                    // An empty axis set, or a link with all three rotations set, is written with
                    // the fixed string below instead.
                    if (axes.Length == 0 || (lk.Rx && lk.Ry && lk.Rz))
                        axes = "222";
                    Line(Strand7Labels.RigidLink, (++rigidLinkCount).ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, InternCategory(lk).ToString(CultureInfo.InvariantCulture), lk.Start.Id.ToString(CultureInfo.InvariantCulture), lk.End.Id.ToString(CultureInfo.InvariantCulture), Strand7Labels.Code1, axes);
                }
                else
                {
                    // Master-slave links list every set freedom, translations before rotations,
                    // joined by the comma label.
                    var freedoms = new List<string>();
                    if (lk.Dx) freedoms.Add(Strand7Labels.TransDx);
                    if (lk.Dy) freedoms.Add(Strand7Labels.TransDy);
                    if (lk.Dz) freedoms.Add(Strand7Labels.TransDz);
                    if (lk.Rx) freedoms.Add(Strand7Labels.RotDx);
                    if (lk.Ry) freedoms.Add(Strand7Labels.RotDy);
                    if (lk.Rz) freedoms.Add(Strand7Labels.RotDz);
                    Line(Strand7Labels.MasterSlaveLink, (++masterSlaveLinkCount).ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, InternCategory(lk).ToString(CultureInfo.InvariantCulture), lk.Start.Id.ToString(CultureInfo.InvariantCulture), lk.End.Id.ToString(CultureInfo.InvariantCulture), Strand7Labels.Code1, string.Join(Strand7Labels.Comma, freedoms));
                }
            }
        }
        if (beamRotations.Count > 0)
        {
            Heading(Strand7Labels.BeamAnglesTitle);
            foreach ((int beam, double angle) in beamRotations)
                Line(Strand7Labels.BeamAngle, beam.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, Num(angle));
        }
        // Releases are gathered before writing, so each release section appears only when it has
        // at least one line, and all rotation lines come before all translation lines.
        var beamRotationReleases = new List<string[]>();
        var beamTranslationReleases = new List<string[]>();

        foreach (BeamElement beam in beamElements)
        {
            // Only the first ReleaseProperties of a beam is used, and beams whose releases report
            // none are skipped.
            ReleaseProperties ends = beam.Properties.OfType<ReleaseProperties>().FirstOrDefault();
            if (ends == null || !ends.Any)
                continue;
            int beamId = beamStrandId[beam];
            // The start end uses the I-flags and the end end uses the J-flags; each call adds at
            // most one rotation line and one translation line.
            WriteBeamReleases(isStart: true, ends.PI, ends.V2I, ends.V3I, ends.TI, ends.M2I, ends.M3I, beamId);
            WriteBeamReleases(isStart: false, ends.PJ, ends.V2J, ends.V3J, ends.TJ, ends.M2J, ends.M3J, beamId);
        }
        if (beamRotationReleases.Count > 0)
        {
            Heading(Strand7Labels.BeamRotationReleasesTitle);
            foreach (string[] line in beamRotationReleases)
                Line(line);
        }
        if (beamTranslationReleases.Count > 0)
        {
            Heading(Strand7Labels.BeamTranslationReleasesTitle);
            foreach (string[] line in beamTranslationReleases)
                Line(line);
        }
        Heading(Strand7Labels.BeamPropertiesTitle);
        foreach (BeamSectionProperty s in beamSections)
        {
            // The colour comes from the first element that uses this exact section object and has
            // a colour, and otherwise from the given fallback value.
            Line(Strand7Labels.BeamProperty, beamSectionIndex[s].ToString(CultureInfo.InvariantCulture), InternSectionColor(s, 0xFF0000), Quote(s.Name), Strand7Labels.A, Strand7Labels.A);
            WriteMaterial((name, value) => { Field(name, value); }, s.Material);
            CrossSection cs = s.Section;
            // Sections without a cross-section get only their header and material fields.
            if (cs is not null)
            {
                // Area is converted from mm² to m² (1e-6) and I11, I22 and J from mm⁴ to m⁴
                // (1e-12); for example, 5e6 mm² is written as 5.0 m².
                Field(Strand7Labels.Area, Num(cs.Area * 1e-6));
                Field(Strand7Labels.I11, Num(cs.Iy * 1e-12));
                Field(Strand7Labels.I22, Num(cs.Iz * 1e-12));
                Field(Strand7Labels.J, Num(cs.J * 1e-12));
                WriteBeamSectionDims((name, value) => { Field(name, value); }, cs);
            }
            // A blank line ends each property block.
            sb.Append('\n');
        }
        Heading(Strand7Labels.PlatePropertiesTitle);
        foreach (ShellSectionProperty sh in shellSections)
        {
            Line(Strand7Labels.PlateShellProperty, shellSectionIndex[sh].ToString(CultureInfo.InvariantCulture), InternSectionColor(sh, 0xFFFF00), Quote(sh.Name), Strand7Labels.A, Strand7Labels.A);
            WriteMaterial((name, value) => { Field(name, value); }, sh.Material);
            // Membrane and bending thicknesses are converted from millimetres to metres, so 200
            // becomes 0.2.
            Field(Strand7Labels.MembraneThickness, Num(sh.Thickness * 0.001));
            Field(Strand7Labels.BendingThickness, Num(sh.BendingThickness * 0.001));
            sb.Append('\n');
        }
        // A built-in permanent case is always case 1, with self-weight multiplier 1.0.
        var cases = new List<LoadCase> { new LoadCase(Strand7Labels.PermanentLoadCase, LoadNature.Dead, LoadCaseType.LinearStatic, 1.0, Strand7Labels.Empty) };
        foreach (Element elem in model.Elements)
        {
            foreach (Load load in elem.Loads)
            {
                // Cases are de-duplicated by name, ignoring case; the first LoadCase object seen
                // for a name is the one written.
                if (!cases.Any(c => string.Equals(c.Name, load.Case.Name, StringComparison.OrdinalIgnoreCase)))
                    cases.Add(load.Case);
            }
        }
        // Nodal loads add their cases after element loads, so their cases number after the
        // element-load cases.
        foreach (PointLoad load in model.Loads)
        {
            if (!cases.Any(c => string.Equals(c.Name, load.Case.Name, StringComparison.OrdinalIgnoreCase)))
                cases.Add(load.Case);
        }
        // Case names used only in combinations become new cases with zero self-weight and a nature
        // inferred from the name, so every combination factor resolves to a case number.
        foreach (LoadCombination combination in options.Combinations)
        {
            foreach (string caseName in combination.Factors.Keys)
                if (!cases.Any(c => string.Equals(c.Name, caseName, StringComparison.OrdinalIgnoreCase)))
                    cases.Add(new LoadCase(caseName, LoadCaseNaming.Infer(caseName), LoadCaseType.LinearStatic, 0.0, Strand7Labels.Empty));
        }
        Heading(Strand7Labels.LoadCaseDefinitionsTitle);
        for (int i = 0; i < cases.Count; i++)
        {
            // A case's number is its position in the list plus one, the same value CaseIndex
            // returns.
            Line(Strand7Labels.LoadCase, (i + 1).ToString(CultureInfo.InvariantCulture), Strand7Labels.Code1, Quote(cases[i].Name));
            // Any case with a positive self-weight multiplier gets Code1 for its type, and every
            // other case gets Code2.
            Field(Strand7Labels.LoadCaseType, (cases[i].SelfWeightMultiplier > 0 ? Strand7Labels.Code1 : Strand7Labels.Code2));
            // Every case gets the same gravity entry of -9.81 along the gravity axis label.
            Field(Strand7Labels.Gravity, Strand7Labels.GravityAxis + Num(-9.81));
            sb.Append('\n');
        }
        if (model.Supports.Count > 0)
        {
            Heading(Strand7Labels.NodeRestraintsTitle);
            // Restraints are grouped by freedom case and then ordered by support Id.
            foreach (Support s in model.Supports.OrderBy(s => s.FreedomCase).ThenBy(s => s.Id))
            {
                var flags = new List<string>();
                if (s.Tx) flags.Add(Strand7Labels.TransDx);
                if (s.Ty) flags.Add(Strand7Labels.TransDy);
                if (s.Tz) flags.Add(Strand7Labels.TransDz);
                if (s.Rx) flags.Add(Strand7Labels.RotDx);
                if (s.Ry) flags.Add(Strand7Labels.RotDy);
                if (s.Rz) flags.Add(Strand7Labels.RotDz);
                // A support without any restrained freedom is not written.
                if (flags.Count == 0)
                    continue;
                Line(Strand7Labels.NodeFreedom, s.FreedomCase.ToString(CultureInfo.InvariantCulture), s.Node.Id.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, Strand7Labels.Code1, string.Join(Strand7Labels.Space, flags));
            }
        }
        Heading(Strand7Labels.LoadsTitle);
        // Point-load components are written as stored, with no unit factor.
        foreach (PointLoad load in model.Loads)
            Line(Strand7Labels.NodeForce, CaseIndex(load.Case).ToString(CultureInfo.InvariantCulture), load.Node.Id.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, Num(load.Force.X), Num(load.Force.Y), Num(load.Force.Z));
        foreach (BeamElement beam in beamElements)
            foreach (LineLoad line in beam.Loads.OfType<LineLoad>())
                foreach ((string prefix, double start, double end) in DecomposeDirections(line.ForcePerLengthStart, line.ForcePerLengthEnd))
                {
                    Line(line.Axes == LoadAxes.Local ? Strand7Labels.BeamDistributedLoadLocal : Strand7Labels.BeamDistributedLoadGlobal, CaseIndex(line.Case).ToString(CultureInfo.InvariantCulture), beamStrandId[beam].ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, prefix, Strand7Labels.Code2, Num(start), Num(end), Num(0), Num(0), Num(0), Num(0));
                }

        foreach (ShellElement shell in shellElements)
        {
            // Every plate generated from a fanned shell receives the full load, so a pentagon's
            // pressure is written on each of its three triangles.
            foreach (int shellStrandId in shellStrandIds[shell])
            {
                foreach (Load load in shell.Loads)
                {
                    switch (load)
                    {
                        case AreaVectorLoad vectorLoad:
                            Line(Strand7Labels.PlateGlobalLoad, CaseIndex(vectorLoad.Case).ToString(CultureInfo.InvariantCulture), shellStrandId.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, Strand7Labels.P, Num(vectorLoad.ForcePerArea.X), Num(vectorLoad.ForcePerArea.Y), Num(vectorLoad.ForcePerArea.Z));
                            break;
                        case LoadPatch patchLoad:
                            Line(Strand7Labels.PlateGlobalLoad, CaseIndex(patchLoad.Case).ToString(CultureInfo.InvariantCulture), shellStrandId.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, Strand7Labels.P, Num(patchLoad.ForcePerArea.X), Num(patchLoad.ForcePerArea.Y), Num(patchLoad.ForcePerArea.Z));
                            break;
                        case AreaPressureLoad pressureLoad:
                            // Pressure is multiplied by 1000 before writing.
                            Line(Strand7Labels.PlatePressure, CaseIndex(pressureLoad.Case).ToString(CultureInfo.InvariantCulture), shellStrandId.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, Num(pressureLoad.Pressure * 1000.0), Num(0D));
                            break;
                        case AddedMassLoad addedMass:
                            Line(Strand7Labels.PlateAddedMass, CaseIndex(addedMass.Case).ToString(CultureInfo.InvariantCulture), shellStrandId.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, Num(addedMass.Value), Num(1D), Num(0D), Num(0D), Num(0D));
                            break;
                    }
                }
            }
        }
        foreach (BeamElement beam in beamElements)
        {
            foreach (AddedMassLoad mass in beam.Loads.OfType<AddedMassLoad>())
                Line(Strand7Labels.BeamAddedMass, CaseIndex(mass.Case).ToString(CultureInfo.InvariantCulture), beamStrandId[beam].ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, Num(mass.Value), Num(1D), Num(0D), Num(0D), Num(0D));
        }
        // Temperatures are nodal, so a node shared by elements is written once per case, with the
        // value from the first element reached; two beams sharing node 5 in the same case write
        // node 5 only once.
        var writtenElementThermalStep = new HashSet<(int StepId, int NodeId)>();
        foreach (Element elem in model.Elements)
        {
            foreach (ThermalLoad thermal in elem.Loads.OfType<ThermalLoad>())
            {
                int stepId = CaseIndex(thermal.Case);
                foreach (Node node in elem.Nodes)
                {
                    if (!writtenElementThermalStep.Add((stepId, node.Id)))
                        continue;
                    Line(Strand7Labels.NodeTemperature, stepId.ToString(CultureInfo.InvariantCulture), node.Id.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, Num(thermal.TemperatureChange));
                }
            }
        }
        // Combinations are numbered 1.. in options order, each followed by one indented "case ×
        // factor" line per factor and a blank line.
        if (options.Combinations.Count > 0)
        {
            Heading(Strand7Labels.LoadCaseCombinationsTitle);
            int combIdx = 0;
            foreach (LoadCombination combination in options.Combinations)
            {
                Line(Strand7Labels.LoadCaseCombination, (++combIdx).ToString(CultureInfo.InvariantCulture), Quote(combination.Name), Strand7Labels.Case);
                foreach (KeyValuePair<string, double> factor in combination.Factors)
                    sb.Append(Strand7Labels.ListIndent).Append(CaseIndexByName(factor.Key).ToString(CultureInfo.InvariantCulture)).Append(Strand7Labels.SpaceMultSpace).Append(Num(factor.Value)).Append('\n');
                sb.Append('\n');
            }
        }
        return sb.ToString();

        void Heading(string title)
        {
            // Every section starts with a rule line and then the bracketed title.
            sb.Append(Strand7Labels.SectionRule);
            sb.Append(Strand7Labels.SectionOpen).Append(title).Append(Strand7Labels.SectionClose);
        }

        void Line(params string[] tokens)
        {
            // Tokens are joined by single spaces after a fixed indent, and each line ends with a
            // bare '\n'.
            sb.Append(Strand7Labels.Indent).Append(string.Join(Strand7Labels.Space, tokens)).Append('\n');
        }

        void Field(string name, string value)
        {
            // Names are padded to 28 characters so values line up; longer names are not cut and
            // push their value right.
            sb.Append(Strand7Labels.FieldIndent).Append(name.PadRight(28)).Append(' ').Append(value).Append('\n');
        }

        // Looks up the element's category string and gives it the next number if it is new, so
        // numbering follows first encounter.
        int InternCategory(Element element)
        {
            string category = CategoryString(element);
            if (!categoryIndex.TryGetValue(category, out int index))
                categoryIndex[category] = index = categoryIndex.Count + 1;
            return index;
        }

        int CategoryIndex(string category) => categoryIndex[category];

        void WriteStage(int id, string name, IEnumerable<int> categoryIds)
        {
            // Writes the stage command line, then the sorted group numbers eight per line, so ten
            // groups give a line of eight and a line of two.
            Line(Strand7Labels.StageCommand, id.ToString(CultureInfo.InvariantCulture), Quote(name), Strand7Labels.StageFlag, Strand7Labels.F, Strand7Labels.F, Strand7Labels.StageMode, Num(0));
            List<int> ordered = categoryIds.OrderBy(c => c).ToList();
            for (int i = 0; i < ordered.Count; i += 8)
                sb.Append(Strand7Labels.ListIndent).Append(string.Join(Strand7Labels.Space, ordered.Skip(i).Take(8).Select(c => c.ToString(CultureInfo.InvariantCulture)))).Append('\n');
            sb.Append('\n');
        }

        // Splits one beam end's released freedoms into rotation labels (moment 2, moment 3,
        // torsion) and translation labels (shear 2 to Dimension1, shear 3 to Dimension2, axial to
        // Dimension3); the end code is Code1 for the start and Code2 for the end.
        void WriteBeamReleases(bool isStart, bool axial, bool shear2, bool shear3, bool torsion, bool moment2, bool moment3, int beamId)
        {
            string end = isStart ? Strand7Labels.Code1 : Strand7Labels.Code2;
            var rotations = new List<string>();
            if (moment2) rotations.Add(Strand7Labels.Bend2);
            if (moment3) rotations.Add(Strand7Labels.Bend3);
            if (torsion) rotations.Add(Strand7Labels.Twist);
            if (rotations.Count > 0)
                beamRotationReleases.Add(new[] { Strand7Labels.BeamEndReleaseRotation, beamId.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, end, string.Join(Strand7Labels.Space, rotations) });
            var translations = new List<string>();
            if (shear2) translations.Add(Strand7Labels.Dimension1);
            if (shear3) translations.Add(Strand7Labels.Dimension2);
            if (axial) translations.Add(Strand7Labels.Dimension3);
            if (translations.Count > 0)
                beamTranslationReleases.Add(new[] { Strand7Labels.BeamEndReleaseTranslation, beamId.ToString(CultureInfo.InvariantCulture), Strand7Labels.CommaSpace, end, string.Join(Strand7Labels.Space, translations) });
        }

        string InternSectionColor(SectionProperty property, int fallbackColor)
        {
            // Matches by object reference, so a section equal in value but held as a different
            // object does not supply a colour.
            Element colored = model.Elements.FirstOrDefault(e => ReferenceEquals(e.Property, property) && e.Color.HasValue);
            if (colored == null)
                return fallbackColor.ToString(CultureInfo.InvariantCulture);
            RgbColor color = colored.Color.Value;
            // Packs red into the low byte, green into the next and blue into the third; R=255,
            // G=128, B=0 gives 255 + 32768 = 33023.
            return (color.R | color.G << 8 | color.B << 16).ToString(CultureInfo.InvariantCulture);
        }

        // Returns the 1-based case number by name, ignoring case, or 0 when no case has that name.
        int CaseIndex(LoadCase loadCase) =>
            cases.FindIndex(c => string.Equals(c.Name, loadCase.Name, StringComparison.OrdinalIgnoreCase)) + 1;

        int CaseIndexByName(string caseName) =>
            cases.FindIndex(c => string.Equals(c.Name, caseName, StringComparison.OrdinalIgnoreCase)) + 1;
    }

    /// <summary>
    /// Reads a stage table whose header row holds stage names after the first cell; each later row
    /// names a category in its first cell, and a non-blank cell in column k puts that category in
    /// stage k. For the header "cat,S1,S2" and the row "Deck,x,", Deck joins S1 only.
    /// </summary>
    private static List<(string Name, List<string> Categories)> ParseStagesCsv(string csv)
    {
        // Returns null for blank input or a header with fewer than two cells, which lets the
        // writer fall back to element staging.
        if (string.IsNullOrWhiteSpace(csv))
            return null;
        // Line endings are normalised before splitting, and whitespace-only lines are dropped, so
        // blank rows never shift the table.
        var rows = csv.Replace(Strand7Labels.CarriageReturn, "\n").Split('\n').Where(line => line.Trim().Length > 0).Select(ParseCsvLine).ToList();
        if (rows.Count == 0 || rows[0].Count < 2)
            return null;
        List<(string Name, List<string> Members)> stages = rows[0].Skip(1).Select(name => ((name ?? string.Empty).Trim(), new List<string>())).ToList();
        foreach (List<string> row in rows.Skip(1))
        {
            if (row.Count == 0 || string.IsNullOrWhiteSpace(row[0]))
                continue;
            string category = row[0].Trim();
            // Cells beyond the last header column are ignored, so a ragged row cannot point at a
            // stage that does not exist.
            for (int col = 1; col < row.Count && col <= stages.Count; col++)
                if (!string.IsNullOrWhiteSpace(row[col]))
                    stages[col - 1].Members.Add(category);
        }
        return stages.Select(stage => (stage.Name, stage.Members)).ToList();
    }

    /// <summary>
    /// Splits one CSV line on commas outside quotes; a doubled quote inside quotes becomes one
    /// quote character. For example, a,"b,""c""" gives the tokens a and b,"c".
    /// </summary>
    private static List<string> ParseCsvLine(string line)
    {
        var tokens = new List<string>();
        var current = new StringBuilder();
        bool inQuotes = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (inQuotes)
            {
                if (c == '"')
                {
                    if (i + 1 < line.Length && line[i + 1] == '"') { current.Append('"'); i++; }
                    else inQuotes = false;
                }
                else
                    current.Append(c);
            }
            else if (c == '"')
                inQuotes = true;
            else if (c == ',')
            {
                tokens.Add(current.ToString());
                current.Clear();
            }
            else
                current.Append(c);
        }
        // The last field is always added, so an empty line gives one empty token and a trailing
        // comma gives an empty last token.
        tokens.Add(current.ToString());
        return tokens;
    }

    private static void WriteMaterial(Action<string, string> field, Valdelio.Core.Materials.Material material)
    {
        field(Strand7Labels.MaterialName, Quote(material.Name));
        // Young's modulus is multiplied by 1000; Poisson's ratio and density are written
        // unchanged.
        field(Strand7Labels.Ym, Num(material.YoungsModulus * 1000.0));
        field(Strand7Labels.Nu, Num(material.PoissonsRatio));
        field(Strand7Labels.Rho, Num(material.Density));
    }

    /// <summary>
    /// Writes the section type and its dimensions, converted from millimetres to metres; for an
    /// I-section only the top width and top flange thickness are written, and an unmatched section
    /// type writes only the generic type.
    /// </summary>
    private static void WriteBeamSectionDims(Action<string, string> field, CrossSection section)
    {
        switch (section)
        {
            case SolidRectangleSection rect:
                field(Strand7Labels.SectionType, Strand7Labels.Rectangle);
                field(Strand7Labels.BWidth, Num(rect.Width * 0.001));
                field(Strand7Labels.HDepth, Num(rect.Height * 0.001));
                break;
            case HollowRectangleSection hollow:
                field(Strand7Labels.SectionType, Strand7Labels.HollowRectangle);
                field(Strand7Labels.BWidth, Num(hollow.Width * 0.001));
                field(Strand7Labels.HDepth, Num(hollow.Height * 0.001));
                field(Strand7Labels.Dimension1, Num(hollow.WebThickness * 0.001));
                field(Strand7Labels.Dimension2, Num(hollow.FlangeThickness * 0.001));
                break;
            case SolidCircleSection circle:
                field(Strand7Labels.SectionType, Strand7Labels.SolidCircle);
                field(Strand7Labels.HDepth, Num(circle.Diameter * 0.001));
                break;
            case HollowCircleSection ring:
                field(Strand7Labels.SectionType, Strand7Labels.Tube);
                field(Strand7Labels.HDepth, Num(ring.Diameter * 0.001));
                field(Strand7Labels.Dimension1, Num(ring.Thickness * 0.001));
                break;
            case ISection iSection:
                field(Strand7Labels.SectionType, Strand7Labels.ISection);
                field(Strand7Labels.BWidth, Num(iSection.TopWidth * 0.001));
                field(Strand7Labels.HDepth, Num(iSection.Height * 0.001));
                field(Strand7Labels.Dimension1, Num(iSection.TopFlangeThickness * 0.001));
                field(Strand7Labels.Dimension3, Num(iSection.WebThickness * 0.001));
                break;
            default:
                field(Strand7Labels.SectionType, Strand7Labels.GenericSection);
                break;
        }
    }

    /// <summary>
    /// Enumerates the non-zero X / Y / Z components of a force per length
    /// varying along a beam as (axis prefix, start value, end value) tuples.
    /// A component is skipped when it is zero at both ends.
    /// </summary>
    private static IEnumerable<(string Prefix, double Start, double End)> DecomposeDirections(
        Vector3 start, Vector3 end)
    {
        // The comparisons are exact, so a very small non-zero component still produces a line,
        // while -0.0 counts as zero.
        if (start.X != 0.0 || end.X != 0.0)
            yield return (Strand7Labels.AxisX, start.X, end.X);
        if (start.Y != 0.0 || end.Y != 0.0)
            yield return (Strand7Labels.AxisY, start.Y, end.Y);
        if (start.Z != 0.0 || end.Z != 0.0)
            yield return (Strand7Labels.AxisZ, start.Z, end.Z);
    }

    /// <summary>
    /// Returns the unit vector from start to end, or the X axis when the two nodes are less than
    /// 1e-12 apart.
    /// </summary>
    private static Vector3 BeamAxis(BeamElement beam)
    {
        Vector3 diff = beam.End.Position - beam.Start.Position;
        double length = Math.Sqrt(diff.X * diff.X + diff.Y * diff.Y + diff.Z * diff.Z);
        return length > 1e-12 ? diff * (1.0 / length) : new Vector3(1, 0, 0);
    }

    /// <summary>
    /// Returns the signed angle in degrees, from -180 to 180, that turns a into b about the axis.
    /// For a = (0,0,1), b = (0,1,0) and axis = (1,0,0), the dot product is 0 and the cross product
    /// is (-1,0,0), so the result is atan2(-1, 0) = -90°. The magnitudes of a and b cancel when
    /// both lie perpendicular to a unit-length axis.
    /// </summary>
    private static double AngleBetweenDegrees(Vector3 a, Vector3 b, Vector3 axis)
    {
        double dot = a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        var cross = new Vector3(
            a.Y * b.Z - a.Z * b.Y,
            a.Z * b.X - a.X * b.Z,
            a.X * b.Y - a.Y * b.X);
        return Math.Atan2(
            cross.X * axis.X + cross.Y * axis.Y + cross.Z * axis.Z,
            dot) * 180.0 / Math.PI;
    }

    /// <summary>
    /// Quote characters inside the text are removed rather than escaped, and null becomes an empty
    /// quoted string.
    /// </summary>
    private static string Quote(string s) => Strand7Labels.Quote + (s ?? string.Empty).Replace(Strand7Labels.Quote, Strand7Labels.Empty) + Strand7Labels.Quote;

    /// <summary>
    /// The invariant culture keeps a '.' decimal point in every number, whatever the machine's
    /// locale.
    /// </summary>
    private static string Num(double v) => v.ToString(Strand7Labels.ScientificFormat, CultureInfo.InvariantCulture);

    /// <summary>
    /// The category is the element's explicit categories joined by the separator; failing that, a
    /// prefix plus the text of its staging ranges; failing that, the default category. Elements
    /// with the same ranges therefore share a group.
    /// </summary>
    internal static string CategoryString(Element element)
    {
        List<string> explicitCategories = element.Properties.OfType<CategoriesProperties>().FirstOrDefault()?.Categories;
        if (explicitCategories != null && explicitCategories.Count > 0)
            return string.Join(Strand7Labels.CategorySeparator, explicitCategories);

        StagingProperties staging = element.Properties.OfType<StagingProperties>().FirstOrDefault();
        if (staging == null || staging.Ranges.Count <= 0)
            return Strand7Labels.DefaultCategory;
        return Strand7Labels.StageCategoryPrefix + staging.RangesText();
    }
}
