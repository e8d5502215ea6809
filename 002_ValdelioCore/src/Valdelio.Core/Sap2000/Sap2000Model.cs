using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Sap2000
{
    /// <summary>
    /// An SAP2000 <b>structural model</b>, read from a <c>.s2k</c> text file: the units in force, joints,
    /// frames, areas, materials, sections, assignments, combinations, groups and loads.
    /// </summary>
    public sealed class Sap2000Model
    {
        /// <summary>The unit system the figures below are expressed in.</summary>
        public Sap2000Units Units { get; private set; } = new Sap2000Units(S2K.DefaultLengthUnit, S2K.DefaultForceUnit);

        /// <summary>Joints by name.</summary>
        public IReadOnlyDictionary<string, SapJoint> Joints { get; private set; } = new Dictionary<string, SapJoint>();

        /// <summary>The frames, in file order.</summary>
        public IReadOnlyList<SapFrame> Frames { get; private set; } = Array.Empty<SapFrame>();

        /// <summary>The areas, in file order.</summary>
        public IReadOnlyList<SapArea> Areas { get; private set; } = Array.Empty<SapArea>();

        /// <summary>Frame sections by name.</summary>
        public IReadOnlyDictionary<string, SapFrameSection> FrameSections { get; private set; } = new Dictionary<string, SapFrameSection>();

        /// <summary>Area (shell) sections by name.</summary>
        public IReadOnlyDictionary<string, SapAreaSection> AreaSections { get; private set; } = new Dictionary<string, SapAreaSection>();

        /// <summary>Frame→section assignments, by frame name.</summary>
        public IReadOnlyDictionary<string, string> FrameAssigns { get; private set; } = new Dictionary<string, string>();

        /// <summary>Area→section assignments, by area name.</summary>
        public IReadOnlyDictionary<string, string> AreaAssigns { get; private set; } = new Dictionary<string, string>();

        /// <summary>Frame→end-release assignments, by frame name.</summary>
        public IReadOnlyDictionary<string, ReleaseProperties> FrameReleases { get; private set; } = new Dictionary<string, ReleaseProperties>();

        /// <summary>Frame→stiffness-modifier assignments, by frame name.</summary>
        public IReadOnlyDictionary<string, StiffnessModifierProperties> FrameModifiers { get; private set; } = new Dictionary<string, StiffnessModifierProperties>();

        /// <summary>Area→stiffness-modifier assignments, by area name.</summary>
        public IReadOnlyDictionary<string, StiffnessModifierProperties> AreaModifiers { get; private set; } = new Dictionary<string, StiffnessModifierProperties>();

        /// <summary>The joint restraint (support) assignments.</summary>
        public IReadOnlyList<SapRestraint> Restraints { get; private set; } = Array.Empty<SapRestraint>();

        /// <summary>
        /// The model's materials by name — assigned (<c>MATERIAL</c>) and property (<c>MATERIAL PROPERTIES</c>)
        /// records merged into one entry per material.
        /// </summary>
        public IReadOnlyDictionary<string, SapMaterial> Materials { get; private set; } = new Dictionary<string, SapMaterial>();

        /// <summary>The load combinations, in file order.</summary>
        public IReadOnlyList<SapCombo> Combos { get; private set; } = Array.Empty<SapCombo>();

        /// <summary>The frame insertion points and end offsets, by frame name.</summary>
        public IReadOnlyDictionary<string, SapInsertion> Insertions { get; private set; } = new Dictionary<string, SapInsertion>();

        /// <summary>The frame angles, by frame name.</summary>
        public IReadOnlyDictionary<string, double> FrameAngles { get; private set; } = new Dictionary<string, double>();

        /// <summary>The frame groups, by frame name, each with the names of the groups the frame belongs to in file order.</summary>
        public IReadOnlyDictionary<string, List<string>> FrameGroups { get; private set; } = new Dictionary<string, List<string>>();

        /// <summary>The area groups, by area name, each with the names of the groups the area belongs to in file order.</summary>
        public IReadOnlyDictionary<string, List<string>> AreaGroups { get; private set; } = new Dictionary<string, List<string>>();

        /// <summary>The load-pattern types, by pattern name.</summary>
        public IReadOnlyDictionary<string, string> LoadPatterns { get; private set; } = new Dictionary<string, string>();

        /// <summary>The frame loads, in file order.</summary>
        public IReadOnlyList<SapFrameLoad> FrameLoads { get; private set; } = Array.Empty<SapFrameLoad>();

        /// <summary>The area loads, in file order.</summary>
        public IReadOnlyList<SapAreaLoad> AreaLoads { get; private set; } = Array.Empty<SapAreaLoad>();

        /// <summary>The joint forces, in file order.</summary>
        public IReadOnlyList<SapJointForce> JointForces { get; private set; } = Array.Empty<SapJointForce>();

        /// <summary>The temperature loads (frame and shell), in file order.</summary>
        public IReadOnlyList<SapTemperatureLoad> TemperatureLoads { get; private set; } = Array.Empty<SapTemperatureLoad>();

        /// <summary>Loads the model straight from a <c>.s2k</c> file on disk.</summary>
        public static Sap2000Model FromFile(string path)
        {
            return From(S2kFile.ParseFile(path));
        }

        /// <summary>Loads the model from the text of a <c>.s2k</c> file.</summary>
        public static Sap2000Model FromText(string text)
        {
            return From(S2kFile.Parse(text));
        }

        /// <summary>Reads the ingest tables out of an already-parsed <c>.s2k</c> model.</summary>
        public static Sap2000Model From(S2kFile file)
        {
            // Every property starts as an empty collection, so a table absent from the file leaves
            // an empty result rather than null.
            var model = new Sap2000Model();

            // e.g. "KN, m, C".
            var program = file.Table(S2K.ProgramControl).FirstOrDefault();
            var units = program?.GetString(S2K.CurrUnits);
            if (units != null) {
                var fields = units.Split(',');
                // Without a units field, or with fewer than two comma-separated parts, the default
                // length and force units stay in force.
                if (fields.Length >= 2) {
                    model.Units = new Sap2000Units(fields[1].Trim(), fields[0].Trim());      // "KN, m, C": forces first, lengths second
                }
            }

            // `MATERIAL` (the assigned record) and `MATERIAL PROPERTIES` are merged by name; the first value
            // seen for each property is kept.
            var materials = new Dictionary<string, SapMaterial>(StringComparer.OrdinalIgnoreCase);
            foreach (var r in file.Table(S2K.Material)) {
                var mn = r.GetString(S2K.Material__Material);
                if (mn == null) continue;
                var m = Mat(mn, materials);
                if (m.Type == null) m.Type = r.GetString(S2K.Material__Type);
                if (m.Color == null) m.Color = r.GetString(S2K.Material__Color);
            }
            // This table is read second, so it only fills properties that MATERIAL left empty;
            // within each table the earliest record with a value wins.
            foreach (var r in file.Table(S2K.MaterialProperties)) {
                var mn = r.GetString(S2K.Material__Material);
                if (mn == null) continue;
                var m = Mat(mn, materials);
                // A record with no E leaves the value null, so a later record for the same
                // material can still supply it.
                if (!m.E.HasValue) m.E = r.GetDouble(S2K.MaterialProperties__E);
                if (!m.Poisson.HasValue) m.Poisson = r.GetDouble(S2K.MaterialProperties__U);
                if (!m.UnitWeight.HasValue) m.UnitWeight = r.GetDouble(S2K.MaterialProperties__W);
            }
            model.Materials = materials;

            // JOINT COORDINATES — each coordinate falls back to its alternate field, then to 0.
            var joints = new Dictionary<string, SapJoint>(StringComparer.Ordinal);
            // Joint names are compared ordinally, unlike materials and sections, so "J1" and "j1"
            // are separate joints; a repeated name keeps the last record.
            foreach (var r in file.Table(S2K.JointCoord)) {
                var n = r.GetString(S2K.JointCoord__Joint);
                if (n == null) continue;
                // The primary coordinate field is tried before the global one; a joint with
                // neither reads as lying on that axis's zero plane.
                double x = r.GetDouble(S2K.JointCoord__XorR) ?? r.GetDouble(S2K.JointCoord__GlobalX) ?? 0.0,
                       y = r.GetDouble(S2K.JointCoord__Y) ?? r.GetDouble(S2K.JointCoord__GlobalY) ?? 0.0,
                       z = r.GetDouble(S2K.JointCoord__Z) ?? r.GetDouble(S2K.JointCoord__GlobalZ) ?? 0.0;
                joints[n] = new SapJoint(n, x, y, z);
            }
            model.Joints = joints;

            // Every `FRAME CONNECTIVITY` record that names the frame and both end joints.
            model.Frames = file.Table(S2K.Connect)
                .Where(r => r.GetString(S2K.S2K__Frame) != null && r.GetString(S2K.Connect__JointI) != null && r.GetString(S2K.Connect__JointJ) != null)
                .Select(r => new SapFrame(r.GetString(S2K.S2K__Frame), r.GetString(S2K.Connect__JointI), r.GetString(S2K.Connect__JointJ)))
                .ToList();

            // AREA CONNECTIVITY — name plus the number of corners on the record; the corner joints follow as
            // numbered joint fields. An area with fewer than 3 corners is left out.
            var areas = new List<SapArea>();
            foreach (var r in file.Table(S2K.AreaConnectivity)) {
                var n = r.GetString(S2K.S2K__Area);
                if (n == null) continue;
                // Math.Round uses banker's rounding, so a corner count of 2.5 becomes 2 and 3.5
                // becomes 4; a missing count reads as 0, which gives no corners and drops the
                // area.
                int count = (int)Math.Round(r.GetDouble(S2K.AreaConnectivity__NumJoints) ?? 0.0);
                // The capacity is clamped because a negative count from the file would make the
                // List constructor throw.
                var corners = new List<string>(Math.Max(0, count));
                for (int i = 1; i <= count; i++) {
                    // A corner whose field is missing is skipped, not padded, so a four-corner
                    // record with one blank corner still yields a three-corner area and is kept.
                    var c = r.GetString(S2K.JointCoord__Joint + i);       // the joint field name, followed by the corner's index.
                    if (c != null) corners.Add(c);
                }
                if (corners.Count >= 3) areas.Add(new SapArea(n, corners));
            }
            model.Areas = areas;

            // Frame sections by name (case-insensitive), with the shape's key dimensions.
            var sections = new Dictionary<string, SapFrameSection>(StringComparer.OrdinalIgnoreCase);
            foreach (var r in file.Table(S2K.FrameSect)) {
                var n = r.GetString(S2K.FrameSect__SectionName);
                if (n != null) {
                    // A repeated section name, matched case-insensitively, replaces the earlier
                    // entry; the shapes added below attach to whichever entry is left.
                    sections[n] = new SapFrameSection {
                        Name = n,
                        Material = r.GetString(S2K.Material__Material),
                        Shape = r.GetString(S2K.FrameProp__ShapeCode),
                        Depth = r.GetDouble(S2K.FrameProp__D),
                        Width = r.GetDouble(S2K.FrameProp__W),
                        FlangeThickness = r.GetDouble(S2K.FrameProp__TF),
                        WebThickness = r.GetDouble(S2K.FrameProp__TW),
                    };
                }
            }
            // Section-designer shapes and plates join their section by name.
            foreach (var r in file.Table(S2K.FrameSectSD)) {
                var n = r.GetString(S2K.FrameSect__SectionName);
                // This loop must run after the FrameSect loop because a shape only attaches to a
                // section already read; a shape naming an unknown section is dropped.
                if (n == null || !sections.TryGetValue(n, out var s)) continue;
                var h = r.GetDouble(S2K.S2K__Height); var w = r.GetDouble(S2K.S2K__WTop); var wb = r.GetDouble(S2K.S2K__WBot);
                // A shape is kept only when height and both widths are present; its centre,
                // rotation and thicknesses default to 0.
                if (h.HasValue && w.HasValue && wb.HasValue) {
                    s.SdShapes.Add(new SapSdShape { IsPlate = false,
                        XCenter = r.GetDouble(S2K.S2K__XCenter) ?? 0.0, YCenter = r.GetDouble(S2K.S2K__YCenter) ?? 0.0,
                        Rotation = r.GetDouble(S2K.S2K__Rotation) ?? 0.0,
                        Height = h.Value, TopWidth = w.Value, BotWidth = wb.Value,
                        TopThick = r.GetDouble(S2K.FrameSect__TF) ?? 0.0, WebThick = r.GetDouble(S2K.FrameSect__TW) ?? 0.0, BotThick = r.GetDouble(S2K.FrameSect__TFB) ?? 0.0 });
                }
            }
            foreach (var r in file.Table(S2K.FrameSectPlate)) {
                var n = r.GetString(S2K.FrameSect__SectionName);
                // Plates follow the same rule as shapes: unknown sections are skipped, and width
                // and thickness are both required.
                if (n == null || !sections.TryGetValue(n, out var s)) continue;
                var wd = r.GetDouble(S2K.S2K__Width); var th = r.GetDouble(S2K.S2K__Thickness);
                if (wd.HasValue && th.HasValue) {
                    s.SdShapes.Add(new SapSdShape { IsPlate = true,
                        XCenter = r.GetDouble(S2K.S2K__XCenter) ?? 0.0, YCenter = r.GetDouble(S2K.S2K__YCenter) ?? 0.0,
                        Rotation = r.GetDouble(S2K.S2K__Rotation) ?? 0.0, PlateWidth = wd.Value, PlateThick = th.Value });
                }
            }
            model.FrameSections = sections;

            // Shell (area) sections by name; the thickness falls back to its alternate field.
            var areaSections = new Dictionary<string, SapAreaSection>(StringComparer.OrdinalIgnoreCase);
            foreach (var r in file.Table(S2K.AreaSect)) {
                var n = r.GetString(S2K.AreaSect__Section);
                if (n != null) {
                    areaSections[n] = new SapAreaSection {
                        Name = n,
                        Material = r.GetString(S2K.Material__Material),
                        Type = r.GetString(S2K.Material__Type),
                        Thickness = r.GetDouble(S2K.S2K__Thickness) ?? r.GetDouble(S2K.AreaSect__Thickness),
                    };
                }
            }
            model.AreaSections = areaSections;

            // Section assignments — frame and area, by name.
            var frameAssigns = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var r in file.Table(S2K.FrameAssigns)) {
                var fr = r.GetString(S2K.S2K__Frame);
                if (fr != null) {
                    // The analysis section is preferred; the design section is used only when the
                    // analysis field is missing. The last record for a frame wins.
                    var sect = r.GetString(S2K.FrameAssign__AnalSect) ?? r.GetString(S2K.FrameAssign__DesignSect);
                    if (sect != null) frameAssigns[fr] = sect;
                }
            }
            model.FrameAssigns = frameAssigns;
            var areaAssigns = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var r in file.Table(S2K.AreaAssigns)) {
                var ar = r.GetString(S2K.S2K__Area);
                if (ar != null) {
                    var sect = r.GetString(S2K.AreaSect__Section);
                    if (sect != null) areaAssigns[ar] = sect;
                }
            }
            model.AreaAssigns = areaAssigns;

            // Restraints — a single joint's degrees of freedom.
            model.Restraints = file.Table(S2K.JointRestraintAssign)
                .Where(r => r.GetString(S2K.JointCoord__Joint) != null)
                .Select(r => new SapRestraint {
                    Joint = r.GetString(S2K.JointCoord__Joint),
                    U1 = r.IsYes(S2K.JointRestraint__U1), U2 = r.IsYes(S2K.JointRestraint__U2), U3 = r.IsYes(S2K.JointRestraint__U3),
                    R1 = r.IsYes(S2K.JointRestraint__R1), R2 = r.IsYes(S2K.JointRestraint__R2), R3 = r.IsYes(S2K.JointRestraint__R3),
                })
                .ToList();

            // COMBOS — one combo per name, in file order; each record naming a case adds one component.
            var combos = new List<SapCombo>();
            var comboByName = new Dictionary<string, SapCombo>(StringComparer.Ordinal);
            foreach (var r in file.Table(S2K.ComboDef)) {
                var cn = r.GetString(S2K.Combo__Combo);
                if (cn == null) continue;
                // The first record naming a combo creates it and fixes its place in the list, even
                // when that record names no case.
                if (!comboByName.TryGetValue(cn, out var c)) {
                    comboByName[cn] = c = new SapCombo { Name = cn };
                    combos.Add(c);
                }
                // The combo type comes from the first record that carries one; later records
                // cannot change it.
                if (c.Type == null) c.Type = r.GetString(S2K.Combo__ComboType);
                var cc = r.GetString(S2K.Combo__CaseName);
                // A component with no scale factor gets 0, so it still appears but contributes
                // nothing.
                if (cc != null) c.Components.Add(new SapComboComponent { CaseName = cc, ScaleFactor = r.GetDouble(S2K.Combo__ScaleFactor).GetValueOrDefault() });
            }
            model.Combos = combos;

            // FRAME INSERTIONS — the cardinal point and the end offsets; a missing offset reads as 0.
            var inserts = new Dictionary<string, SapInsertion>(StringComparer.Ordinal);
            // A repeated frame keeps its last insertion record; a missing or non-numeric cardinal
            // point reads as null.
            foreach (var r in file.Table(S2K.FrameInsertion)) {
                var fr = r.GetString(S2K.S2K__Frame);
                if (fr != null) inserts[fr] = new SapInsertion {
                    Frame = fr, CardinalPoint = ParseCardinalPoint(r.GetString(S2K.Insertion__CardinalPoint)),
                    OffsetXI = r.GetDouble(S2K.Insertion__OffsetXI) ?? 0.0, OffsetYI = r.GetDouble(S2K.Insertion__OffsetYI) ?? 0.0, OffsetZI = r.GetDouble(S2K.Insertion__OffsetZI) ?? 0.0,
                    OffsetXJ = r.GetDouble(S2K.Insertion__OffsetXJ) ?? 0.0, OffsetYJ = r.GetDouble(S2K.Insertion__OffsetYJ) ?? 0.0, OffsetZJ = r.GetDouble(S2K.Insertion__OffsetZJ) ?? 0.0
                };
            }
            model.Insertions = inserts;

            // Frame angles — only a frame whose record carries an angle appears here.
            var angles = new Dictionary<string, double>(StringComparer.Ordinal);
            foreach (var r in file.Table(S2K.FrameLocalAxes)) {
                var fr = r.GetString(S2K.S2K__Frame);
                if (fr == null) continue;
                var a = r.GetDouble(S2K.FrameLocalAxes__Angle);
                // The value is known to be present here, so the fallback default is never used.
                if (a.HasValue) angles[fr] = a.GetValueOrDefault();
            }
            model.FrameAngles = angles;

            // Groups — each frame/area may carry several group lines, so buffer the membership instead of
            // last-value-wins; a member's file order is kept by the lists themselves.
            var fgroups = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            var agroups = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            foreach (var r in file.Table(S2K.ObjGroups)) {
                var group = r.GetString(S2K.ObjGroups__GroupName);
                if (group == null) continue;
                var label = r.GetString(S2K.ObjGroups__ObjectLabel);
                if (label == null) continue;
                // The type is lower-cased before an ordinal comparison, so it only matches if the
                // frame and area type constants are themselves lower case.
                var t = (r.GetString(S2K.ObjGroups__Type) ?? string.Empty).ToLowerInvariant();
                Dictionary<string, List<string>> buf =
                    (t == S2K.ObjGroup_Frame ? fgroups :
                    (t == S2K.ObjGroup_Area ? agroups : null));
                // Groups for any other object type are ignored.
                if (buf == null) continue;
                if (!buf.TryGetValue(label, out var list)) buf[label] = list = new List<string>();
                // A member listed twice in the same group keeps one entry; the first occurrence
                // sets its position.
                if (!list.Contains(group)) list.Add(group);
            }
            model.FrameGroups = fgroups;
            model.AreaGroups = agroups;

            // Load patterns & loads — name → type map.
            var patterns = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var r in file.Table(S2K.LoadPattern)) {
                var pn = r.GetString(S2K.Load__LoadPat);
                // A pattern with no type field is still recorded, with a null type.
                if (pn != null) patterns[pn] = r.GetString(S2K.Load__Type);
            }
            model.LoadPatterns = patterns;

            // Only records whose type matches the distributed type, ignoring case, become frame
            // loads.
            model.FrameLoads = file.Table(S2K.FrameLoadDistributed).Where(r => r.GetString(S2K.S2K__Frame) != null && r.GetString(S2K.Load__LoadPat) != null && string.Equals(r.GetString(S2K.Material__Type), S2K.FrameLoad__DistributedType, StringComparison.OrdinalIgnoreCase)).Select(r => new SapFrameLoad {
                Frame = r.GetString(S2K.S2K__Frame), LoadPat = r.GetString(S2K.Load__LoadPat), CoordSys = r.GetString(S2K.FrameLoad__CoordSys), Dir = r.GetString(S2K.Load__Dir),
                FOverLA = r.GetDouble(S2K.FrameLoadTrap__FOverLA).GetValueOrDefault(), FOverLB = r.GetDouble(S2K.FrameLoadTrap__FOverLB).GetValueOrDefault(),
                RelDistA = r.GetDouble(S2K.FrameLoadTrap__RelDistA).GetValueOrDefault(), RelDistB = r.GetDouble(S2K.FrameLoadTrap__RelDistB).GetValueOrDefault(1.0)
            }).ToList();
            // A missing uniform load reads as 0; the direction and distribution type may be null.
            model.AreaLoads = file.Table(S2K.AreaLoadUniform).Where(r => r.GetString(S2K.S2K__Area) != null && r.GetString(S2K.Load__LoadPat) != null).Select(r => new SapAreaLoad {
                Area = r.GetString(S2K.S2K__Area), LoadPat = r.GetString(S2K.Load__LoadPat), Dir = r.GetString(S2K.Load__Dir), UnifLoad = r.GetDouble(S2K.AreaLoad__UnifLoad).GetValueOrDefault(), DistType = r.GetString(S2K.Load__DistType)
            }).ToList();
            // Missing force components read as 0, so a record giving only F3 is a pure F3 force.
            model.JointForces = file.Table(S2K.JointLoadForce).Where(r => r.GetString(S2K.JointCoord__Joint) != null && r.GetString(S2K.Load__LoadPat) != null).Select(r => new SapJointForce {
                Joint = r.GetString(S2K.JointCoord__Joint), LoadPat = r.GetString(S2K.Load__LoadPat), F1 = r.GetDouble(S2K.JointLoadForce__F1).GetValueOrDefault(), F2 = r.GetDouble(S2K.JointLoadForce__F2).GetValueOrDefault(), F3 = r.GetDouble(S2K.JointLoadForce__F3).GetValueOrDefault()
            }).ToList();

            // Temperature loads — the uniform temperature change per element and load pattern, frames then areas.
            var tempLoads = new List<SapTemperatureLoad>();
            foreach (var r in file.Table(S2K.FrameLoadTemperature)) {
                var o = r.GetString(S2K.S2K__Frame);
                if (o == null) continue;
                var pat = r.GetString(S2K.Load__LoadPat);
                if (pat == null) continue;
                // Frame and area temperature loads share one list; IsArea tells them apart because
                // a frame and an area may carry the same name.
                tempLoads.Add(new SapTemperatureLoad { Object = o, LoadPat = pat, Temp = r.GetDouble(S2K.TempLoad__Temp).GetValueOrDefault(), IsArea = false, });
            }
            foreach (var r in file.Table(S2K.AreaLoadTemperature)) {
                var o = r.GetString(S2K.S2K__Area);
                if (o == null) continue;
                var pat = r.GetString(S2K.Load__LoadPat);
                if (pat == null) continue;
                tempLoads.Add(new SapTemperatureLoad { Object = o, LoadPat = pat, Temp = r.GetDouble(S2K.TempLoad__Temp).GetValueOrDefault(), IsArea = true, });
            }
            model.TemperatureLoads = tempLoads;

            // Frame end releases — twelve flags per frame; a frame with none released is left out.
            var releases = new Dictionary<string, ReleaseProperties>(StringComparer.Ordinal);
            foreach (var r in file.Table(S2K.FrameReleaseAssigns)) {
                var n = r.GetString(S2K.S2K__Frame);
                if (n == null) continue;
                var rel = new ReleaseProperties {
                    PI  = IsReleased(r, S2K.FrameRelease__StartP), V2I = IsReleased(r, S2K.FrameRelease__StartV2), V3I = IsReleased(r, S2K.FrameRelease__StartV3),
                    TI  = IsReleased(r, S2K.FrameRelease__StartT), M2I = IsReleased(r, S2K.FrameRelease__StartM2), M3I = IsReleased(r, S2K.FrameRelease__StartM3),
                    PJ  = IsReleased(r, S2K.FrameRelease__EndP), V2J = IsReleased(r, S2K.FrameRelease__EndV2), V3J = IsReleased(r, S2K.FrameRelease__EndV3),
                    TJ  = IsReleased(r, S2K.FrameRelease__EndT), M2J = IsReleased(r, S2K.FrameRelease__EndM2), M3J = IsReleased(r, S2K.FrameRelease__EndM3),
                };
                // A record with no released flag leaves the frame out and does not remove an entry
                // stored by an earlier record for the same frame.
                if (rel.Any) releases[n] = rel;
            }
            model.FrameReleases = releases;

            // MODIFIERS — any factor other than 1.0 is captured; an element with none is left out.
            var modifiers = new Dictionary<string, StiffnessModifierProperties>(StringComparer.Ordinal);
            foreach (var r in file.Table(S2K.FrameModifiers)) {
                var n = r.GetString(S2K.S2K__Frame);
                if (n == null) continue;
                var mod = new StiffnessModifierProperties();
                SetModifier(mod, r, S2K.Modifier__Area, S2K.Modifier__AACoef);
                SetModifier(mod, r, S2K.Modifier__As2, S2K.Modifier__As2Coef);
                SetModifier(mod, r, S2K.Modifier__As3, S2K.Modifier__As3Coef);
                SetModifier(mod, r, S2K.Modifier__Torsion, S2K.Modifier__TorsionCoef);
                SetModifier(mod, r, S2K.Modifier__I22, S2K.Modifier__I22Coef);
                SetModifier(mod, r, S2K.Modifier__I33, S2K.Modifier__I33Coef);
                SetModifier(mod, r, S2K.Modifier__Mass, S2K.Modifier__MassCoef);
                SetModifier(mod, r, S2K.Modifier__Weight, S2K.Modifier__WeightCoef);
                // A record whose factors are all 1.0 or missing adds nothing, and an earlier entry
                // for the frame stays.
                if (mod.Any) modifiers[n] = mod;
            }
            model.FrameModifiers = modifiers;

            var areaModifiers = new Dictionary<string, StiffnessModifierProperties>(StringComparer.Ordinal);
            foreach (var r in file.Table(S2K.AreaModifiers)) {
                var ar = r.GetString(S2K.S2K__Area);
                if (ar == null) continue;
                var mod = new StiffnessModifierProperties();
                SetModifier(mod, r, S2K.AreaModifier__F11, S2K.AreaModifier__F11Coef);
                SetModifier(mod, r, S2K.AreaModifier__F22, S2K.AreaModifier__F22Coef);
                SetModifier(mod, r, S2K.AreaModifier__F12, S2K.AreaModifier__F12Coef);
                SetModifier(mod, r, S2K.AreaModifier__M11, S2K.AreaModifier__M11Coef);
                SetModifier(mod, r, S2K.AreaModifier__M22, S2K.AreaModifier__M22Coef);
                SetModifier(mod, r, S2K.AreaModifier__M12, S2K.AreaModifier__M12Coef);
                SetModifier(mod, r, S2K.AreaModifier__V13, S2K.AreaModifier__V13Coef);
                SetModifier(mod, r, S2K.AreaModifier__V23, S2K.AreaModifier__V23Coef);
                // Mass and weight use the same field keys as the frame modifiers, so both
                // dictionaries name those factors the same way.
                SetModifier(mod, r, S2K.Modifier__Mass, S2K.Modifier__MassCoef);
                SetModifier(mod, r, S2K.Modifier__Weight, S2K.Modifier__WeightCoef);
                if (mod.Any) areaModifiers[ar] = mod;
            }
            model.AreaModifiers = areaModifiers;

            return model;
        }

        /// <summary>
        /// Reads the leading number of a cardinal-point field, accepting a bare number or a number followed by
        /// text (<c>"10 = Centroid"</c>); leading white space is skipped.
        /// </summary>
        /// <param name="v">The field text; null reads as absent.</param>
        /// <returns>The cardinal number, or null when the field is absent or does not start with digits.</returns>
        private static int? ParseCardinalPoint(string v)
        {
            // Both null and the empty string read as absent.
            if (string.IsNullOrEmpty(v)) return null;
            int i = 0;
            while (i < v.Length && char.IsWhiteSpace(v[i])) i++;
            int start = i;
            while (i < v.Length && char.IsDigit(v[i])) i++;
            // Text with no leading digits, such as "= 10", gives null; a digit run too long for an
            // int also gives null, since TryParse fails.
            return i > start && int.TryParse(v.Substring(start, i - start), out var n) ? n : (int?)null;
        }

        /// <summary>
        /// Reads one release flag of a frame: true when the field holds the release value (case-insensitive);
        /// any other or missing value reads as not released.
        /// </summary>
        internal static bool IsReleased(S2kRecord release, string field)
        {
            // Only the release value itself, in any letter case, counts as released; blanks and
            // other text read as fixed.
            return string.Equals(release.GetString(field), S2K.Yes, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets one modifier factor from its coefficient field when present and not 1.0.
        /// </summary>
        internal static void SetModifier(StiffnessModifierProperties mod, S2kRecord r, string field, string coeff)
        {
            var v = r.GetDouble(coeff);
            // The tolerance treats values within 1e-9 of 1.0 as unmodified; for example
            // 1.0000000005 is not stored, but 0.35 is stored under the modifier field name.
            if (v.HasValue && Math.Abs(v.Value - 1.0) > 1e-9) mod.Factors[field] = v.Value;
        }

        /// <summary>A material by name, created on first sight.</summary>
        private static SapMaterial Mat(string name, Dictionary<string, SapMaterial> table)
        {
            // The entry is created on first sight, so later lookups under any letter case return
            // that same object for merging.
            if (!table.TryGetValue(name, out var m)) {
                table[name] = m = new SapMaterial { Name = name };
            }
            return m;
        }
    }
}
