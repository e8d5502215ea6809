/*
 * Turns a StructuralModel into one block of text made of named tables, each a header line followed
 * by key=value rows, and returns it as a string. Write walks the model in a fixed order:
 * materials, frame and shell sections, joints, connectivity, section assignments, optional
 * per-line settings, supports, groups, load cases, loads and combinations. It hands every header
 * and row to a private Builder, which formats and quotes the values. Element names are allocated
 * once by NameAllocator before any table that refers to elements, and the same dictionaries serve
 * every later table, so a line or area keeps one label throughout. Helper methods map enums to
 * table keywords, split force vectors into per-axis rows and apply fixed unit factors, and
 * optional tables are written only when they have at least one row.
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

namespace Valdelio.Core.Sap2000
{
    /// <summary>
    /// Holds no fields of its own; each call to Write creates its own Builder and NameAllocator
    /// instances, so nothing carries over from one call to the next.
    /// </summary>
    public static class Sap2000Writer
    {
        /// <summary>
        /// Multiplying a megapascal value by this gives kilopascals; it is applied to Young's
        /// modulus and to area pressures, e.g. 210000 becomes 210000000.
        /// </summary>
        private const double KilopascalsPerMegapascal = 1000.0;
        /// <summary>
        /// Standard gravity divided by 1000: a density in kg/m³ times this gives a unit weight in
        /// kN/m³, e.g. 7850 gives about 76.98. It also turns added-mass values into forces.
        /// </summary>
        private const double KilonewtonsPerKilogram = 0.00980665;
        /// <summary>
        /// Section dimensions, shell thickness and line offsets are scaled by this fixed factor
        /// whatever the options' model length factor is, so 300 becomes 0.3.
        /// </summary>
        private const double SectionLengthToMetres = 0.001;

        /// <summary>
        /// Builds the whole text in one pass and returns it; nothing is written to disk and the
        /// model's collections are only read. Passing null uses default options, which supply both
        /// the length factor and the list of combinations.
        /// </summary>
        public static string Write(StructuralModel model, Sap2000WriteOptions options = null)
        {
            if (options == null) options = new Sap2000WriteOptions();
            // L scales only joint coordinates; section-related lengths use SectionLengthToMetres
            // instead. For example, with L = 0.001 a node at X = 5000 is written as 5.
            double L = options.ModelLengthToMetres;
            var b = new Builder();
            // Every table starts with a header line from Builder.Line(string), followed by rows
            // from Builder.Line(fields); the program-control table comes first and has a single
            // row.
            b.Line(KeywordNames.ProgramControlHeader());
            b.Line((KeywordNames.ProgramName(), KeywordNames.ProgramNameValue()),
                (KeywordNames.Version(), KeywordNames.VersionValue()),
                (KeywordNames.CurrentUnits(), KeywordNames.CurrentUnitsValue()));

            // Sections used by the model.
            var materials = model.Materials.ToList();
            // OfType keeps only properties of the given type, so any other property kind is left
            // out of both section tables without notice.
            var beamSections = model.Properties.OfType<BeamSectionProperty>().ToList();
            var shellSections = model.Properties.OfType<ShellSectionProperty>().ToList();

            // MATERIAL PROPERTIES.
            b.Line(KeywordNames.MaterialPropertiesHeader());
            // Materials are written in two tables, first name and type, then elastic values; both
            // loops read the same list, so the rows of the two tables appear in the same order.
            foreach (Material m in materials)
            {
                b.Line((KeywordNames.MaterialName(), m.Name),
                    (KeywordNames.Type(), MaterialTypeName(m.Type)));
            }
            b.Line(KeywordNames.MaterialPropertiesIsotropicHeader());
            foreach (Material m in materials)
            {
                // The modulus goes from MPa to kPa and the density from mass to weight per volume,
                // e.g. E 30000 becomes 30000000 and density 2500 becomes about 24.52.
                b.Line((KeywordNames.MaterialName(), m.Name),
                    (KeywordNames.MaterialElasticity(), m.YoungsModulus * KilopascalsPerMegapascal),
                    (KeywordNames.MaterialPoisson(), m.PoissonsRatio),
                    (KeywordNames.MaterialUnitWeight(), m.Density * KilonewtonsPerKilogram));
            }

            // FRAME SECTIONS — geometry only.
            b.Line(KeywordNames.FrameSectionsHeader());
            foreach (BeamSectionProperty p in beamSections)
            {
                // A zero dimension from ResolveBeamSection means the field does not apply; the
                // checks below drop it, so a general shape row carries only name, material and
                // shape.
                var (shape, section1, section2, flange, web) = ResolveBeamSection(p.Section);
                // The fixed fields come first in the row (section name, material name, shape), and
                // the dimension fields that pass the checks follow in a fixed order.
                var fields = new List<(string, object)>
                {
                    (KeywordNames.FrameSection(), p.Name),
                    (KeywordNames.MaterialName(), p.Material.Name),
                    (KeywordNames.ShapeType(), shape)
                };
                // Only positive dimensions are written, each scaled by 0.001; an I-section 300
                // high writes 0.3.
                if (section1 > 0) fields.Add((KeywordNames.SectionDimension1(), section1 * SectionLengthToMetres));
                if (section2 > 0) fields.Add((KeywordNames.SectionDimension2(), section2 * SectionLengthToMetres));
                if (flange > 0) fields.Add((KeywordNames.FlangeThickness(), flange * SectionLengthToMetres));
                if (web > 0) fields.Add((KeywordNames.WebThickness(), web * SectionLengthToMetres));
                b.Line(fields.ToArray());
            }

            // SHELL SECTIONS.
            b.Line(KeywordNames.ShellSectionsHeader());
            foreach (ShellSectionProperty p in shellSections)
            {
                // Thickness uses the fixed section factor, e.g. 200 becomes 0.2, and the type
                // keyword comes from ShellTypeName.
                b.Line((KeywordNames.ShellSection(), p.Name),
                    (KeywordNames.MaterialName(), p.Material.Name),
                    (KeywordNames.Type(), ShellTypeName(p.Type)),
                    (KeywordNames.Thickness(), p.Thickness * SectionLengthToMetres));
            }

            // JOINT COORDINATES.
            b.Line(KeywordNames.JointCoordinatesHeader());
            // Joints are sorted by Id, so the output order does not depend on the model's node
            // order. The Id is the joint label, and connectivity, restraints and point loads refer
            // to that same Id.
            foreach (Node node in model.Nodes.OrderBy(n => n.Id))
            {
                b.Line((KeywordNames.JointLabel(), node.Id),
                    (KeywordNames.CoordinateSystem(), KeywordNames.GlobalSystem()),
                    (KeywordNames.CoordinateType(), KeywordNames.CartesianType()),
                    (KeywordNames.JointGlobalX(), node.Position.X * L),
                    (KeywordNames.JointGlobalY(), node.Position.Y * L),
                    (KeywordNames.JointGlobalZ(), node.Position.Z * L));
            }

            // CONNECTIVITY — lines and areas.
            var lines = model.LineElements.Cast<BeamElement>().ToList();
            // Cast throws InvalidCastException if any element in these collections is not a
            // BeamElement or a ShellElement, so only models whose lines and areas are of these
            // types can be written.
            var areas = model.AreaElements.Cast<ShellElement>().ToList();

            // Each element keeps its own name where it has one, otherwise a default prefix plus
            // its Id; a name already taken gets a numbered suffix.
            var lineNames = new NameAllocator();
            // Lines and areas use separate allocators, so a line and an area may share a name,
            // while two lines, or two areas, never do.
            var areaNames = new NameAllocator();
            // Names are allocated in the model's element order, so the first element with a given
            // name keeps it and later ones get a suffix. ToDictionary throws if the same element
            // object appears twice in a list.
            var lineName = lines.ToDictionary(l => l, l => lineNames.Allocate(l.Name, KeywordNames.DefaultLineName(), l.Id));
            var areaName = areas.ToDictionary(a => a, a => areaNames.Allocate(a.Name, KeywordNames.DefaultAreaName(), a.Id));

            b.Line(KeywordNames.ConnectivityLineHeader());
            foreach (BeamElement elem in lines)
            {
                b.Line((KeywordNames.LineLabel(), lineName[elem]),
                    (KeywordNames.JointI(), elem.Start.Id),
                    (KeywordNames.JointJ(), elem.End.Id));
            }

            b.Line(KeywordNames.ConnectivityAreaHeader());
            foreach (ShellElement elem in areas)
            {
                // The joint count is written first, then one field per node whose key is the joint
                // label keyword plus a 1-based index.
                var fields = new List<(string, object)>
                {
                    (KeywordNames.AreaLabel(), areaName[elem]),
                    (KeywordNames.NumberJoints(), elem.Nodes.Count)
                };
                // Node order is kept as stored in the element; a four-node shell writes keys
                // ending 1, 2, 3 and 4 for Nodes[0] through Nodes[3].
                for (int i = 0; i < elem.Nodes.Count; i++) fields.Add((KeywordNames.JointLabel() + (i + 1), elem.Nodes[i].Id));
                b.Line(fields.ToArray());
            }

            // SECTION ASSIGNMENTS — lines and areas.
            b.Line(KeywordNames.FrameSectionAssignmentsHeader());
            // The section name written here matches a FrameSection row above only when the
            // element's property is also in model.Properties, since the section tables were built
            // from that collection.
            foreach (BeamElement elem in lines)
            {
                b.Line((KeywordNames.LineLabel(), lineName[elem]),
                    (KeywordNames.LineSection(), elem.Property.Name));
            }

            b.Line(KeywordNames.AreaSectionAssignmentsHeader());
            foreach (ShellElement elem in areas)
            {
                b.Line((KeywordNames.AreaLabel(), areaName[elem]),
                    (KeywordNames.ShellSection(), elem.Property.Name));
            }

            // INSERTION POINTS — cardinal point and end offsets of lines off the default.
            var insertions = lines
                .Where(e => e.Justification != BeamJustification.GeometryCenter
                    || e.Offset.X != 0 || e.Offset.Y != 0 || e.Offset.Z != 0)
                .ToList();
            // An element enters this table if its justification is not GeometryCenter or any
            // offset component is non-zero; when no element qualifies, the header is skipped as
            // well.
            if (insertions.Count > 0)
            {
                b.Line(KeywordNames.LineInsertionPointHeader());
                foreach (BeamElement elem in insertions)
                {
                    b.Line((KeywordNames.LineLabel(), lineName[elem]),
                        (KeywordNames.CardinalPoint(), JustificationCode(elem.Justification)),
                        (KeywordNames.OffsetXI(), elem.Offset.X * SectionLengthToMetres),
                        (KeywordNames.OffsetYI(), elem.Offset.Y * SectionLengthToMetres),
                        (KeywordNames.OffsetZI(), elem.Offset.Z * SectionLengthToMetres),
                        (KeywordNames.OffsetXJ(), elem.Offset.X * SectionLengthToMetres),
                        (KeywordNames.OffsetYJ(), elem.Offset.Y * SectionLengthToMetres),
                        (KeywordNames.OffsetZJ(), elem.Offset.Z * SectionLengthToMetres));
                }
            }

            // LOCAL AXES — lines rotated about their own axis.
            var rotated = lines.Where(e => Math.Abs(e.RotationDegrees) > 1e-9).ToList();
            // A rotation whose magnitude is below 1e-9 degrees counts as none and gets no row;
            // other angles are written in degrees, unchanged.
            if (rotated.Count > 0)
            {
                b.Line(KeywordNames.LineLocalAxesHeader());
                foreach (BeamElement elem in rotated)
                {
                    b.Line((KeywordNames.LineLabel(), lineName[elem]),
                        (KeywordNames.Angle(), elem.RotationDegrees));
                }
            }

            // RELEASES — one flag per end and DOF.
            var releases = lines
                .Select(e => (Element: e, Release: e.Properties.OfType<ReleaseProperties>().FirstOrDefault()))
                .Where(x => x.Release != null && x.Release.Any)
                .ToList();
            // Only the first ReleaseProperties of an element is used, and only when its Any flag
            // is set; each of the twelve end flags goes through ToCode.
            if (releases.Count > 0)
            {
                b.Line(KeywordNames.LineReleasesHeader());
                foreach (var item in releases)
                {
                    BeamElement e = item.Element;
                    ReleaseProperties r = item.Release;
                    // The row lists the six degrees of freedom at end I, then the same six at end
                    // J.
                    b.Line((KeywordNames.LineLabel(), lineName[e]),
                        (KeywordNames.PI(), ToCode(r.PI)),
                        (KeywordNames.V2I(), ToCode(r.V2I)),
                        (KeywordNames.V3I(), ToCode(r.V3I)),
                        (KeywordNames.TI(), ToCode(r.TI)),
                        (KeywordNames.M2I(), ToCode(r.M2I)),
                        (KeywordNames.M3I(), ToCode(r.M3I)),
                        (KeywordNames.PJ(), ToCode(r.PJ)),
                        (KeywordNames.V2J(), ToCode(r.V2J)),
                        (KeywordNames.V3J(), ToCode(r.V3J)),
                        (KeywordNames.TJ(), ToCode(r.TJ)),
                        (KeywordNames.M2J(), ToCode(r.M2J)),
                        (KeywordNames.M3J(), ToCode(r.M3J)));
                }
            }

            // MODIFIERS — factors keyed by property, 1 where not listed.
            var lineModifiers = lines
                .Select(e => (Element: e, Properties: e.Properties.OfType<StiffnessModifierProperties>().FirstOrDefault()))
                .Where(x => x.Properties != null && x.Properties.Any)
                .ToList();
            // Each row carries all eight line factors; Factor supplies 1 for any key missing from
            // the element's dictionary, so a dictionary listing only bending about Y writes that
            // factor and seven 1s.
            if (lineModifiers.Count > 0)
            {
                b.Line(KeywordNames.LinePropertyModifiersHeader());
                foreach (var item in lineModifiers)
                {
                    BeamElement e = item.Element;
                    StiffnessModifierProperties m = item.Properties;
                    b.Line((KeywordNames.LineLabel(), lineName[e]),
                        (KeywordNames.LineModCrossSectionArea(), Factor(KeywordNames.LineCrossSectionArea(), m)),
                        (KeywordNames.LineModShearArea2(), Factor(KeywordNames.LineShearArea2(), m)),
                        (KeywordNames.LineModShearArea3(), Factor(KeywordNames.LineShearArea3(), m)),
                        (KeywordNames.LineModTorsConst(), Factor(KeywordNames.LineTorsConst(), m)),
                        (KeywordNames.LineModBendY(), Factor(KeywordNames.LineBendY(), m)),
                        (KeywordNames.LineModBendZ(), Factor(KeywordNames.LineBendZ(), m)),
                        (KeywordNames.ModMass(), Factor(KeywordNames.Mass(), m)),
                        (KeywordNames.ModWeight(), Factor(KeywordNames.Weight(), m)));
                }
            }

            // Same scheme as for lines, with ten area factors; only the first
            // StiffnessModifierProperties is used, and only when its Any flag is set.
            var areaModifiers = areas
                .Select(e => (Element: e, Properties: e.Properties.OfType<StiffnessModifierProperties>().FirstOrDefault()))
                .Where(x => x.Properties != null && x.Properties.Any)
                .ToList();
            if (areaModifiers.Count > 0)
            {
                b.Line(KeywordNames.AreaPropertyModifiersHeader());
                foreach (var item in areaModifiers)
                {
                    ShellElement e = item.Element;
                    StiffnessModifierProperties m = item.Properties;
                    b.Line((KeywordNames.AreaLabel(), areaName[e]),
                        (KeywordNames.AreaMembraneF11Mod(), Factor(KeywordNames.AreaMembraneF11(), m)),
                        (KeywordNames.AreaMembraneF22Mod(), Factor(KeywordNames.AreaMembraneF22(), m)),
                        (KeywordNames.AreaMembraneF12Mod(), Factor(KeywordNames.AreaMembraneF12(), m)),
                        (KeywordNames.AreaShearF13Mod(), Factor(KeywordNames.AreaShearF13(), m)),
                        (KeywordNames.AreaShearF23Mod(), Factor(KeywordNames.AreaShearF23(), m)),
                        (KeywordNames.AreaBendingM11Mod(), Factor(KeywordNames.AreaBendingM11(), m)),
                        (KeywordNames.AreaBendingM22Mod(), Factor(KeywordNames.AreaBendingM22(), m)),
                        (KeywordNames.AreaBendingM12Mod(), Factor(KeywordNames.AreaBendingM12(), m)),
                        (KeywordNames.ModMass(), Factor(KeywordNames.Mass(), m)),
                        (KeywordNames.ModWeight(), Factor(KeywordNames.Weight(), m)));
                }
            }

            // BUCKLING — unsupported lengths as ratios of the member length, and factors.
            var buckling = lines
                .Select(e => (Element: e, Properties: e.Properties.OfType<BucklingProperties>().FirstOrDefault()))
                .Where(x => x.Properties != null)
                .ToList();
            // Any element carrying BucklingProperties gets a row, with no further check.
            // Unsupported lengths become ratios of the node-to-node distance, and the two
            // effective length factors are written unchanged.
            if (buckling.Count > 0)
            {
                b.Line(KeywordNames.SteelDesignOverwritesHeader());
                foreach (var item in buckling)
                {
                    BeamElement e = item.Element;
                    BucklingProperties props = item.Properties;
                    // This is the distance between the start and end node positions in model
                    // units, and offsets do not change it; nodes at (0,0,0) and (0,0,6) give 6, so
                    // LengthY 3 becomes 0.5.
                    double clearLength = (e.End.Position - e.Start.Position).Length;
                    // ToUnbracedLength writes 0 for any length that is not positive, so a property
                    // left at 0 stays 0 in the ratio.
                    b.Line((KeywordNames.LineLabel(), lineName[e]),
                        (KeywordNames.UnsupportedLengthY(), ToUnbracedLength(props.LengthY, clearLength)),
                        (KeywordNames.UnsupportedLengthZ(), ToUnbracedLength(props.LengthZ, clearLength)),
                        (KeywordNames.UnsupportedLengthLateralTorsional(), ToUnbracedLength(props.LengthLateralTorsional, clearLength)),
                        (KeywordNames.EffectiveLengthFactorY(), props.FactorY),
                        (KeywordNames.EffectiveLengthFactorZ(), props.FactorZ));
                }
            }

            // Only supports of the lowest freedom case are written; with no supports it is 1.
            int freedomCase = model.Supports.Count > 0 ? model.Supports.Min(s => s.FreedomCase) : 1;

            // JOINT RESTRAINTS — support conditions.
            b.Line(KeywordNames.JointRestraintsHeader());
            // A support is written only if it belongs to the chosen freedom case and restrains at
            // least one of the six degrees of freedom; a fully free support produces no row.
            foreach (Support s in model.Supports.Where(s => s.FreedomCase == freedomCase && (s.Tx || s.Ty || s.Tz || s.Rx || s.Ry || s.Rz)))
            {
                b.Line((KeywordNames.JointLabel(), s.Node.Id),
                    (KeywordNames.U1(), ToCode(s.Tx)),
                    (KeywordNames.U2(), ToCode(s.Ty)),
                    (KeywordNames.U3(), ToCode(s.Tz)),
                    (KeywordNames.R1(), ToCode(s.Rx)),
                    (KeywordNames.R2(), ToCode(s.Ry)),
                    (KeywordNames.R3(), ToCode(s.Rz)));
            }

            // GROUPS — the element categories, one row per category and element.
            BuildGroupsTable(b, lines, lineName, areas, areaName);

            // Load cases — the model's own first, so an imported model keeps its natures.
            var cases = InferLoadCases(model);
            // Every case name a combination uses must have a definition, so names not already
            // present, ignoring case, are added here.
            foreach (LoadCombination combination in options.Combinations)
            {
                foreach (string caseName in combination.Factors.Keys)
                {
                    if (!cases.Any(c => string.Equals(c.Name, caseName, StringComparison.OrdinalIgnoreCase)))
                    {
                        // The nature of an added case is inferred from its name, and it gets the
                        // linear-static type with the same last two arguments as the built-in dead
                        // case.
                        cases.Add(new LoadCase(caseName, LoadCaseNaming.Infer(caseName), LoadCaseType.LinearStatic, 0, KeywordNames.DefaultText()));
                    }
                }
            }

            // LOAD CASE DEFINITIONS.
            if (cases.Count > 0)
            {
                b.Line(KeywordNames.LoadCasesHeader());
                foreach (LoadCase c in cases)
                {
                    // Only dead-nature cases get a self-weight multiplier of 1; every other nature
                    // gets 0.
                    b.Line((KeywordNames.LoadCaseName(), c.Name),
                        (KeywordNames.LoadCaseType(), LoadCaseTypeName(c.Nature)),
                        (KeywordNames.SelfWtMultiplier(), c.Nature == LoadNature.Dead ? 1.0 : 0.0));
                }
            }

            // JOINT LOADS — point loads.
            var pointLoads = model.Loads.Where(l => l.Force.X != 0 || l.Force.Y != 0 || l.Force.Z != 0
                || l.Moment.X != 0 || l.Moment.Y != 0 || l.Moment.Z != 0).ToList();
            // Loads whose six components are all zero are dropped; force and moment values are
            // written as stored, with no unit factor.
            if (pointLoads.Count > 0)
            {
                b.Line(KeywordNames.JointLoadsHeader());
                foreach (PointLoad load in pointLoads)
                {
                    // The foreach casts each entry of model.Loads to PointLoad, and its node Id
                    // links the row back to the joint table.
                    b.Line((KeywordNames.JointLabel(), load.Node.Id),
                        (KeywordNames.LoadCaseName(), load.CaseName),
                        (KeywordNames.LoadForceX(), load.Force.X),
                        (KeywordNames.LoadForceY(), load.Force.Y),
                        (KeywordNames.LoadForceZ(), load.Force.Z),
                        (KeywordNames.LoadMomentX(), load.Moment.X),
                        (KeywordNames.LoadMomentY(), load.Moment.Y),
                        (KeywordNames.LoadMomentZ(), load.Moment.Z));
                }
            }

            // FRAME LOADS — distributed forces, per axis.
            var frameLoadRows = new List<(string, object)[]>();
            // Rows are gathered before the header is written, so the table is left out when no
            // line carries a LineLoad.
            foreach (BeamElement elem in lines)
            {
                foreach (LineLoad load in elem.Loads.OfType<LineLoad>())
                {
                    // Loads in local axes use the local coordinate system and local direction
                    // keys; any other axes value is written in the global system.
                    string sap2000Axes = load.Axes == LoadAxes.Local ? KeywordNames.LocalSystem() : KeywordNames.GlobalSystem();
                    // Each axis with a non-zero value at either end gives one row; start (0,0,-5)
                    // and end (0,0,-3) give a single row with -5 and -3. Start and end positions
                    // are written unchanged.
                    foreach (var force in ComponentForces(load.ForcePerLengthStart, load.ForcePerLengthEnd, load.Axes))
                    {
                        frameLoadRows.Add(new (string, object)[]
                        {
                            (KeywordNames.LineLabel(), lineName[elem]),
                            (KeywordNames.LoadCaseName(), load.CaseName),
                            (KeywordNames.Type(), KeywordNames.LoadTypeForce()),
                            (KeywordNames.CoordinateSystem(), sap2000Axes),
                            (KeywordNames.LoadDirection(), force.Direction),
                            (KeywordNames.LoadValueStart(), force.Start),
                            (KeywordNames.LoadValueEnd(), force.End),
                            (KeywordNames.LoadPositionStart(), load.StartPosition),
                            (KeywordNames.LoadPositionEnd(), load.EndPosition)
                        });
                    }
                }
            }
            if (frameLoadRows.Count > 0)
            {
                b.Line(KeywordNames.FrameLoadsDistributedHeader());
                foreach (var row in frameLoadRows) b.Line(row);
            }

            // AREA LOADS — shell patch, vector, added-mass and pressure loads.
            var areaLoadRows = new List<(string, object)[]>();
            // Each area load becomes zero or more rows; load kinds the switch does not match are
            // skipped by the default branch.
            foreach (ShellElement elem in areas)
            {
                foreach (Load load in elem.Loads)
                {
                    Vector3 force;
                    // Two-way is the distribution for every load kind except a uniform patch,
                    // pressures included, because loadType is changed only in the patch case.
                    string loadType = KeywordNames.TwoWay();
                    switch (load)
                    {
                        case LoadPatch patch:
                            force = patch.ForcePerArea;
                            // A uniform patch maps to one-way and any other distribution to
                            // two-way.
                            loadType = patch.Distribution == LoadPatchDistribution.Uniform ? KeywordNames.OneWay() : KeywordNames.TwoWay();
                            break;
                        case AreaVectorLoad vector:
                            force = vector.ForcePerArea;
                            break;
                        case AddedMassLoad mass:
                        {
                            // The force the mass produces along its direction.
                            double magnitude = mass.Direction.Length;
                            // A direction of near-zero length cannot be scaled to the mass's
                            // force, so the load is skipped rather than divided by almost zero.
                            if (magnitude < 1e-12) continue;
                            // The direction is rescaled to a vector whose length is the mass times
                            // 0.00980665; direction (0,0,-2) with value 100 gives (0,0,-0.980665).
                            force = mass.Direction * ((mass.Value * KilonewtonsPerKilogram) / magnitude);
                            break;
                        }
                        case AreaPressureLoad pressure:
                        {
                            // A pressure is written as a single row.
                            areaLoadRows.Add(new (string, object)[]
                            {
                                (KeywordNames.AreaLabel(), areaName[elem]),
                                (KeywordNames.LoadCaseName(), pressure.CaseName),
                                (KeywordNames.CoordinateSystem(), KeywordNames.GlobalSystem()),
                                (KeywordNames.LoadDirection(), KeywordNames.PressureDirection()),
                                (KeywordNames.LoadValue(), pressure.Pressure * KilopascalsPerMegapascal),
                                (KeywordNames.AreaLoadType(), loadType)
                            });
                            // continue skips the component loop below, so a pressure never becomes
                            // per-axis rows; its value is scaled from MPa to kPa, e.g. 0.005
                            // becomes 5.
                            continue;
                        }
                        default:
                            continue;
                    }
                    // Start and end are the same vector, so each non-zero global component gives
                    // exactly one row, which uses its Start value.
                    foreach (var component in ComponentForces(force, force, LoadAxes.Global))
                    {
                        areaLoadRows.Add(new (string, object)[]
                        {
                            (KeywordNames.AreaLabel(), areaName[elem]),
                            (KeywordNames.LoadCaseName(), load.CaseName),
                            (KeywordNames.CoordinateSystem(), KeywordNames.GlobalSystem()),
                            (KeywordNames.LoadDirection(), component.Direction),
                            (KeywordNames.LoadValue(), component.Start),
                            (KeywordNames.AreaLoadType(), loadType)
                        });
                    }
                }
            }
            if (areaLoadRows.Count > 0)
            {
                b.Line(KeywordNames.AreaLoadsUniformHeader());
                foreach (var row in areaLoadRows) b.Line(row);
            }

            // TEMPERATURE LOADS — a temperature change per line and area.
            var temperatureLoads = lines
                .SelectMany(e => e.Loads.OfType<ThermalLoad>().Select(load => (Element: e, Load: load)))
                .ToList();
            // Temperature changes are written unscaled. Lines and areas go to separate tables,
            // each written only when it has rows.
            if (temperatureLoads.Count > 0)
            {
                b.Line(KeywordNames.FrameLoadsTemperatureHeader());
                foreach (var item in temperatureLoads)
                {
                    b.Line((KeywordNames.LineLabel(), lineName[item.Element]),
                        (KeywordNames.LoadCaseName(), item.Load.CaseName),
                        (KeywordNames.Type(), KeywordNames.Temperature()),
                        (KeywordNames.LoadTemperature(), item.Load.TemperatureChange));
                }
            }

            var areaTemperatureLoads = areas
                .SelectMany(e => e.Loads.OfType<ThermalLoad>().Select(load => (Element: e, Load: load)))
                .ToList();
            if (areaTemperatureLoads.Count > 0)
            {
                b.Line(KeywordNames.AreaLoadsTemperatureHeader());
                foreach (var item in areaTemperatureLoads)
                {
                    b.Line((KeywordNames.AreaLabel(), areaName[item.Element]),
                        (KeywordNames.LoadCaseName(), item.Load.CaseName),
                        (KeywordNames.Type(), KeywordNames.Temperature()),
                        (KeywordNames.LoadTemperature(), item.Load.TemperatureChange));
                }
            }

            // LOAD COMBINATIONS, last.
            if (options.Combinations.Count > 0)
            {
                // Combinations come last, after every case definition they refer to.
                b.Line(KeywordNames.ComboDefinitionsHeader());
                foreach (LoadCombination combination in options.Combinations)
                {
                    // The first row of each combination also carries the combination type; later
                    // rows repeat only the name, case and factor. A combination with no factors
                    // writes no rows.
                    bool first = true;
                    foreach (var factor in combination.Factors)
                    {
                        if (first)
                        {
                            b.Line((KeywordNames.ComboName(), combination.Name),
                                (KeywordNames.ComboType(), KeywordNames.ComboTypeLinearAdd()),
                                (KeywordNames.ComboCaseName(), factor.Key),
                                (KeywordNames.LoadSF(), factor.Value));
                        }
                        else
                        {
                            b.Line((KeywordNames.ComboName(), combination.Name),
                                (KeywordNames.ComboCaseName(), factor.Key),
                                (KeywordNames.LoadSF(), factor.Value));
                        }
                        first = false;
                    }
                }
            }
            return b.ToString();
        }

        /// <summary>
        /// Booleans become the table's yes and no keywords; release flags and support restraints
        /// both use this.
        /// </summary>
        private static string ToCode(bool value) => value ? KeywordNames.Yes() : KeywordNames.No();

        // A stiffness modifier factor, 1 where the element does not list it.
        private static double Factor(string key, StiffnessModifierProperties m)
            => m.Factors.TryGetValue(key, out double value) ? value : 1.0;

        // An unsupported length as a ratio of the member length, 0 where either is not positive.
        private static double ToUnbracedLength(double oneAxisLength, double clearLength)
            => oneAxisLength > 0 && clearLength > 0 ? oneAxisLength / clearLength : 0.0;

        /// <summary>
        /// Maps a cross-section to a shape keyword and up to four dimensions in section units; a
        /// dimension of 0 tells Write to leave that field out.
        /// </summary>
        internal static (string ShapeType, double Section1, double Section2, double Flange, double Web) ResolveBeamSection(CrossSection section)
        {
            switch (section)
            {
                case ISection i:
                    // An unequal I-section is reduced to a single width, the larger of top and
                    // bottom, and to the top flange thickness; widths 200 and 150 give 200.
                    return (KeywordNames.ShapeI(), i.Height, Math.Max(i.TopWidth, i.BottomWidth), i.TopFlangeThickness, i.WebThickness);
                case TSection t:
                    return (KeywordNames.ShapeTee(), t.Height, t.Width, t.FlangeThickness, t.WebThickness);
                case AngleSection a:
                    // An angle has a single thickness, which fills both the flange and web slots.
                    return (KeywordNames.Angle(), a.LegY, a.LegZ, a.Thickness, a.Thickness);
                case ChannelSection c:
                    return (KeywordNames.ShapeChannel(), c.Height, c.Width, c.FlangeThickness, c.WebThickness);
                case HollowCircleSection trHollow:
                    // A hollow circle writes its diameter and wall thickness only; a solid circle
                    // writes just its diameter.
                    return (KeywordNames.ShapePipe(), trHollow.Diameter, 0.0, trHollow.Thickness, 0.0);
                case SolidCircleSection trSolid:
                    return (KeywordNames.ShapeCircle(), trSolid.Diameter, 0.0, 0.0, 0.0);
                case HollowRectangleSection rectHollow:
                    return (KeywordNames.ShapeBox(), rectHollow.Height, rectHollow.Width, rectHollow.FlangeThickness, rectHollow.WebThickness);
                case SolidRectangleSection rectSolid:
                    return (KeywordNames.ShapeRectangular(), rectSolid.Height, rectSolid.Width, 0.0, 0.0);
                case RectangularSection rect:
                    return (KeywordNames.ShapeRectangular(), rect.Height, rect.Width, 0.0, 0.0);
                default:
                    // Any other section becomes a general shape with all dimensions 0, so its row
                    // has no dimension fields.
                    return (KeywordNames.ShapeGeneral(), 0.0, 0.0, 0.0, 0.0);
            }
        }

        // Every load case the model's element and point loads name, after the dead case; a repeated name
        // keeps its first definition.
        private static List<LoadCase> InferLoadCases(StructuralModel model)
        {
            // The built-in dead case is created first and seeds the lookup, so a model case with
            // the same name never replaces it.
            var cases = new List<LoadCase> { new LoadCase(KeywordNames.Dead(), LoadNature.Dead, LoadCaseType.LinearStatic, 0, KeywordNames.DefaultText()) };
            // The comparison is ordinal, so names that differ only in case are distinct here,
            // while the combination step in Write ignores case.
            var seen = new Dictionary<string, LoadCase>(StringComparer.Ordinal) { [KeywordNames.Dead()] = cases[0] };

            foreach (var element in model.Elements)
            {
                // Element loads are visited before point loads, and the first case seen under a
                // given name is the one kept.
                foreach (var load in element.Loads) Remember(load.Case);
            }
            foreach (var load in model.Loads) Remember(load.Case);

            // The result always holds at least the dead case, so Write's case definition table is
            // never empty.
            return seen.Values.ToList();

            void Remember(LoadCase loadCase)
            {
                // Null or empty names are skipped, and a repeated name keeps the earlier case.
                if (string.IsNullOrEmpty(loadCase.Name) || seen.ContainsKey(loadCase.Name)) return;
                seen[loadCase.Name] = loadCase;
            }
        }

        /// <summary>
        /// Listed material types map to their keywords, and any other type falls back to the
        /// generic other keyword.
        /// </summary>
        private static string MaterialTypeName(MaterialType type)
        {
            switch (type)
            {
                case MaterialType.Concrete: return KeywordNames.MaterialTypeConcrete();
                case MaterialType.Steel: return KeywordNames.MaterialTypeSteel();
                case MaterialType.Timber: return KeywordNames.MaterialTypeTimber();
                case MaterialType.Aluminium: return KeywordNames.MaterialTypeAluminium();
                case MaterialType.Masonry: return KeywordNames.MaterialTypeMasonry();
                default: return KeywordNames.Other();
            }
        }

        /// <summary>
        /// Maps a case's nature to the table's case type keyword; natures not listed become the
        /// other keyword.
        /// </summary>
        private static string LoadCaseTypeName(LoadNature n)
        {
            switch (n)
            {
                case LoadNature.Dead: return KeywordNames.Dead();
                case LoadNature.SuperimposedDead: return KeywordNames.SuperDead();
                case LoadNature.Live: return KeywordNames.Live();
                case LoadNature.LiveReducible: return KeywordNames.ReduceLive();
                case LoadNature.LiveRoof: return KeywordNames.RoofLive();
                case LoadNature.Wind: return KeywordNames.Wind();
                case LoadNature.Seismic: return KeywordNames.QuakeLoad();
                case LoadNature.Snow: return KeywordNames.Snow();
                case LoadNature.Thermal: return KeywordNames.Temperature();
                default: return KeywordNames.Other();
            }
        }

        /// <summary>
        /// Membrane, plate, thick, 3D and null types map directly; every other value is written as
        /// a thin shell.
        /// </summary>
        private static string ShellTypeName(ShellType t)
        {
            switch (t)
            {
                case ShellType.Membrane: return KeywordNames.Membrane();
                case ShellType.Plate: return KeywordNames.Plate();
                case ShellType.ShellRM: return KeywordNames.ShellThick();
                case ShellType.Shell3D: return KeywordNames.Shell3D();
                case ShellType.Null: return KeywordNames.ShellTypeNull();
                default: return KeywordNames.ShellThin();
            }
        }

        /// <summary>
        /// Cardinal points 1 to 9 run row by row across a three-by-three grid, from bottom-left to
        /// top-right, so TopCenter is 8. Every other value, GeometryCenter included, gives 10.
        /// </summary>
        private static int JustificationCode(BeamJustification j)
        {
            switch (j)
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

        /// <summary>
        /// Splits a start and an end vector into per-axis entries, skipping any axis that is zero
        /// at both ends. It is a lazy iterator, so nothing runs until it is enumerated.
        /// </summary>
        internal static IEnumerable<(string Direction, double Start, double End)> ComponentForces(Vector3 start, Vector3 end, LoadAxes axes)
        {
            string axis1 = axes == LoadAxes.Local ? KeywordNames.LoadDirectionLocal1() : KeywordNames.LoadDirectionGlobal1();
            string axis2 = axes == LoadAxes.Local ? KeywordNames.LoadDirectionLocal2() : KeywordNames.LoadDirectionGlobal2();
            string axis3 = axes == LoadAxes.Local ? KeywordNames.LoadDirectionLocal3() : KeywordNames.LoadDirectionGlobal3();
            // An axis that is zero at one end but not the other is still written; start X 0 and
            // end X 4 yield (axis1, 0, 4).
            if (start.X != 0 || end.X != 0) yield return (axis1, start.X, end.X);
            if (start.Y != 0 || end.Y != 0) yield return (axis2, start.Y, end.Y);
            if (start.Z != 0 || end.Z != 0) yield return (axis3, start.Z, end.Z);
        }

        // The categories an element carries, or an empty list where it has none.
        private static List<string> ElementGroups(Element e)
            => e.Properties.OfType<CategoriesProperties>().FirstOrDefault()?.Categories?.ToList() ?? new List<string>();

        // The GROUPS table — one row per category of every line and area. The table is only
        // written when there is something to put in it.
        private static void BuildGroupsTable(Builder b,
            List<BeamElement> lines, Dictionary<BeamElement, string> lineName,
            List<ShellElement> areas, Dictionary<ShellElement, string> areaName)
        {
            // Rows are gathered first, so the header is written only when some element has at
            // least one category.
            var rows = new List<(string Group, string ObjectType, string Name)>();

            foreach (var e in lines)
            {
                // Each category of each line is one row, lines before areas; a category name
                // repeated on one element gives repeated rows.
                foreach (var g in ElementGroups(e)) rows.Add((g, KeywordNames.LineLabel(), lineName[e]));
            }
            foreach (var e in areas)
            {
                foreach (var g in ElementGroups(e)) rows.Add((g, KeywordNames.AreaLabel(), areaName[e]));
            }

            if (rows.Count == 0) return;

            b.Line(KeywordNames.GroupsHeader());
            foreach (var (group, objectType, name) in rows)
                b.Line((KeywordNames.GroupName(), group), (KeywordNames.ObjectType(), objectType), (KeywordNames.ObjectLabel(), name));
        }

        /// <summary>Collects the text of the file, one table header or row per line.</summary>
        private sealed class Builder
        {
            /// <summary>
            /// Accumulates the whole output, which ToString returns once Write has finished.
            /// </summary>
            private readonly StringBuilder text = new StringBuilder();

            /// <summary>
            /// Writes a table header wrapped in the prefix and suffix keywords; no newline is
            /// appended here.
            /// </summary>
            public void Line(string table)
            {
                text.Append(KeywordNames.TablePrefix()).Append(table).Append(KeywordNames.TableSuffix());
            }

            /// <summary>
            /// A row begins with the separator, each field is followed by one, and a newline ends
            /// it; two fields give separator, k1=v1, separator, k2=v2, separator, newline.
            /// </summary>
            public void Line(params (string Key, object Value)[] fields)
            {
                text.Append(KeywordNames.FieldSeparator());
                foreach (var (key, value) in fields)
                {
                    text.Append(key).Append('=').Append(Format(value)).Append(KeywordNames.FieldSeparator());
                }
                text.Append('\n');
            }

            private static string Format(object value)
            {
                string s;
                // Doubles use the keyword number format with the invariant culture, so a decimal
                // point is written even where the machine's culture uses a comma. Ints also use
                // the invariant culture, and null becomes an empty string.
                if (value is double d) s = d.ToString(KeywordNames.NumberFormat(), CultureInfo.InvariantCulture);
                else if (value is int i) s = i.ToString(CultureInfo.InvariantCulture);
                else s = value?.ToString() ?? string.Empty;

                // A value containing a space, comma, double quote or '=' is wrapped in the quote
                // keyword so the row can still be split into fields; any other value is returned
                // as it is.
                if (s.IndexOfAny(new[] { ' ', ',', '"', '=' }) < 0) return s;
                return KeywordNames.Quote() + s.Replace(KeywordNames.Quote(), KeywordNames.DefaultText()) + KeywordNames.Quote();
            }

            public override string ToString() => text.ToString();
        }

        /// <summary>Unique frame/area names for a set of elements.</summary>
        /// <remarks>
        /// An element without a name of its own gets the fallback prefix plus its Id; a name
        /// already handed out gets a separator and a running number appended.
        /// </remarks>
        private sealed class NameAllocator
        {
            /// <summary>
            /// Ordinal comparison, so names differing only in case are both accepted as distinct.
            /// </summary>
            private readonly HashSet<string> used = new HashSet<string>(StringComparer.Ordinal);

            /// <summary>
            /// Returns a name this instance has not handed out before and records it as used.
            /// </summary>
            public string Allocate(string preferred, string fallback, int id)
            {
                // A null, empty or whitespace-only preferred name falls back to the prefix
                // followed by the Id, e.g. prefix plus 12.
                string candidate = string.IsNullOrWhiteSpace(preferred) ? fallback + id : preferred;
                string name = candidate;
                // The first clash gets suffix 2, because the counter is incremented before use;
                // "B1" allocated twice yields "B1", then "B1" plus separator plus 2, and a third
                // request gives 3. The loop keeps counting while a suffixed name is also taken.
                int suffix = 1;
                while (!used.Add(name)) name = candidate + KeywordNames.NameSuffixSeparator() + (++suffix);
                return name;
            }
        }
    }
}
