/*
 * Turns a structural model into a set of tools that a language-model chat can call. Each ChatTool
 * pairs a tool name, a description, a JSON-Schema-shaped parameter dictionary built by Schema, and
 * a handler that takes the decoded argument dictionary and returns a text reply. Handlers read
 * arguments through Str, Num, Vec and Numbers, which fall back to defaults for missing or mistyped
 * values. They then call model, importer, exporter or analysis methods and hand any changed model
 * back through the set callback. Read-only tools call get directly. Editing tools go through
 * Current, which first creates an empty model when none exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Valdelio.Core.Analysis;
using Valdelio.Core.Connectors.Etabs;
using Valdelio.Core.Connectors.Ifc;
using Valdelio.Core.Connectors.Strand7;
using Valdelio.Core.Geometry;
using Valdelio.Core.Ifc;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sap2000;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Chat
{
    /// <summary>
    /// A general chat interface for creating and refining the structural model
    /// with a large language model: <see cref="Create(Func{StructuralModel}, Action{StructuralModel})"/>
    /// returns the tools handed to the chat client.
    /// </summary>
    public static class ModelChatTools
    {
        /// <summary>
        /// JSON Schema type names written into each parameter's "type" entry by Schema. Schema also
        /// compares against ArrayType to decide whether a field gets an "items" entry.
        /// </summary>
        private const string StringType = "string";
        private const string NumberType = "number";
        private const string ArrayType = "array";
        private const string BooleanType = "boolean";

        /// <summary>
        /// Literal argument values that handlers compare against. Most comparisons use == or !=,
        /// which are ordinal and case-sensitive, so "True" does not equal TrueValue. Only the
        /// support-type, slab and bracing checks use OrdinalIgnoreCase.
        /// </summary>
        private const string TrueValue = "true";
        private const string FalseValue = "false";
        private const string NoValue = "no";
        private const string NoneValue = "none";
        private const string PinnedValue = "pinned";
        private const string FixedValue = "fixed";

        /// <summary>
        /// Default model name, the two section-name patterns filled by string.Format, and the role
        /// strings given to generated elements. RingRole is the default role for ellipses and the
        /// name prefix of the cable-roof compression ring section.
        /// </summary>
        private const string DefaultModelName = "Model";
        private const string SectionNameFormat = "{0} {1}x{2}";
        private const string BeamSectionFormat = "Beam {0}x{1}";
        private const string ColumnRole = "Column";
        private const string RafterRole = "Rafter";
        private const string BeamRole = "Beam";
        private const string SlabRole = "Slab";
        private const string WallRole = "Wall";
        private const string MemberRole = "Member";
        private const string RingRole = "Ring";

        /// <summary>
        /// Argument names shared by the schema builders and the readers. The same constant both
        /// declares a parameter and looks it up, so renaming one here changes the advertised name
        /// and the lookup together.
        /// </summary>
        private const string LevelKey = "level";
        private const string SectionKey = "section";
        private const string MaterialKey = "material";
        private const string GroupKey = "group";
        private const string ElementKindKey = "elementKind";
        private const string ElementNameKey = "elementName";
        private const string TagKey = "tag";
        private const string TypeKey = "type";
        private const string NameKey = "name";
        private const string NewNameKey = "newName";
        private const string ToleranceKey = "tolerance";
        private const string MergeModeKey = "mode";
        private const string LevelsKey = "levels";
        private const string NewSectionKey = "newSection";
        private const string XKey = "x", YKey = "y", ZKey = "z";
        private const string X0Key = "x0", Y0Key = "y0", Z0Key = "z0";
        private const string X1Key = "x1", Y1Key = "y1", Z1Key = "z1";
        private const string CxKey = "cx", CyKey = "cy", CzKey = "cz";
        private const string NewXKey = "newX", NewYKey = "newY", NewZKey = "newZ";
        private const string DepthKey = "depth";
        private const string WidthKey = "width";
        private const string HeightKey = "height";
        private const string SectionDepthKey = "sectionDepth";
        private const string SectionWidthKey = "sectionWidth";
        private const string PanelsKey = "panels";
        private const string VerticalsKey = "verticals";
        private const string SpanKey = "span";
        private const string RiseKey = "rise";
        private const string CountKey = "count";
        private const string SpacingKey = "spacing";
        private const string ColumnSectionKey = "columnSection";
        private const string RafterSectionKey = "rafterSection";
        private const string SegmentsKey = "segments";
        private const string ShapeKey = "shape";
        private const string EndSupportsKey = "endSupports";
        private const string LengthXKey = "lengthX", LengthYKey = "lengthY";
        private const string BaysXKey = "baysX", BaysYKey = "baysY";
        private const string SizeXKey = "sizeX", SizeYKey = "sizeY";
        private const string FrameHeightKey = "frameHeight";
        private const string SupportsKey = "supports";
        private const string RadiusKey = "radius";
        private const string BottomRadiusKey = "bottomRadius";
        private const string TopRadiusKey = "topRadius";
        private const string RingsKey = "rings";
        private const string ShellKey = "shell";
        private const string PatternKey = "pattern";
        private const string ThicknessKey = "thickness";
        private const string AngleKey = "angle";
        private const string SidesKey = "sides";
        private const string LengthKey = "length";
        private const string EndArchesKey = "endArches";
        private const string PointsKey = "points";
        private const string ClosedKey = "closed";
        private const string RoleKey = "role";
        private const string StartAngleKey = "startAngle";
        private const string EndAngleKey = "endAngle";
        private const string DivisionsKey = "divisions";
        private const string PlaneKey = "plane";
        private const string RadiusXKey = "radiusX", RadiusYKey = "radiusY";
        private const string StadiumLengthKey = "stadiumLength";
        private const string StadiumWidthKey = "stadiumWidth";
        private const string RoofDepthKey = "roofDepth";
        private const string HoopsKey = "hoops";
        private const string TensionRingKey = "tensionRing";
        private const string PrestressKey = "prestress";
        private const string SagKey = "sag";
        private const string RingHeightKey = "ringHeight";
        private const string SlopeKey = "slope";
        private const string InnerDropKey = "innerDrop";
        private const string EccentricityKey = "eccentricity";
        private const string RotationKey = "rotation";
        private const string TwistKey = "twist";
        private const string RingSectionKey = "ringSection";
        private const string BottomZKey = "bottomZ", TopZKey = "topZ";
        private const string SizeKey = "size";
        private const string CoordinatesKey = "coordinates";
        private const string JustificationKey = "justification";
        private const string MinXKey = "minX", MaxXKey = "maxX", MinYKey = "minY", MaxYKey = "maxY";
        private const string KindKey = "kind";
        private const string FxKey = "fx", FyKey = "fy", FzKey = "fz";
        private const string MxKey = "mx", MyKey = "my", MzKey = "mz";
        private const string LoadCaseKey = "loadCase";
        private const string NatureKey = "nature";
        private const string ElasticModulusKey = "elasticModulus";
        private const string PoissonRatioKey = "poissonRatio";
        private const string DensityKey = "density";
        private const string SetNameKey = "setName", SetGroupKey = "setGroup", SetTagKey = "setTag", SetLevelKey = "setLevel";
        private const string FactorKey = "factor";
        private const string DesignCodeKey = "code";
        private const string DetailedKey = "detailed";
        private const string CaseKey = "case";
        private const string UnitsKey = "units";
        private const string FormFindingKey = "formFinding";
        private const string MarginKey = "margin";
        private const string IterationsKey = "iterations";
        private const string StepsKey = "steps";
        private const string FirstKey = "first", SecondKey = "second";
        private const string PathKey = "path";
        private const string TextKey = "text";
        private const string ViewKey = "view";
        private const string StoreysKey = "storeys";
        private const string StoreyHeightKey = "storeyHeight";
        private const string BayWidthXKey = "bayWidthX", BayWidthYKey = "bayWidthY";
        private const string SlabsKey = "slabs";
        private const string FixedBaseKey = "fixedBase";
        private const string BracingKey = "bracing";

        /// <summary>
        /// Descriptions reused by several builder tools whose section, material and level arguments
        /// behave the same way through MemberSection and the level pass-through.
        /// </summary>
        private const string SectionDescription = "Section name; leave empty to create one from sectionDepth/sectionWidth.";
        private const string MaterialDescription = "Material name (optional).";
        private const string LevelDescription = "Storey level name (optional).";

        /// <summary>
        /// Each export wrapper supplies the format name used in messages and a writer call. The
        /// writer's text becomes the reply, or the file content when a path is given. The args are
        /// only used by Export to find the path.
        /// </summary>
        private static string ExportEtabs(StructuralModel model, Dictionary<string, object> args) =>
            Export(model, args, "ETABS", () => EtabsWriter.Write(model, null));

        private static string ExportSap2000(StructuralModel model, Dictionary<string, object> args) =>
            Export(model, args, "SAP2000", () => Sap2000Writer.Write(model, null));

        private static string ExportIfc(StructuralModel model, Dictionary<string, object> args) =>
            Export(model, args, "IFC", () => IfcWriter.Write(model, null));

        private static string ExportStrand7(StructuralModel model, Dictionary<string, object> args) =>
            Export(model, args, "Strand7", () => Strand7Writer.Write(model, null));

        /// <summary>
        /// Runs the writer, then either returns its text or writes it to the path argument. A null
        /// model stops before the writer runs. A writer exception becomes a one-line
        /// "&lt;format&gt; export failed" reply instead of escaping to the chat client.
        /// </summary>
        private static string Export(StructuralModel model, Dictionary<string, object> args, string format, Func<string> write)
        {
            if (model == null) return NoModel();
            string text;
            try
            {
                text = write();
            }
            catch (Exception ex)
            {
                return format + " export failed: " + ex.Message;
            }
            // An empty or whitespace path means the caller wants the exported text itself back as
            // the tool reply. Otherwise the text goes to disk and only a short confirmation with
            // its character count is returned.
            string path = Str(args, PathKey);
            if (string.IsNullOrWhiteSpace(path)) return text;
            try
            {
                File.WriteAllText(path, text);
            }
            catch (Exception ex)
            {
                return "Could not write the " + format + " file " + path + ": " + ex.Message;
            }
            // A successful file write reports the character count of the text, for example "IFC
            // model written to out.ifc (48210 characters).".
            return string.Format("{0} model written to {1} ({2} characters).", format, path, text.Length);
        }

        /// <summary>
        /// The four import wrappers convert each importer's own result type into the (Model,
        /// Warnings) tuple that Import expects, so one routine handles reading, error reporting and
        /// the summary for every format.
        /// </summary>
        private static string ImportEtabs(Action<StructuralModel> set, Dictionary<string, object> args) =>
            Import(set, args, "ETABS", text =>
            {
                EtabsImportResult result = EtabsImporter.ImportText(text, null);
                return (result.Model, result.Warnings);
            });

        private static string ImportSap2000(Action<StructuralModel> set, Dictionary<string, object> args) =>
            Import(set, args, "SAP2000", text =>
            {
                Sap2000ImportResult result = Sap2000Importer.ImportText(text, null);
                return (result.Model, result.Warnings);
            });

        private static string ImportStrand7(Action<StructuralModel> set, Dictionary<string, object> args) =>
            Import(set, args, "Strand7", text =>
            {
                Strand7ImportResult result = Strand7Importer.ImportText(text, null);
                return (result.Model, result.Warnings);
            });

        private static string ImportIfc(Action<StructuralModel> set, Dictionary<string, object> args) =>
            Import(set, args, "IFC", text =>
            {
                IfcImportResult result = IfcImporter.ImportText(text, null);
                return (result.Model, result.Warnings);
            });

        /// <summary>
        /// Reads the input text, runs the importer, and on success replaces the current model
        /// through set. Input errors, importer exceptions and a null model all return a message
        /// before set is called, so a failed import leaves the current model as it was.
        /// </summary>
        private static string Import(Action<StructuralModel> set, Dictionary<string, object> args, string format,
            Func<string, (StructuralModel Model, List<string> Warnings)> import)
        {
            string text = ReadInput(args, out string error);
            if (text == null) return error;

            StructuralModel model;
            List<string> warnings;
            try
            {
                (model, warnings) = import(text);
            }
            catch (Exception ex)
            {
                return format + " import failed: " + ex.Message;
            }
            // An importer that returns no model without throwing is reported separately, and set
            // is not called.
            if (model == null) return format + " import produced no model.";

            set(model);
            // The summary counts nodes, line and area elements, materials and supports of the
            // imported model. It ends by stating that the model replaces the current one, so the
            // chat can relay that to the user.
            string summary = string.Format("{0} import: model '{1}' with {2} nodes, ", format, model.Name, model.Nodes.Count)
                + string.Format("{0} line elements, {1} area elements, ", model.LineElements.Count(), model.AreaElements.Count())
                + string.Format("{0} materials and {1} supports.", model.Materials.Count, model.Supports.Count)
                + " It replaces the current model.";
            // At most ten warnings are listed. With 13 warnings the reply names the first 10 and
            // adds " (and 3 more)".
            if (warnings != null && warnings.Count > 0)
            {
                summary = summary + string.Format(" {0} warning(s): ", warnings.Count)
                    + string.Join("; ", warnings.Take(10))
                    + (warnings.Count > 10 ? string.Format(" (and {0} more)", warnings.Count - 10) : "");
            }
            return summary;
        }

        /// <summary>
        /// Text in the text argument wins over a path. The file is read only when text is empty or
        /// whitespace. On failure the method returns null and puts the reply in error, so callers
        /// test the returned value for null and pass error straight back.
        /// </summary>
        private static string ReadInput(Dictionary<string, object> args, out string error)
        {
            error = null;
            string text = Str(args, TextKey);
            if (!string.IsNullOrWhiteSpace(text)) return text;

            string path = Str(args, PathKey);
            if (string.IsNullOrWhiteSpace(path))
            {
                error = "Give either the file text or a path.";
                return null;
            }
            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception ex)
            {
                error = "Could not read " + path + ": " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Serialises the model to JSON with StructuralModelSerializer. Like Export, it returns the
        /// JSON itself when no path is given, or writes it and returns a confirmation. Serialiser
        /// and file exceptions each become their own message.
        /// </summary>
        private static string SaveModel(StructuralModel model, Dictionary<string, object> args)
        {
            if (model == null) return NoModel();
            string json;
            List<string> warnings;
            try
            {
                json = StructuralModelSerializer.Save(model, out warnings);
            }
            catch (Exception ex)
            {
                return "Saving failed: " + ex.Message;
            }
            string path = Str(args, PathKey);
            // The no-path reply is the raw JSON alone. Serialiser warnings are only appended in
            // the file-written branch below.
            if (string.IsNullOrWhiteSpace(path)) return json;
            try
            {
                File.WriteAllText(path, json);
            }
            catch (Exception ex)
            {
                return "Could not write " + path + ": " + ex.Message;
            }
            string result = string.Format("Model '{0}' saved to {1} ({2} characters).", model.Name, path, json.Length);
            // WarningList applies the same ten-warning limit as Import.
            if (warnings.Count > 0) result += WarningList(warnings);
            return result;
        }

        /// <summary>
        /// Loads a model from JSON text or a file through ReadInput and
        /// StructuralModelSerializer.Load, then replaces the current model through set. A read or
        /// load failure returns before set is called.
        /// </summary>
        private static string OpenModel(Action<StructuralModel> set, Dictionary<string, object> args)
        {
            string json = ReadInput(args, out string error);
            if (json == null) return error;

            StructuralModel model;
            List<string> warnings;
            try
            {
                model = StructuralModelSerializer.Load(json, out warnings);
            }
            catch (Exception ex)
            {
                return "Opening failed: " + ex.Message;
            }
            set(model);
            string result = string.Format("Opened model '{0}' with {1} nodes, {2} line elements, ", model.Name, model.Nodes.Count, model.LineElements.Count())
                + string.Format("{0} area elements, {1} materials and {2} supports.", model.AreaElements.Count(), model.Materials.Count, model.Supports.Count)
                + " It replaces the current model.";
            if (warnings.Count > 0) result += WarningList(warnings);
            return result;
        }

        /// <summary>
        /// Builds the warning suffix. For 12 warnings it gives " 12 warning(s): w1; …; w10 (and 2
        /// more)".
        /// </summary>
        private static string WarningList(List<string> warnings) =>
            string.Format(" {0} warning(s): ", warnings.Count)
            + string.Join("; ", warnings.Take(10))
            + (warnings.Count > 10 ? string.Format(" (and {0} more)", warnings.Count - 10) : "");

        /// <summary>
        /// Fixed text returned by describe_conventions, stating the units the builder tools assume
        /// for their defaults.
        /// </summary>
        private static string Conventions() =>
            "Lengths are in millimetres, forces in N and moments in N·mm unless a tool says otherwise.";

        /// <summary>
        /// Reads the truss arguments, fills in defaults and builds the truss on the model through
        /// BuildTruss, then publishes the model through set. End points closer than 1e-6 are
        /// rejected before anything is added.
        /// </summary>
        private static string BuildTruss(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            Vector3 start = Vec(args, X0Key, Y0Key, Z0Key);
            Vector3 end = Vec(args, X1Key, Y1Key, Z1Key);
            double length = Vector3.Distance(start, end);
            if (length < 1e-6) return "The truss start and end points coincide.";

            // Depth defaults to the larger of 500 and a tenth of the span, and panels default to
            // the span over the depth. For a 12000 mm span the depth is 1200 and the panels
            // round(10) = 10. For 3000 mm the depth is 500 and the panels 6. An explicit panels
            // value below 1 is raised to 1.
            double depth = Num(args, DepthKey, Math.Max(500, length / 10));
            int panels = Math.Max(1, (int)Num(args, PanelsKey, Math.Max(2, (int)Math.Round(length / Math.Max(depth, 1)))));
            // The web pattern is trimmed and lower-cased, with "pratt" when missing. Verticals are
            // kept unless the argument is exactly "no".
            string pattern = (Str(args, TypeKey) ?? "pratt").Trim().ToLowerInvariant();
            bool verticals = Str(args, VerticalsKey) != NoValue;
            // The truss section is named "Truss <depth>x<width>" unless a section name is given,
            // defaulting to 250x150 from sectionDepth and sectionWidth.
            BeamSectionProperty section = MemberSection(model, args, "Truss", 250, 150, SectionKey);
            string result = model.BuildTruss(start, end, depth, panels, pattern, verticals, section, Str(args, LevelKey));
            set(model);
            return result;
        }

        /// <summary>
        /// Builds a row of portal frames from span, eaves height, ridge rise, frame count and
        /// spacing, starting at the origin given by x, y and z. At least one frame is built.
        /// </summary>
        private static string BuildPortalFrames(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            double span = Num(args, SpanKey, 20000);
            double height = Num(args, HeightKey, 6000);
            double rise = Num(args, RiseKey, 0);
            int frames = Math.Max(1, (int)Num(args, CountKey, 1));
            double spacing = Num(args, SpacingKey, 6000);
            Vector3 origin = Vec(args, XKey, YKey, ZKey);
            // Both sections read the same sectionDepth and sectionWidth arguments when present.
            // Only their defaults differ: 400x400 for columns, 500x250 for rafters.
            BeamSectionProperty columnSection = MemberSection(model, args, ColumnRole, 400, 400, ColumnSectionKey);
            BeamSectionProperty rafterSection = MemberSection(model, args, RafterRole, 500, 250, RafterSectionKey);
            string result = model.BuildPortalFrames(origin, span, height, rise, frames, spacing, columnSection, rafterSection);
            set(model);
            return result;
        }

        /// <summary>
        /// Builds an arch between two springing points. Coinciding points are rejected before any
        /// element is added.
        /// </summary>
        private static string BuildArch(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            Vector3 start = Vec(args, X0Key, Y0Key, Z0Key);
            Vector3 end = Vec(args, X1Key, Y1Key, Z1Key);
            double distance = Vector3.Distance(start, end);
            if (distance < 1e-6) return "The arch start and end points coincide.";

            // Rise defaults to a quarter of the chord, so a 20000 mm chord gives 5000 mm. At least
            // two segments are used, and the shape falls back to "parabolic".
            double rise = Num(args, RiseKey, distance * 0.25);
            int segments = Math.Max(2, (int)Num(args, SegmentsKey, 16));
            string shape = (Str(args, ShapeKey) ?? "parabolic").Trim().ToLowerInvariant();
            // End supports are added unless the argument is exactly "false".
            bool endSupports = Str(args, EndSupportsKey) != FalseValue;
            BeamSectionProperty section = MemberSection(model, args, "Arch", 400, 250, SectionKey);
            string result = model.BuildArch(start, end, rise, segments, shape, section, Str(args, LevelKey), endSupports);
            set(model);
            return result;
        }

        /// <summary>
        /// Builds a beam grid of baysX by baysY bays over lengthX by lengthY. The z argument is
        /// read twice, once as the origin's Z and once as the elevation value.
        /// </summary>
        private static string BuildBeamGrid(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            double lengthX = Num(args, LengthXKey, 12000);
            double lengthY = Num(args, LengthYKey, 8000);
            double elevation = Num(args, ZKey, 0);
            int baysX = Math.Max(1, (int)Num(args, BaysXKey, 4));
            int baysY = Math.Max(1, (int)Num(args, BaysYKey, 3));
            Vector3 origin = Vec(args, XKey, YKey, ZKey);
            BeamSectionProperty section = MemberSection(model, args, "Grid", 400, 200, SectionKey);
            string result = model.BuildBeamGrid(origin, lengthX, lengthY, elevation, baysX, baysY, section, Str(args, LevelKey));
            set(model);
            return result;
        }

        /// <summary>
        /// Builds a one-bay box frame. Base supports are added only when the supports argument is
        /// exactly "true", the opposite default to the tube and dome builders.
        /// </summary>
        private static string BuildBoxFrame(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            Vector3 origin = Vec(args, XKey, YKey, ZKey);
            double sizeX = Num(args, SizeXKey, 6000);
            double sizeY = Num(args, SizeYKey, 6000);
            double height = Num(args, FrameHeightKey, 3000);
            BeamSectionProperty section = MemberSection(model, args, "Frame", 300, 300, SectionKey);
            string result = model.BuildBoxFrame(origin, sizeX, sizeY, height, section, Str(args, SupportsKey) == TrueValue);
            set(model);
            return result;
        }

        /// <summary>
        /// A cylinder is a tube whose bottom and top radius are both the radius argument, 5000 by
        /// default.
        /// </summary>
        private static string BuildCylinder(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args) =>
            BuildTube(model, set, args, Num(args, RadiusKey, 5000), Num(args, RadiusKey, 5000), "cylinder");

        /// <summary>
        /// A cone takes bottomRadius (default 5000) and topRadius (default 0). The tool description
        /// says a top radius of 0 closes it to a point.
        /// </summary>
        private static string BuildCone(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args) =>
            BuildTube(model, set, args, Num(args, BottomRadiusKey, 5000), Num(args, TopRadiusKey, 0), "cone");

        /// <summary>
        /// Shared builder for cylinders and cones. kind is passed through to BuildTube unchanged.
        /// At least three segments around and one ring are used.
        /// </summary>
        private static string BuildTube(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args,
            double bottomRadius, double topRadius, string kind)
        {
            Vector3 origin = Vec(args, XKey, YKey, ZKey);
            double height = Num(args, HeightKey, 8000);
            int segments = Math.Max(3, (int)Num(args, SegmentsKey, 16));
            // Rings default to one per 3000 mm of height, at least one. Math.Round rounds halves
            // to even, so 8000 mm gives round(2.67) = 3 and 7500 mm gives round(2.5) = 2.
            int rings = Math.Max(1, (int)Num(args, RingsKey, Math.Max(1, (int)Math.Round(height / 3000))));
            bool shell = Str(args, ShellKey) == TrueValue;
            string pattern = (Str(args, PatternKey) ?? NoneValue).Trim().ToLowerInvariant();
            BeamSectionProperty section = MemberSection(model, args, "Tube", 250, 150, SectionKey);
            // Shell cladding is created only when shell is exactly "true". The section is named
            // from the thickness, for example "Shell 150", and uses the Shell-KL type with no
            // material.
            ShellSectionProperty cladding = shell
                ? model.ShellSec(string.Format("Shell {0}", Num(args, ThicknessKey, 150)), Num(args, ThicknessKey, 150), ShellType.ShellKL, null)
                : null;
            // Base supports default to on and are left out only for the exact value "false".
            string result = model.BuildTube(origin, bottomRadius, topRadius, height, segments, rings, pattern, section, cladding,
                Str(args, SupportsKey) != FalseValue, kind);
            set(model);
            return result;
        }

        /// <summary>
        /// Builds a ribbed dome with at least one ring and three ribs. Shell cladding is opt-in,
        /// with a 120 mm default thickness.
        /// </summary>
        private static string BuildDome(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            Vector3 center = Vec(args, XKey, YKey, ZKey);
            double radius = Num(args, RadiusKey, 10000);
            double angle = Num(args, AngleKey, 90);
            int rings = Math.Max(1, (int)Num(args, RingsKey, 6));
            int segments = Math.Max(3, (int)Num(args, SegmentsKey, 16));
            bool shell = Str(args, ShellKey) == TrueValue;
            BeamSectionProperty section = MemberSection(model, args, "Dome", 250, 150, SectionKey);
            ShellSectionProperty cladding = shell
                ? model.ShellSec(string.Format("Dome shell {0}", Num(args, ThicknessKey, 120)), Num(args, ThicknessKey, 120), ShellType.ShellKL, null)
                : null;
            // The opening angle goes to BuildDome twice, once in radians and once in the original
            // degrees. With the default 90° that is π/2 and 90.
            string result = model.BuildDome(center, radius, angle * Math.PI / 180, rings, segments, section, cladding,
                Str(args, SupportsKey) != FalseValue, angle);
            set(model);
            return result;
        }

        /// <summary>
        /// Builds a pyramid frame on a regular polygon of at least three sides, with bottomRadius
        /// as the base radius. Supports need the exact value "true".
        /// </summary>
        private static string BuildPyramid(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            Vector3 center = Vec(args, XKey, YKey, ZKey);
            double radius = Num(args, BottomRadiusKey, 6000);
            double height = Num(args, HeightKey, 6000);
            int sides = Math.Max(3, (int)Num(args, SidesKey, 4));
            BeamSectionProperty section = MemberSection(model, args, "Pyramid", 300, 200, SectionKey);
            string result = model.BuildPyramid(center, radius, height, sides, section, Str(args, SupportsKey) == TrueValue);
            set(model);
            return result;
        }

        /// <summary>
        /// Builds a barrel vault of count bays, at least one, each arch having at least two
        /// segments. The opening angle is converted from degrees to radians.
        /// </summary>
        private static string BuildBarrelVault(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            Vector3 origin = Vec(args, XKey, YKey, ZKey);
            double length = Num(args, LengthKey, 20000);
            double radius = Num(args, RadiusKey, 8000);
            double angle = Num(args, AngleKey, 120);
            int count = Math.Max(1, (int)Num(args, CountKey, 8));
            int segments = Math.Max(2, (int)Num(args, SegmentsKey, 8));
            // Unlike the tube and dome tools, vault cladding is on by default and is left out only
            // for the exact value "false". End arches follow the same rule.
            bool shell = Str(args, ShellKey) != FalseValue;
            BeamSectionProperty section = MemberSection(model, args, "Vault", 400, 200, SectionKey);
            ShellSectionProperty cladding = shell
                ? model.ShellSec(string.Format("Vault shell {0}", Num(args, ThicknessKey, 150)), Num(args, ThicknessKey, 150), ShellType.ShellKL, null)
                : null;
            string result = model.BuildBarrelVault(origin, length, radius, angle * Math.PI / 180, count, segments, section, cladding,
                Str(args, EndArchesKey) != FalseValue);
            set(model);
            return result;
        }

        /// <summary>
        /// Turns a flat coordinate list into points and adds a chain of line elements through them
        /// with AddChain. The reply reports the element count AddChain returns.
        /// </summary>
        private static string AddLineElements(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            List<double> values = Numbers(args, PointsKey);
            // Numbers drops entries that are not doubles before this check. Seven values, for
            // example, are rejected because they do not split into groups of three. Two points are
            // the minimum for one element.
            if (values.Count < 6 || values.Count % 3 != 0)
                return "Give at least two points as groups of three numbers [x,y,z].";

            var points = new List<Vector3>();
            for (int i = 0; i + 2 < values.Count; i += 3)
                points.Add(new Vector3(values[i], values[i + 1], values[i + 2]));

            // A closed chain needs the exact value "true". Role falls back to "Member" when
            // missing or blank.
            bool closed = Str(args, ClosedKey) == TrueValue;
            BeamSectionProperty section = MemberSection(model, args, MemberRole, 300, 200, SectionKey);
            string role = string.IsNullOrWhiteSpace(Str(args, RoleKey)) ? MemberRole : Str(args, RoleKey);
            int count = model.AddChain(points, section, Str(args, LevelKey), role, closed);
            set(model);
            return string.Format("Added {0} elements along {1} points{2}.", count, points.Count, closed ? " (closed)" : "");
        }

        /// <summary>
        /// Adds a circular arc of line elements about the centre given by cx, cy and cz. The plane
        /// is trimmed and lower-cased, with "xy" when missing.
        /// </summary>
        private static string AddArc(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            Vector3 center = Vec(args, CxKey, CyKey, CzKey);
            double radius = Num(args, RadiusKey, 5000);
            // Angles arrive in degrees and are converted to radians. The defaults 0 and 360 give a
            // full circle split into 24 elements, and at least one division is used.
            double startAngle = Num(args, StartAngleKey, 0) * Math.PI / 180;
            double endAngle = Num(args, EndAngleKey, 360) * Math.PI / 180;
            int divisions = Math.Max(1, (int)Num(args, DivisionsKey, 24));
            string plane = (Str(args, PlaneKey) ?? "xy").Trim().ToLowerInvariant();
            BeamSectionProperty section = MemberSection(model, args, MemberRole, 300, 200, SectionKey);
            string role = string.IsNullOrWhiteSpace(Str(args, RoleKey)) ? MemberRole : Str(args, RoleKey);
            int count = model.BuildArc(center, radius, startAngle, endAngle, divisions, plane, section, Str(args, LevelKey), role);
            set(model);
            // The reply reads the angles from the arguments again, so it shows the degrees the
            // caller gave rather than the converted radians.
            return string.Format("Added an arc of {0} elements, radius {1} mm, from {2}° to {3}° in the {4} plane.",
                count, Fmt(radius), Num(args, StartAngleKey, 0), Num(args, EndAngleKey, 360), plane);
        }

        /// <summary>
        /// Adds a closed ellipse with semi-axes radiusX and radiusY and at least three divisions.
        /// The section prefix is "Member" while the default role is "Ring".
        /// </summary>
        private static string AddEllipse(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            Vector3 center = Vec(args, CxKey, CyKey, CzKey);
            double radiusX = Num(args, RadiusXKey, 6000);
            double radiusY = Num(args, RadiusYKey, 4000);
            int divisions = Math.Max(3, (int)Num(args, DivisionsKey, 32));
            string plane = (Str(args, PlaneKey) ?? "xy").Trim().ToLowerInvariant();
            BeamSectionProperty section = MemberSection(model, args, MemberRole, 300, 200, SectionKey);
            string role = string.IsNullOrWhiteSpace(Str(args, RoleKey)) ? RingRole : Str(args, RoleKey);
            int count = model.BuildEllipse(center, radiusX, radiusY, divisions, plane, section, Str(args, LevelKey), role);
            set(model);
            return string.Format("Added an ellipse of {0} elements with semi-axes {1} x {2} mm, {3} divisions, in the {4} plane.",
                count, Fmt(radiusX), Fmt(radiusY), divisions, plane);
        }

        /// <summary>
        /// Reads the cable-roof arguments, checks that the roof depth fits inside the plan, derives
        /// the inner drop, and calls BuildCableRoof with the ring section and material name. The
        /// plan length and width are halved first, so the defaults give half-dimensions of 145000
        /// and 100000 mm.
        /// </summary>
        private static string BuildCableRoof(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            Vector3 origin = Vec(args, XKey, YKey, ZKey);
            double halfLength = Num(args, StadiumLengthKey, 290000) / 2;
            double halfWidth = Num(args, StadiumWidthKey, 200000) / 2;
            double roofDepth = Num(args, RoofDepthKey, 70000);
            int count = Math.Max(3, (int)Num(args, CountKey, 24));
            int hoops = Math.Max(0, (int)Num(args, HoopsKey, 5));
            bool tensionRing = Str(args, TensionRingKey) != FalseValue;
            double prestress = Num(args, PrestressKey, 1000);
            double sag = Num(args, SagKey, 5);
            // Both half-dimensions must exceed the roof depth. A 200000 mm wide plan gives a
            // half-width of 100000, so a roof depth of 100000 is rejected and nothing is built.
            if (halfLength - roofDepth <= 0 || halfWidth - roofDepth <= 0)
            {
                return "The roof depth " + Fmt(roofDepth) + " mm must be less than half of the "
                    + Fmt(halfLength * 2) + " x " + Fmt(halfWidth * 2) + " mm plan.";
            }
            double ringHeight = Num(args, RingHeightKey, 20000);
            double slope = Num(args, SlopeKey, 0);
            // A positive slope sets the inner drop, clamped to 0.1°–80°. With the default 70000 mm
            // depth, a 10° slope gives 70000 × tan 10° ≈ 12343 mm. A zero or negative slope uses
            // innerDrop, default 15000.
            double innerDrop = slope > 0
                ? roofDepth * Math.Tan(Math.Max(0.1, Math.Min(80, slope)) * Math.PI / 180)
                : Num(args, InnerDropKey, 15000);
            double eccentricity = Num(args, EccentricityKey, 0);
            double rotation = Num(args, RotationKey, 0) * Math.PI / 180;
            double twist = Num(args, TwistKey, 0);
            // The compression ring section defaults to "Ring 2000x1000" unless ringSection names
            // another, read through the ring-specific key.
            BeamSectionProperty ringSection = MemberSection(model, args, RingRole, 2000, 1000, RingSectionKey);
            string result = model.BuildCableRoof(origin, halfLength, halfWidth, roofDepth, count, hoops, tensionRing, prestress, sag,
                ringHeight, innerDrop, eccentricity, rotation, twist, Str(args, SupportsKey) != FalseValue, ringSection, Str(args, MaterialKey));
            set(model);
            return result;
        }

        /// <summary>
        /// Returns the beam section from model.BeamSec for a builder. The name comes from
        /// sectionKey, or else is made from the prefix and the sectionDepth and sectionWidth
        /// arguments. The material argument is passed on, and depth and width are passed even when
        /// a name is given.
        /// </summary>
        private static BeamSectionProperty MemberSection(StructuralModel model, Dictionary<string, object> args, string prefix,
            double defaultDepth, double defaultWidth, string sectionKey = "section")
        {
            string name = Str(args, sectionKey);
            double depth = Num(args, SectionDepthKey, defaultDepth);
            double width = Num(args, SectionWidthKey, defaultWidth);
            // The generated name uses string.Format with the current culture, so "Truss 250x150"
            // for whole numbers, while a fractional depth is written with the culture's decimal
            // separator.
            return model.BeamSec(string.IsNullOrWhiteSpace(name) ? string.Format(SectionNameFormat, prefix, depth, width) : name,
                depth, width, Str(args, MaterialKey));
        }

        /// <summary>
        /// Formats a length with up to three decimals in the invariant culture, for example
        /// 1234.5678 → "1234.568" and 5000 → "5000".
        /// </summary>
        private static string Fmt(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>Builds the structural-model chat tools. Mutations go through
        /// <paramref name="set"/> (typically store/apply/refresh).</summary>
        public static List<ChatTool> Create(Func<StructuralModel> get, Action<StructuralModel> set) =>
            Create(get, set, null, null);

        /// <summary>Builds the structural-model chat tools; <paramref name="setSubModel"/>
        /// receives extracted or compared partial models.</summary>
        public static List<ChatTool> Create(Func<StructuralModel> get, Action<StructuralModel> set, Action<StructuralModel> setSubModel) =>
            Create(get, set, setSubModel, null);

        /// <summary>Builds the structural-model chat tools; <paramref name="getInputModels"/>
        /// lists the models connected as inputs.</summary>
        public static List<ChatTool> Create(Func<StructuralModel> get, Action<StructuralModel> set, Action<StructuralModel> setSubModel,
            Func<IReadOnlyList<StructuralModel>> getInputModels) =>
            Create(get, set, setSubModel, getInputModels, null, null);

        /// <summary>Builds the structural-model chat tools. Mutations go through
        /// <paramref name="set"/>; the optional <paramref name="requestGrasshopper"/>
        /// queues the model for a Grasshopper run and <paramref name="requestBakeSetup"/>
        /// asks the host to switch the UI into the Baking Setup workflow step
        /// (so the user can review the materials, sections and loads that were
        /// just imported/assigned before committing).</summary>
        public static List<ChatTool> Create(Func<StructuralModel> get, Action<StructuralModel> set, Action<StructuralModel> setSubModel,
            Func<IReadOnlyList<StructuralModel>> getInputModels, Action requestGrasshopper, Action requestBakeSetup = null)
        {
            // Local function used by every editing tool. When get has no model it creates one
            // named "Model" and publishes it through set before returning it, so edits always have
            // a target. Query tools call get instead, so a query does not create a model.
            StructuralModel Current()
            {
                StructuralModel model = get();
                if (model == null)
                {
                    model = new StructuralModel(DefaultModelName);
                    set(model);
                }
                return model;
            }

            // These tools are always present. Tools that depend on input models, sub-model output,
            // Grasshopper or bake setup are appended below only when their callbacks were
            // supplied.
            var tools = new List<ChatTool>
            {
                new ChatTool(
                    "get_model_overview",
                    "Overview of the structural model: node/element counts and material/section/load-case counts.",
                    Schema(),
                    _ => get()?.Describe() ?? NoModel()),
                new ChatTool(
                    "describe_levels",
                    "List the model's storey levels in elevation order with node/element counts, the floor-headroom metric " +
                    "and the 'Height' parameter. This is where a level's 'Floor height' is reported — call it whenever the " +
                    "user asks for floor heights, storey heights or a full IFC IfcBuildingStorey set.",
                    Schema(),
                    _ => get()?.DescribeLevels() ?? NoModel()),
                new ChatTool(
                    "describe_level",
                    "Describe one storey level: matching levels with node/element counts, member sections, " +
                    "the floor-headroom metric (floor-soffit -> slab-above-soffit: respects slab thickness) " +
                    "and the level's 'Height' parameter.",
                    Schema((LevelKey, StringType, "The level / storey name, case-insensitive, e.g. \"Ground\", \"First\".", true)),
                    a => get()?.DescribeLevel(Str(a, LevelKey)) ?? NoModel()),
                new ChatTool(
                    "describe_elements",
                    "Describe elements selected by filter: matching links with node/kind/material/section/" +
                    "optional length-and-forces, or matching area-elements with corners/kind/material/" +
                    "thickness/optional centroid-and-area.",
                    Schema(WithFilter()),
                    a => get()?.DescribeElements(ElementFilter.From(a)) ?? NoModel()),
                new ChatTool(
                    "merge_nearby_nodes",
                    "Auto-cull near-duplicate geometry: merge nodes within a snap tolerance into one (after imports or hand-edits); elements reconnect to the surviving node. " +
                    "Reports the node count before/after.",
                    Schema(
                        (ToleranceKey, NumberType, "Snap tolerance in millimetres (>= 0) — nodes closer than this are merged. Use ~10 mm for a CAD-import weld-up, 0 to merge exact duplicates only.", true),
                        (MergeModeKey, StringType, "Which point survives: 'average' (centroid), 'dominant' or 'first' (in list order). Optional, default 'average'.", false)),
                    a => MergeNodes(Current(), set, Num(a, ToleranceKey, 0.001), Str(a, MergeModeKey))),
                new ChatTool(
                    "snap_nodes_to_levels",
                    "Snap nodes to storey levels: for each given level elevation, pull every node whose elevation is within " +
                    "the tolerance onto that elevation exactly, so floors sit on a clean datum after imports " +
                    "or hand-edits. Tolerance is in millimetres.",
                    Schema(
                        (LevelsKey, ArrayType, "Level elevations in millimetres.", true),
                        (ToleranceKey, NumberType, "Snap tolerance in millimetres: any node within this distance above or below a level plane snaps exactly onto it. Use ~150 mm for typical floor builds.", true)),
                    a =>
                    {
                        // set is called after SnapToLevels even when it returns early for an empty
                        // level list.
                        StructuralModel model = Current();
                        string result = SnapToLevels(model, Numbers(a, LevelsKey), Num(a, ToleranceKey, 0));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "replace_section",
                    "Assign a section to every element matching the filter (empty filter = all elements).",
                    Schema(WithFilter((NewSectionKey, StringType, "Name of the section to assign.", true))),
                    a =>
                    {
                        // ElementFilter.From reads the filter keys from the same arguments that
                        // carry newSection, so one dictionary serves as both filter and payload.
                        StructuralModel model = Current();
                        string result = model.ReplaceSection(Str(a, NewSectionKey), ElementFilter.From(a));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "delete_elements",
                    "Delete every element matching the filter (empty filter = all elements).",
                    Schema(WithFilter()),
                    a =>
                    {
                        StructuralModel model = Current();
                        string result = model.DeleteElements(ElementFilter.From(a));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "check_model",
                    "Validate the model: returns a list of problems (elements referencing missing nodes, or shell elements with too few nodes or non-planar corners); empty if none.",
                    Schema(),
                    _ =>
                    {
                        // Uses get rather than Current, so checking never creates a model.
                        // Validate's problem lines are joined with newlines, and an empty list
                        // gives the fixed success text.
                        StructuralModel model = get();
                        if (model == null) return NoModel();
                        IReadOnlyList<string> problems = model.Validate();
                        if (problems.Count != 0) return string.Join("\n", problems);
                        return "No problems found.";
                    }),
                new ChatTool(
                    "new_model",
                    "Start a new empty model (the current model is replaced). If a name is given, the new model takes it.",
                    Schema((NameKey, StringType, "Name of the new model (optional).", false)),
                    a =>
                    {
                        // Always replaces the current model, whatever get returns. A blank name
                        // falls back to "Model".
                        var model = new StructuralModel(string.IsNullOrWhiteSpace(Str(a, NameKey)) ? DefaultModelName : Str(a, NameKey));
                        set(model);
                        return "Started a new model " + model.Name + ".";
                    }),
                new ChatTool(
                    "generate_building",
                    "Generate a regular multi-storey building frame with columns, beams and optionally slabs and bracing.",
                    Schema(
                        (StoreysKey, NumberType, "Number of storeys.", true),
                        (StoreyHeightKey, NumberType, "Storey height (default 3).", false),
                        (BaysXKey, NumberType, "Number of bays along X (default 3).", false),
                        (BaysYKey, NumberType, "Number of bays along Y (default 3).", false),
                        (BayWidthXKey, NumberType, "Bay width along X (default 6).", false),
                        (BayWidthYKey, NumberType, "Bay width along Y (default 6).", false),
                        (SlabsKey, StringType, "'false' to leave out the floor slabs.", false),
                        (FixedBaseKey, StringType, "'false' for pinned column bases.", false),
                        (BracingKey, StringType, "'none' to leave out the bracing.", false)),
                    a => GenerateBuilding(Current(), set, a)),
                new ChatTool(
                    "add_truss",
                    "Add a planar truss between two points (mm).",
                    Schema(
                        (X0Key, NumberType, "Start X (mm).", true),
                        (Y0Key, NumberType, "Start Y (mm).", true),
                        (Z0Key, NumberType, "Start Z (mm).", true),
                        (X1Key, NumberType, "End X (mm).", true),
                        (Y1Key, NumberType, "End Y (mm).", true),
                        (Z1Key, NumberType, "End Z (mm).", true),
                        (DepthKey, NumberType, "Truss depth in mm (default the larger of 500 and a tenth of the span).", false),
                        (PanelsKey, NumberType, "Number of panels (default from span and depth).", false),
                        (TypeKey, StringType, "Web pattern, e.g. 'pratt' (default).", false),
                        (VerticalsKey, StringType, "'no' to leave out the verticals.", false),
                        (SectionKey, StringType, SectionDescription, false),
                        (MaterialKey, StringType, MaterialDescription, false),
                        (LevelKey, StringType, LevelDescription, false)),
                    a => BuildTruss(Current(), set, a)),
                new ChatTool(
                    "add_portal_frames",
                    "Build a row of portal frames (columns and rafters) spaced along Y.",
                    Schema(
                        (SpanKey, NumberType, "Frame span in mm.", true),
                        (HeightKey, NumberType, "Eaves height in mm.", true),
                        (RiseKey, NumberType, "Roof rise at the ridge in mm (0 = flat).", false),
                        (CountKey, NumberType, "Number of frames (default 1).", false),
                        (SpacingKey, NumberType, "Frame spacing along Y in mm (default 6000).", false),
                        (XKey, NumberType, "Origin X (mm).", false),
                        (YKey, NumberType, "Origin Y (mm).", false),
                        (ZKey, NumberType, "Origin Z (mm).", false),
                        (ColumnSectionKey, StringType, "Column section name (optional).", false),
                        (RafterSectionKey, StringType, "Rafter section name (optional).", false),
                        (MaterialKey, StringType, MaterialDescription, false)),
                    a => BuildPortalFrames(Current(), set, a)),
                new ChatTool(
                    "add_arch",
                    "Add an arch between two springing points (mm).",
                    Schema(
                        (X0Key, NumberType, "First springing point X (mm).", true),
                        (Y0Key, NumberType, "Springing point Y (mm).", true),
                        (Z0Key, NumberType, "Springing point Z (mm).", true),
                        (X1Key, NumberType, "Second springing point X (mm).", true),
                        (Y1Key, NumberType, "Springing point Y (mm).", true),
                        (Z1Key, NumberType, "Springing point Z (mm).", true),
                        (RiseKey, NumberType, "Arch rise in mm (default a quarter of the span).", false),
                        (SegmentsKey, NumberType, "Number of segments (default 16).", false),
                        (ShapeKey, StringType, "Arch shape, e.g. 'parabolic' (default).", false),
                        (EndSupportsKey, StringType, "'false' to leave out the end supports.", false),
                        (SectionKey, StringType, SectionDescription, false),
                        (MaterialKey, StringType, MaterialDescription, false),
                        (LevelKey, StringType, LevelDescription, false)),
                    a => BuildArch(Current(), set, a)),
                new ChatTool(
                    "add_beam_grid",
                    "Add a rectangular grid of beams at an elevation.",
                    Schema(
                        (LengthXKey, NumberType, "Grid length along X in mm.", true),
                        (LengthYKey, NumberType, "Grid length along Y in mm.", true),
                        (BaysXKey, NumberType, "Number of bays along X (default 4).", false),
                        (BaysYKey, NumberType, "Number of bays along Y (default 3).", false),
                        (XKey, NumberType, "Origin X (mm).", false),
                        (YKey, NumberType, "Origin Y (mm).", false),
                        (ZKey, NumberType, "Elevation (mm).", false),
                        (SectionKey, StringType, SectionDescription, false),
                        (MaterialKey, StringType, MaterialDescription, false),
                        (LevelKey, StringType, LevelDescription, false)),
                    a => BuildBeamGrid(Current(), set, a)),
                new ChatTool(
                    "add_box_frame",
                    "Add a single-bay box frame: four columns with beams around the top.",
                    Schema(
                        (XKey, NumberType, "Origin X (mm).", false),
                        (YKey, NumberType, "Origin Y (mm).", false),
                        (ZKey, NumberType, "Origin Z (mm).", false),
                        (SizeXKey, NumberType, "Size along X in mm (default 6000).", false),
                        (SizeYKey, NumberType, "Size along Y in mm (default 6000).", false),
                        (FrameHeightKey, NumberType, "Height in mm (default 3000).", false),
                        (SupportsKey, StringType, "'true' to add supports at the base.", false),
                        (SectionKey, StringType, SectionDescription, false),
                        (MaterialKey, StringType, MaterialDescription, false)),
                    a => BuildBoxFrame(Current(), set, a)),
                new ChatTool(
                    "add_cylinder",
                    "Add a cylindrical lattice tube of rings and verticals, optionally clad with shells.",
                    Schema(
                        (XKey, NumberType, "Centre X (mm).", false),
                        (YKey, NumberType, "Centre Y (mm).", false),
                        (ZKey, NumberType, "Origin Z (mm).", false),
                        (RadiusKey, NumberType, "Radius in mm.", true),
                        (HeightKey, NumberType, "Height in mm.", true),
                        (SegmentsKey, NumberType, "Segments around the circumference.", false),
                        (RingsKey, NumberType, "Number of rings (default one per 3 m).", false),
                        (PatternKey, StringType, "Bracing pattern (default 'none').", false),
                        (ShellKey, StringType, "'true' to clad with shell elements.", false),
                        (ThicknessKey, NumberType, "Shell thickness in mm.", false),
                        (SupportsKey, StringType, "'false' to leave out the base supports.", false),
                        (SectionKey, StringType, SectionDescription, false),
                        (MaterialKey, StringType, MaterialDescription, false)),
                    a => BuildCylinder(Current(), set, a)),
                new ChatTool(
                    "add_cone",
                    "Add a conical lattice tube (a top radius of 0 closes it to a point), optionally clad with shells.",
                    Schema(
                        (XKey, NumberType, "Centre X (mm).", false),
                        (YKey, NumberType, "Centre Y (mm).", false),
                        (ZKey, NumberType, "Origin Z (mm).", false),
                        (BottomRadiusKey, NumberType, "Bottom radius in mm.", true),
                        (TopRadiusKey, NumberType, "Top radius in mm (default 0).", false),
                        (HeightKey, NumberType, "Height in mm.", true),
                        (SegmentsKey, NumberType, "Segments around the circumference.", false),
                        (RingsKey, NumberType, "Number of rings.", false),
                        (PatternKey, StringType, "Bracing pattern (default 'none').", false),
                        (ShellKey, StringType, "'true' to clad with shell elements.", false),
                        (ThicknessKey, NumberType, "Shell thickness in mm.", false),
                        (SupportsKey, StringType, "'false' to leave out the base supports.", false),
                        (SectionKey, StringType, SectionDescription, false),
                        (MaterialKey, StringType, MaterialDescription, false)),
                    a => BuildCone(Current(), set, a)),
                new ChatTool(
                    "add_dome",
                    "Add a ribbed dome, optionally clad with shells.",
                    Schema(
                        (XKey, NumberType, "Centre X (mm).", false),
                        (YKey, NumberType, "Centre Y (mm).", false),
                        (ZKey, NumberType, "Base elevation (mm).", false),
                        (RadiusKey, NumberType, "Dome radius in mm.", true),
                        (AngleKey, NumberType, "Opening angle in degrees (90 = hemisphere).", false),
                        (RingsKey, NumberType, "Number of rings (default 6).", false),
                        (SegmentsKey, NumberType, "Number of ribs (default 16).", false),
                        (ShellKey, StringType, "'true' to clad with shell elements.", false),
                        (ThicknessKey, NumberType, "Shell thickness in mm.", false),
                        (SupportsKey, StringType, "'false' to leave out the base supports.", false),
                        (SectionKey, StringType, SectionDescription, false),
                        (MaterialKey, StringType, MaterialDescription, false)),
                    a => BuildDome(Current(), set, a)),
                new ChatTool(
                    "add_pyramid",
                    "Add a pyramid frame on a regular polygon base.",
                    Schema(
                        (XKey, NumberType, "Centre X (mm).", false),
                        (YKey, NumberType, "Centre Y (mm).", false),
                        (ZKey, NumberType, "Origin Z (mm).", false),
                        (BottomRadiusKey, NumberType, "Base radius in mm.", true),
                        (HeightKey, NumberType, "Height in mm.", true),
                        (SidesKey, NumberType, "Number of sides (default 4).", false),
                        (SupportsKey, StringType, "'true' to add supports at the base.", false),
                        (SectionKey, StringType, SectionDescription, false),
                        (MaterialKey, StringType, MaterialDescription, false)),
                    a => BuildPyramid(Current(), set, a)),
                new ChatTool(
                    "add_barrel_vault",
                    "Add a barrel vault of arches along a length, optionally clad with shells.",
                    Schema(
                        (XKey, NumberType, "Origin X (mm).", false),
                        (YKey, NumberType, "Origin Y (mm).", false),
                        (ZKey, NumberType, "Base elevation (mm).", false),
                        (LengthKey, NumberType, "Vault length in mm.", true),
                        (RadiusKey, NumberType, "Vault radius in mm.", true),
                        (AngleKey, NumberType, "Opening angle in degrees (default 120).", false),
                        (CountKey, NumberType, "Number of bays along the length (default 8).", false),
                        (SegmentsKey, NumberType, "Segments per arch (default 8).", false),
                        (ShellKey, StringType, "'false' to leave out the shell cladding.", false),
                        (ThicknessKey, NumberType, "Shell thickness in mm (default 150).", false),
                        (EndArchesKey, StringType, "'false' to leave out the end arches.", false),
                        (SectionKey, StringType, "Arch section name (optional).", false),
                        (MaterialKey, StringType, MaterialDescription, false)),
                    a => BuildBarrelVault(Current(), set, a)),
                new ChatTool(
                    "add_line_elements",
                    "Add line elements along a list of points: each group of three numbers is one node [x,y,z] (mm) on the polyline; consecutive nodes connect with an element of the section.",
                    Schema(
                        (PointsKey, ArrayType, "Flat list of coordinates [x0,y0,z0,x1,y1,z1,...] in mm.", true),
                        (ClosedKey, StringType, "'true' to connect the last point back to the first.", false),
                        (SectionKey, StringType, SectionDescription, false),
                        (MaterialKey, StringType, MaterialDescription, false),
                        (LevelKey, StringType, LevelDescription, false),
                        (RoleKey, StringType, "Element role, e.g. Beam or Column (optional).", false)),
                    a => AddLineElements(Current(), set, a)),
                new ChatTool(
                    "add_arc",
                    "Add a circular arc of line elements around a centre point.",
                    Schema(
                        (CxKey, NumberType, "Centre X (mm).", false),
                        (CyKey, NumberType, "Centre Y (mm).", false),
                        (CzKey, NumberType, "Centre Z (mm).", false),
                        (RadiusKey, NumberType, "Radius in mm.", true),
                        (StartAngleKey, NumberType, "Start angle in degrees (default 0).", false),
                        (EndAngleKey, NumberType, "End angle in degrees (default 360).", false),
                        (DivisionsKey, NumberType, "Number of elements (default 24).", false),
                        (PlaneKey, StringType, "Plane: 'xy' (default), 'xz' or 'yz'.", false),
                        (SectionKey, StringType, SectionDescription, false),
                        (MaterialKey, StringType, MaterialDescription, false),
                        (LevelKey, StringType, LevelDescription, false),
                        (RoleKey, StringType, "Element role, e.g. Beam or Column (optional).", false)),
                    a => AddArc(Current(), set, a)),
                new ChatTool(
                    "add_ellipse",
                    "Add an ellipse of line elements with semi-axes radiusX and radiusY around a centre point.",
                    Schema(
                        (CxKey, NumberType, "Centre X (mm).", false),
                        (CyKey, NumberType, "Centre Y (mm).", false),
                        (CzKey, NumberType, "Centre Z (mm).", false),
                        (RadiusXKey, NumberType, "Semi-axis along the first plane axis in mm.", true),
                        (RadiusYKey, NumberType, "Semi-axis along the second plane axis in mm.", true),
                        (DivisionsKey, NumberType, "Number of elements (default 32).", false),
                        (PlaneKey, StringType, "Plane: 'xy' (default), 'xz' or 'yz'.", false),
                        (SectionKey, StringType, SectionDescription, false),
                        (MaterialKey, StringType, MaterialDescription, false),
                        (LevelKey, StringType, LevelDescription, false),
                        (RoleKey, StringType, "Element role (optional, default Ring).", false)),
                    a => AddEllipse(Current(), set, a)),
                new ChatTool(
                    "add_cable_roof",
                    "Add a stadium cable roof: an outer compression ring, radial cables and hoops around an open centre.",
                    Schema(
                        (XKey, NumberType, "Centre X (mm).", false),
                        (YKey, NumberType, "Centre Y (mm).", false),
                        (ZKey, NumberType, "Ring elevation (mm).", false),
                        (StadiumLengthKey, NumberType, "Overall plan length in mm.", true),
                        (StadiumWidthKey, NumberType, "Overall plan width in mm.", true),
                        (RoofDepthKey, NumberType, "Roof depth from the outer ring inwards in mm.", true),
                        (CountKey, NumberType, "Number of radial cables (default 24).", false),
                        (HoopsKey, NumberType, "Number of hoops (default 5).", false),
                        (SlopeKey, NumberType, "Roof slope in degrees; when given it sets the inner drop.", false),
                        (InnerDropKey, NumberType, "Drop of the inner edge in mm (default 15000).", false),
                        (RingHeightKey, NumberType, "Outer ring height in mm (default 20000).", false),
                        (EccentricityKey, NumberType, "Eccentricity of the opening (default 0).", false),
                        (RotationKey, NumberType, "Plan rotation in degrees (default 0).", false),
                        (TwistKey, NumberType, "Twist of the cables (default 0).", false),
                        (TensionRingKey, StringType, "'false' to leave out the inner tension ring.", false),
                        (PrestressKey, NumberType, "Cable prestress (default 1000).", false),
                        (SagKey, NumberType, "Cable sag (default 5).", false),
                        (SupportsKey, StringType, "'false' to leave out the supports.", false),
                        (RingSectionKey, StringType, "Compression ring section name (optional).", false),
                        (MaterialKey, StringType, MaterialDescription, false)),
                    a => BuildCableRoof(Current(), set, a)),
                new ChatTool(
                    "add_column",
                    "Add a vertical column of a square section at a plan location.",
                    Schema(
                        (XKey, NumberType, "Column X (mm).", true),
                        (YKey, NumberType, "Column Y (mm).", true),
                        (BottomZKey, NumberType, "Bottom elevation (mm).", true),
                        (TopZKey, NumberType, "Top elevation (mm).", true),
                        (SizeKey, NumberType, "Square section size in mm (default 400).", false),
                        (LevelKey, StringType, LevelDescription, false)),
                    a =>
                    {
                        // The column is a line from (x, y, bottomZ) to (x, y, topZ) with a square
                        // section named "Column <size>x<size>" and no material. It has
                        // geometry-centre justification and the Column role.
                        StructuralModel model = Current();
                        double size = Num(a, SizeKey, 400);
                        model.AddBeam(Vec(a, XKey, YKey, BottomZKey), Vec(a, XKey, YKey, TopZKey),
                            model.BeamSec(string.Format("Column {0}x{1}", size, size), size, size, null),
                            Str(a, LevelKey), ColumnRole, BeamJustification.GeometryCenter, BeamType.Beam);
                        set(model);
                        return "Column added.";
                    }),
                new ChatTool(
                    "add_beam_array",
                    "Add several beams at once: each group of six numbers gives one beam's two end nodes [x0,y0,z0,x1,y1,z1] (mm).",
                    Schema(
                        (CoordinatesKey, ArrayType, "Flat list of beam end coordinates in mm, six numbers per beam.", true),
                        (SectionKey, StringType, "Section name; leave empty to create one from depth/width.", false),
                        (DepthKey, NumberType, "Section depth in mm (default 500).", false),
                        (WidthKey, NumberType, "Section width in mm (default 300).", false),
                        (JustificationKey, StringType, "'top', 'bottom', 'middle'/'center' or empty for geometry centre.", false),
                        (LevelKey, StringType, LevelDescription, false),
                        (RoleKey, StringType, "Element role (optional, default Beam).", false)),
                    a => AddBeamArray(Current(), set, a)),
                new ChatTool(
                    "add_beam",
                    "Add a beam link element between two nodes (given as coordinates) of a rectangular section.",
                    Schema(
                        (X0Key, NumberType, "Start X (mm).", true),
                        (Y0Key, NumberType, "Start Y (mm).", true),
                        (Z0Key, NumberType, "Start Z (mm).", true),
                        (X1Key, NumberType, "End X (mm).", true),
                        (Y1Key, NumberType, "End Y (mm).", true),
                        (Z1Key, NumberType, "End Z (mm).", true),
                        (DepthKey, NumberType, "Section depth in mm (default 500).", false),
                        (WidthKey, NumberType, "Section width in mm (default 300).", false),
                        (JustificationKey, StringType, "'top', 'bottom', 'middle'/'center' or empty for geometry centre.", false),
                        (LevelKey, StringType, LevelDescription, false)),
                    a =>
                    {
                        // The section is named "Beam <depth>x<width>" from the depth and width
                        // arguments, defaulting to 500x300. An empty justification gives the
                        // geometry centre.
                        StructuralModel model = Current();
                        double depth = Num(a, DepthKey, 500);
                        double width = Num(a, WidthKey, 300);
                        model.AddBeam(Vec(a, X0Key, Y0Key, Z0Key), Vec(a, X1Key, Y1Key, Z1Key),
                            model.BeamSec(string.Format(BeamSectionFormat, depth, width), depth, width, null),
                            Str(a, LevelKey), BeamRole, ParseJustification(Str(a, JustificationKey)), BeamType.Beam);
                        set(model);
                        return "Beam added.";
                    }),
                new ChatTool(
                    "add_slab",
                    "Add a horizontal rectangular slab (Shell-KL) at an elevation.",
                    Schema(
                        (MinXKey, NumberType, "", true),
                        (MaxXKey, NumberType, "", true),
                        (MinYKey, NumberType, "", true),
                        (MaxYKey, NumberType, "", true),
                        (ZKey, NumberType, "Elevation (mm).", true),
                        (ThicknessKey, NumberType, "Slab thickness in mm (default 200).", false),
                        (LevelKey, StringType, LevelDescription, false)),
                    a =>
                    {
                        // Missing bounds and elevation fall back to 0, so without maxX and maxY
                        // all four corners collapse onto one point.
                        StructuralModel model = Current();
                        double thickness = Num(a, ThicknessKey, 200);
                        double z = Num(a, ZKey, 0);
                        double minX = Num(a, MinXKey, 0);
                        double maxX = Num(a, MaxXKey, 0);
                        double minY = Num(a, MinYKey, 0);
                        double maxY = Num(a, MaxYKey, 0);
                        // Corners run (minX,minY) → (maxX,minY) → (maxX,maxY) → (minX,maxY), which
                        // goes around the rectangle's perimeter in plan.
                        model.AddShell(new[]
                            {
                                new Vector3(minX, minY, z), new Vector3(maxX, minY, z),
                                new Vector3(maxX, maxY, z), new Vector3(minX, maxY, z)
                            },
                            model.ShellSec(string.Format("Slab {0}", thickness), thickness, ShellType.ShellKL, null),
                            Str(a, LevelKey), SlabRole);
                        set(model);
                        return "Slab added.";
                    }),
                new ChatTool(
                    "add_wall",
                    "Add a vertical wall (Shell-KL) between two plan points and two elevations.",
                    Schema(
                        (X0Key, NumberType, "", true),
                        (Y0Key, NumberType, "", true),
                        (X1Key, NumberType, "", true),
                        (Y1Key, NumberType, "", true),
                        (BottomZKey, NumberType, "", true),
                        (TopZKey, NumberType, "", true),
                        (ThicknessKey, NumberType, "Wall thickness in mm (default 250).", false),
                        (LevelKey, StringType, LevelDescription, false)),
                    a =>
                    {
                        // Builds a vertical quad shell from the plan segment (x0,y0)–(x1,y1)
                        // between the bottom and top elevations. Missing values fall back to 0,
                        // and the thickness defaults to 250 mm.
                        StructuralModel model = Current();
                        double thickness = Num(a, ThicknessKey, 250);
                        double x0 = Num(a, X0Key, 0);
                        double y0 = Num(a, Y0Key, 0);
                        double x1 = Num(a, X1Key, 0);
                        double y1 = Num(a, Y1Key, 0);
                        double bottom = Num(a, BottomZKey, 0);
                        double top = Num(a, TopZKey, 0);
                        // Corner order is bottom start, bottom end, top end, top start, which goes
                        // around the wall's perimeter.
                        model.AddShell(new[]
                            {
                                new Vector3(x0, y0, bottom), new Vector3(x1, y1, bottom),
                                new Vector3(x1, y1, top), new Vector3(x0, y0, top)
                            },
                            model.ShellSec(string.Format("Wall {0}", thickness), thickness, ShellType.ShellKL, null),
                            Str(a, LevelKey), WallRole);
                        set(model);
                        return "Wall added.";
                    }),
                new ChatTool(
                    "add_cladding",
                    "Add cladding shells over the model's frame.",
                    Schema(
                        (KindKey, StringType, "Which faces to clad (optional).", false),
                        (ThicknessKey, NumberType, "Cladding thickness in mm (default 150).", false)),
                    a => AddCladding(Current(), set, Str(a, KindKey), Num(a, ThicknessKey, 150))),
                new ChatTool(
                    "add_support_array",
                    "Add supports at several coordinates at once: each group of three numbers gives one support (x,y,z in mm).",
                    Schema(
                        (CoordinatesKey, ArrayType, "Flat list of support coordinates in mm, three numbers per support.", true),
                        (TypeKey, StringType, "'fixed' (default) or 'pinned'.", false)),
                    a => AddSupportArray(Current(), set, a)),
                new ChatTool(
                    "add_support",
                    "Add a support (restraints) at a location (given as coordinates) set to fixed or pinned.",
                    Schema(
                        (XKey, NumberType, "", true),
                        (YKey, NumberType, "", true),
                        (ZKey, NumberType, "", true),
                        (TypeKey, StringType, "'fixed' (default) or 'pinned'.", false)),
                    a =>
                    {
                        // The support is fixed unless type equals "pinned", compared ignoring
                        // case, so an unknown value also gives a fixed support.
                        StructuralModel model = Current();
                        model.AddSupportAt(Vec(a, XKey, YKey, ZKey), !string.Equals(Str(a, TypeKey), PinnedValue, StringComparison.OrdinalIgnoreCase));
                        set(model);
                        return "Support added.";
                    }),
                new ChatTool(
                    "add_point_load",
                    "Add a nodal point load (forces and moments) to a node near a location (given as coordinates).",
                    Schema(
                        (XKey, NumberType, "", true),
                        (YKey, NumberType, "", true),
                        (ZKey, NumberType, "", true),
                        (FxKey, NumberType, "Force X.", false),
                        (FyKey, NumberType, "Force Y.", false),
                        (FzKey, NumberType, "Force Z.", false),
                        (MxKey, NumberType, "Moment about X.", false),
                        (MyKey, NumberType, "Moment about Y.", false),
                        (MzKey, NumberType, "Moment about Z.", false)),
                    a =>
                    {
                        // Force and moment components that are not given are zero, so a call with
                        // only fz applies a pure vertical force at the node near the location.
                        StructuralModel model = Current();
                        model.AddPointLoad(Vec(a, XKey, YKey, ZKey),
                            new Vector3(Num(a, FxKey, 0), Num(a, FyKey, 0), Num(a, FzKey, 0)),
                            new Vector3(Num(a, MxKey, 0), Num(a, MyKey, 0), Num(a, MzKey, 0)));
                        set(model);
                        return "Point load added.";
                    }),
                new ChatTool(
                    "add_line_load",
                    "Add a uniform global-frame distributed load (N/m) to every link element matching the filter (empty filter = all link elements).",
                    Schema(FilterFields(false,
                        (FxKey, NumberType, "Load X (N/m).", false),
                        (FyKey, NumberType, "Load Y (N/m).", false),
                        (FzKey, NumberType, "Load Z (N/m).", false),
                        (LoadCaseKey, StringType, "Load case name (optional).", false),
                        (NatureKey, StringType, "Load nature, e.g. dead, live, wind, snow (optional).", false))),
                    a =>
                    {
                        // Adds the load straight to each matching line element's Loads list. The
                        // filter has no elementKind field here, because only line elements are
                        // searched.
                        StructuralModel model = Current();
                        var load = new Vector3(Num(a, FxKey, 0), Num(a, FyKey, 0), Num(a, FzKey, 0));
                        // One LoadCase object is built per call and shared by every load added in
                        // that call. Its name comes from MakeLoadCase.
                        LoadCase loadCase = MakeLoadCase(Str(a, LoadCaseKey), Str(a, NatureKey));
                        ElementFilter filter = ElementFilter.From(a);
                        int count = 0;
                        foreach (Element element in model.LineElements.Where(filter.Matches))
                        {
                            element.Loads.Add(new LineLoad(loadCase, load, LoadAxes.Global));
                            count++;
                        }
                        // When no element matches, nothing is added and set is not called, so the
                        // model is not republished.
                        if (count == 0) return "No link elements match the filter.";
                        set(model);
                        return string.Format("Added line load {0} of case {1} to {2} elements.", load, loadCase.Name, count);
                    }),
                new ChatTool(
                    "add_area_load",
                    "Add a uniform global-frame area load (N/m2) to every area element matching the filter (empty filter = all area elements).",
                    Schema(FilterFields(false,
                        (FxKey, NumberType, "Load X (N/m2).", false),
                        (FyKey, NumberType, "Load Y (N/m2).", false),
                        (FzKey, NumberType, "Load Z (N/m2).", false),
                        (LoadCaseKey, StringType, "Load case name (optional).", false),
                        (NatureKey, StringType, "Load nature, e.g. dead, live, wind, snow (optional).", false))),
                    a =>
                    {
                        // Same flow as the line load, but over area elements, adding an
                        // AreaVectorLoad with the same shared load case.
                        StructuralModel model = Current();
                        var load = new Vector3(Num(a, FxKey, 0), Num(a, FyKey, 0), Num(a, FzKey, 0));
                        LoadCase loadCase = MakeLoadCase(Str(a, LoadCaseKey), Str(a, NatureKey));
                        ElementFilter filter = ElementFilter.From(a);
                        int count = 0;
                        foreach (Element element in model.AreaElements.Where(filter.Matches))
                        {
                            element.Loads.Add(new AreaVectorLoad(loadCase, load));
                            count++;
                        }
                        if (count == 0) return "No area elements match the filter.";
                        set(model);
                        return string.Format("Added area load {0} of case {1} to {2} elements.", load, loadCase.Name, count);
                    }),
                new ChatTool(
                    "add_material",
                    "Add a material with mass density and optional Elastic Modulus and Poisson's ratio.",
                    Schema(
                        (NameKey, StringType, "", true),
                        (TypeKey, StringType, "Material type: concrete, steel, timber, aluminium, masonry or other.", false),
                        (ElasticModulusKey, NumberType, "Young's modulus (default 30000).", false),
                        (PoissonRatioKey, NumberType, "Poisson's ratio (default 0.2).", false),
                        (DensityKey, NumberType, "Mass density (default 2500).", false)),
                    a =>
                    {
                        // Defaults are 30000 for Young's modulus, 0.2 for Poisson's ratio and 2500
                        // for density. An unknown or missing type becomes MaterialType.Other.
                        StructuralModel model = Current();
                        model.AddMaterial(Str(a, NameKey), ParseMaterialType(Str(a, TypeKey)), Num(a, ElasticModulusKey, 30000),
                            Num(a, PoissonRatioKey, 0.2), Num(a, DensityKey, 2500));
                        set(model);
                        return "Added material " + Str(a, NameKey) + ".";
                    }),
                new ChatTool(
                    "add_beam_section",
                    "Add a rectangular beam section of a given depth and width with the specified material.",
                    Schema(
                        (NameKey, StringType, "", true),
                        (DepthKey, NumberType, "Section depth in mm.", true),
                        (WidthKey, NumberType, "Section width in mm.", true),
                        (MaterialKey, StringType, "Material name (optional).", false)),
                    a =>
                    {
                        StructuralModel model = Current();
                        // A missing depth or width falls back to 300 even though the schema marks
                        // them as required.
                        model.BeamSec(Str(a, NameKey), Num(a, DepthKey, 300), Num(a, WidthKey, 300), Str(a, MaterialKey));
                        set(model);
                        return "Added beam section " + Str(a, NameKey) + ".";
                    }),
                new ChatTool(
                    "add_shell_section",
                    "Add a thin-shell section of a given thickness with the specified material.",
                    Schema(
                        (NameKey, StringType, "", true),
                        (ThicknessKey, NumberType, "Shell thickness in mm.", true),
                        (MaterialKey, StringType, "Material name (optional).", false)),
                    a =>
                    {
                        StructuralModel model = Current();
                        // A missing thickness falls back to 200. The shell type is always
                        // Shell-KL.
                        model.ShellSec(Str(a, NameKey), Num(a, ThicknessKey, 200), ShellType.ShellKL, Str(a, MaterialKey));
                        set(model);
                        return "Added shell section " + Str(a, NameKey) + ".";
                    }),
                new ChatTool(
                    "update_material",
                    "Update an existing material — rename it, change its type, or set its Young's modulus, Poisson's ratio or mass density (those left empty are not changed).",
                    Schema(
                        (NameKey, StringType, "Name of the material to update.", true),
                        (NewNameKey, StringType, "New name (optional).", false),
                        (TypeKey, StringType, "New material type (optional).", false),
                        (ElasticModulusKey, NumberType, "Young's modulus.", false),
                        (PoissonRatioKey, NumberType, "Poisson's ratio.", false),
                        (DensityKey, NumberType, "Mass density.", false)),
                    a =>
                    {
                        StructuralModel model = Current();
                        // A blank type becomes null rather than Other, so an existing material's
                        // type stays as it was.
                        MaterialType? type = !string.IsNullOrWhiteSpace(Str(a, TypeKey))
                            ? ParseMaterialType(Str(a, TypeKey))
                            : (MaterialType?)null;
                        // NumOrNull gives null for missing numbers, which keeps "not given" apart
                        // from an explicit 0.
                        string result = model.UpdateMaterial(Str(a, NameKey), Str(a, NewNameKey), type,
                            NumOrNull(a, ElasticModulusKey), NumOrNull(a, PoissonRatioKey), NumOrNull(a, DensityKey));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "delete_material",
                    "Delete a material by name (undoable). A material currently assigned to an element cannot be deleted.",
                    Schema((NameKey, StringType, "Name of the material to delete.", true)),
                    a =>
                    {
                        StructuralModel model = Current();
                        string result = model.DeleteMaterial(Str(a, NameKey));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "update_section",
                    "Update an existing beam or shell section — rename it, change its material, its thickness (shell) or its depth/width (beam); those left empty are not changed.",
                    Schema(
                        (NameKey, StringType, "Name of the section to update.", true),
                        (NewNameKey, StringType, "New name (optional).", false),
                        (MaterialKey, StringType, "New material name (optional).", false),
                        (DepthKey, NumberType, "New beam depth in mm.", false),
                        (WidthKey, NumberType, "New beam width in mm.", false),
                        (ThicknessKey, NumberType, "New shell thickness in mm.", false)),
                    a =>
                    {
                        StructuralModel model = Current();
                        // UpdateSection takes thickness before depth and width, an order that
                        // differs from the schema's listing.
                        string result = model.UpdateSection(Str(a, NameKey), Str(a, NewNameKey), Str(a, MaterialKey),
                            NumOrNull(a, ThicknessKey), NumOrNull(a, DepthKey), NumOrNull(a, WidthKey));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "delete_section",
                    "Delete a cross-section by name (undoable). A section used by any element cannot be deleted — reassign or delete those elements first.",
                    Schema((NameKey, StringType, "Name of the section to delete.", true)),
                    a =>
                    {
                        StructuralModel model = Current();
                        string result = model.DeleteSection(Str(a, NameKey));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "remove_supports",
                    "Remove the support(s) at a location (given as coordinates) if provided, otherwise all.",
                    Schema(
                        (XKey, NumberType, "Location X (mm); leave out x, y and z to remove all supports.", false),
                        (YKey, NumberType, "", false),
                        (ZKey, NumberType, "", false),
                        (ToleranceKey, NumberType, "Search tolerance in mm (default 0.5).", false)),
                    a =>
                    {
                        StructuralModel model = Current();
                        // Any one of x, y or z switches to a located removal, with the others
                        // defaulting to 0. Giving only x = 5000 searches at (5000, 0, 0). With no
                        // coordinate at all, the location is null.
                        bool hasLocation = a != null && (a.ContainsKey(XKey) || a.ContainsKey(YKey) || a.ContainsKey(ZKey));
                        Vector3? location = hasLocation ? Vec(a, XKey, YKey, ZKey) : (Vector3?)null;
                        string result = model.RemoveSupports(location, Num(a, ToleranceKey, 0.5));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "move_node",
                    "Move a node to new coordinates; shell-element corners follow (if a quad goes non-planar it is flagged).",
                    Schema(
                        (XKey, NumberType, "Current node X (mm).", true),
                        (YKey, NumberType, "", true),
                        (ZKey, NumberType, "", true),
                        (NewXKey, NumberType, "New node X (mm).", true),
                        (NewYKey, NumberType, "", true),
                        (NewZKey, NumberType, "", true),
                        (ToleranceKey, NumberType, "Search tolerance in mm (default 0.5).", false)),
                    a =>
                    {
                        StructuralModel model = Current();
                        // The node is looked up at (x, y, z) within the tolerance, default 0.5 mm,
                        // and moved to (newX, newY, newZ).
                        string result = model.MoveNode(Vec(a, XKey, YKey, ZKey), Vec(a, NewXKey, NewYKey, NewZKey), Num(a, ToleranceKey, 0.5));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "tag_elements",
                    "Rename and/or regroup, tag or re-level the elements matching the filter (empty filter = all elements). Fields left empty are not changed.",
                    Schema(WithFilter(
                        (SetNameKey, StringType, "New element name (optional).", false),
                        (SetGroupKey, StringType, "New group (optional).", false),
                        (SetTagKey, StringType, "New tag (optional).", false),
                        (SetLevelKey, StringType, "New level (optional).", false))),
                    a =>
                    {
                        StructuralModel model = Current();
                        // setTag takes priority over setGroup, and both go into the same
                        // parameter. When both are given, the group value is not used.
                        string result = model.TagElements(ElementFilter.From(a), Str(a, SetLevelKey), Str(a, SetTagKey) ?? Str(a, SetGroupKey), null, Str(a, SetNameKey));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "rename_model",
                    "Rename the model.",
                    Schema((NameKey, StringType, "New model name.", true)),
                    a =>
                    {
                        StructuralModel model = Current();
                        string oldName = model.Name;
                        // The old name is captured first so the reply can show both. A blank new
                        // name returns before anything changes.
                        if (string.IsNullOrWhiteSpace(Str(a, NameKey))) return "Give a new name.";
                        model.Name = Str(a, NameKey);
                        set(model);
                        return "Renamed the model from " + oldName + " to " + model.Name + ".";
                    }),
                new ChatTool(
                    "list_load_cases",
                    "List the model's load cases.",
                    Schema(),
                    _ => get()?.DescribeLoadCases() ?? NoModel()),
                new ChatTool(
                    "update_load_case",
                    "Update an existing load case — rename it or change its nature (those left empty are not changed).",
                    Schema(
                        (LoadCaseKey, StringType, "Name of the load case to update.", true),
                        (NewNameKey, StringType, "New name (optional).", false),
                        (NatureKey, StringType, "New load nature (optional).", false)),
                    a =>
                    {
                        StructuralModel model = Current();
                        // A blank nature becomes null through NatureOrNull, so the case keeps its
                        // current nature.
                        string result = model.UpdateLoadCase(Str(a, LoadCaseKey), Str(a, NewNameKey), NatureOrNull(a));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "remove_loads",
                    "Remove loads from the elements matching the filter (empty filter = all elements), optionally only of a kind, load case or nature.",
                    Schema(WithFilter(
                        (KindKey, StringType, "Load kind to remove (optional).", false),
                        (LoadCaseKey, StringType, "Load case name (optional).", false),
                        (NatureKey, StringType, "Load nature (optional).", false))),
                    a =>
                    {
                        StructuralModel model = Current();
                        // The kind, load case and nature arguments narrow which loads are removed.
                        // A blank nature is null rather than Other.
                        string result = model.RemoveLoads(ElementFilter.From(a), Str(a, KindKey), Str(a, LoadCaseKey), NatureOrNull(a));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "scale_elements",
                    "Scale the loads of the elements matching the filter by a factor, optionally only of a kind, load case or nature.",
                    Schema(WithFilter(
                        (FactorKey, NumberType, "Scale factor.", true),
                        (KindKey, StringType, "Load kind to scale (optional).", false),
                        (LoadCaseKey, StringType, "Load case name (optional).", false),
                        (NatureKey, StringType, "Load nature (optional).", false))),
                    a =>
                    {
                        StructuralModel model = Current();
                        // A missing factor reaches ScaleLoads as double.NaN rather than as a
                        // default number.
                        string result = model.ScaleLoads(ElementFilter.From(a), Num(a, FactorKey, double.NaN), Str(a, KindKey), Str(a, LoadCaseKey), NatureOrNull(a));
                        set(model);
                        return result;
                    }),
                new ChatTool(
                    "check_load_combinations",
                    "Verify the model's load cases against a code (ASCE 7 / EN 1990 / AS-NZS 1170 / NBCC), with the gravity/lateral/other breakdown.",
                    Schema(
                        (DesignCodeKey, StringType, "Design code, case-insensitive, e.g. 'asce7', 'eurocode', 'as/nzs', 'nbcc'. Unknown values use Eurocode.", false),
                        (DetailedKey, BooleanType, "True for a full per-category report; false (default) for a concise summary.", false)),
                    a => CheckLoadCombinations(get(), Str(a, DesignCodeKey),
                        a != null && a.TryGetValue(DetailedKey, out object detailed) && detailed is bool isDetailed && isDetailed)),
                new ChatTool(
                    "run_analysis",
                    "Run a linear static analysis (or form finding) and summarise the results.",
                    Schema(
                        (CaseKey, StringType, "Load case to solve (optional).", false),
                        (UnitsKey, NumberType, "Model length units per metre (default 1000).", false),
                        (FormFindingKey, BooleanType, "True to run form finding instead of linear analysis.", false)),
                    a =>
                    {
                        // Uses get, so no model is created just to analyse. Form finding and
                        // linear analysis share the load case and unit arguments.
                        StructuralModel model = get();
                        if (model == null) return NoModel();
                        // Form finding is chosen only when formFinding arrives as a real boolean
                        // true.
                        bool formFinding = a != null && a.TryGetValue(FormFindingKey, out object value) && value is bool flag && flag;
                        string loadCase = Str(a, CaseKey);
                        // The units argument is model units per metre, turned into a factor. 1000
                        // (millimetres) gives 1, and 1 (metres) gives 1000.
                        double units = 1000 / Num(a, UnitsKey, 1000);
                        if (!formFinding) return new LinearAnalysis().RunAndSummarise(model, loadCase, units);
                        return new FormFinding(null).RunAndSummarise(model, loadCase, units);
                    }),
                new ChatTool(
                    "find_optimum_sections",
                    "Analyse the model and resize its members to the lightest sufficient sections.",
                    Schema(
                        (CaseKey, StringType, "Load case to solve (optional).", false),
                        (MarginKey, NumberType, "Optimisation margin (default 0.1).", false),
                        (IterationsKey, NumberType, "Number of iterations (default 1).", false),
                        (StepsKey, NumberType, "Number of steps (default 1).", false),
                        (UnitsKey, NumberType, "Model length units per metre (default 1000).", false)),
                    a => OptimizeSections(get(), Str(a, CaseKey), 1000 / Num(a, UnitsKey, 1000), Num(a, MarginKey, 0.1),
                        (int)Num(a, IterationsKey, 1), (int)Num(a, StepsKey, 1))),
            };

            // The input-model tools exist only when the host can list connected models.
            if (getInputModels != null)
            {
                tools.Add(new ChatTool(
                    "list_input_models",
                    "List the models connected as inputs, numbered from 1.",
                    Schema(),
                    _ =>
                    {
                        IReadOnlyList<StructuralModel> models = getInputModels();
                        if (models == null || models.Count == 0) return "No input models are connected.";
                        // Lists one line per model, numbered from 1, matching the numbers
                        // compare_models accepts. Links are counted as the elements whose Type is
                        // ElementType.Link.
                        return string.Join("\n", models.Select((m, i) =>
                            string.Format("{0}. {1}: {2} nodes, {3} line elements, ", i + 1, m.Name, m.Nodes.Count, m.LineElements.Count())
                            + string.Format("{0} area elements, {1} links.", m.AreaElements.Count(), m.Elements.Count(e => e.Type == ElementType.Link))));
                    }));
                // Comparison also needs setSubModel, because its results are output as partial
                // models.
                if (setSubModel != null)
                {
                    tools.Add(new ChatTool(
                        "compare_models",
                        "Compare two input models' geometry (first against second) and output the parts found only in each.",
                        Schema(
                            (FirstKey, NumberType, "Number of the first model (default 1).", false),
                            (SecondKey, NumberType, "Number of the second model (default 2).", false),
                            (ToleranceKey, NumberType, "Matching tolerance in mm (default 0.01).", false)),
                        a =>
                        {
                            IReadOnlyList<StructuralModel> models = getInputModels();
                            if (models == null || models.Count < 2) return "Comparing needs at least two input models.";
                            // Numbers are 1-based and must be distinct and within range. With
                            // three inputs, first = 2 and second = 3 compare models[1] against
                            // models[2].
                            int first = (int)Num(a, FirstKey, 1);
                            int second = (int)Num(a, SecondKey, 2);
                            if (first < 1 || first > models.Count || second < 1 || second > models.Count || first == second)
                                return string.Format("Give two different model numbers between 1 and {0}.", models.Count);
                            double tolerance = Num(a, ToleranceKey, 0.01);
                            ModelComparison comparison = ModelComparer.Compare(models[first - 1], models[second - 1], tolerance);
                            // The part only in the first model is output before the part only in
                            // the second, so the host receives them in that order.
                            setSubModel(comparison.OnlyInFirst);
                            setSubModel(comparison.OnlyInSecond);
                            return comparison.Summary(models[first - 1].Name, models[second - 1].Name)
                                + " The parts only in model " + first.ToString() + " and only in model " + second.ToString() + " were output.";
                        }));
                }
            }

            // Export tools read the current model through get. None of them creates or changes a
            // model.
            tools.Add(new ChatTool("export_etabs", "Export the model as ETABS .e2k text; with a path it is written to that file.",
                Schema((PathKey, StringType, "File path to write (optional).", false)),
                a => ExportEtabs(get(), a)));
            tools.Add(new ChatTool("export_sap2000", "Export the model as SAP2000 .s2k text; with a path it is written to that file.",
                Schema((PathKey, StringType, "File path to write (optional).", false)),
                a => ExportSap2000(get(), a)));
            tools.Add(new ChatTool("export_ifc", "Export the model as IFC text; with a path it is written to that file.",
                Schema((PathKey, StringType, "File path to write (optional).", false)),
                a => ExportIfc(get(), a)));
            tools.Add(new ChatTool("export_strand7", "Export the model as Strand7 text; with a path it is written to that file.",
                Schema((PathKey, StringType, "File path to write (optional).", false)),
                a => ExportStrand7(get(), a)));
            // Import tools take only set, because they always replace the current model and never
            // read it.
            tools.Add(new ChatTool("import_etabs", "Replace the model with one imported from ETABS .e2k text or file.",
                Schema(
                    (TextKey, StringType, "The ETABS text (optional when a path is given).", false),
                    (PathKey, StringType, "File path to read (optional when text is given).", false)),
                a => ImportEtabs(set, a)));
            tools.Add(new ChatTool("import_sap2000", "Replace the model with one imported from SAP2000 .s2k text or file.",
                Schema(
                    (TextKey, StringType, "The SAP2000 text (optional when a path is given).", false),
                    (PathKey, StringType, "File path to read (optional when text is given).", false)),
                a => ImportSap2000(set, a)));
            tools.Add(new ChatTool("import_strand7", "Replace the model with one imported from Strand7 text or file.",
                Schema(
                    (TextKey, StringType, "The Strand7 text (optional when a path is given).", false),
                    (PathKey, StringType, "File path to read (optional when text is given).", false)),
                a => ImportStrand7(set, a)));
            tools.Add(new ChatTool("import_ifc", "Replace the model with one imported from IFC text or file.",
                Schema(
                    (TextKey, StringType, "The IFC text (optional when a path is given).", false),
                    (PathKey, StringType, "File path to read (optional when text is given).", false)),
                a => ImportIfc(set, a)));
            // Reads through get, so a null model returns the no-model message rather than saving
            // an empty model.
            tools.Add(new ChatTool("save_model_file", "Save the model as JSON; with a path it is written to that file, otherwise the JSON is returned.",
                Schema((PathKey, StringType, "File path to write (optional).", false)),
                a => SaveModel(get(), a)));
            // Replaces the current model. The text argument takes priority over the path, as in
            // the imports.
            tools.Add(new ChatTool("open_model", "Replace the model with one read from JSON text or a JSON file.",
                Schema(
                    (TextKey, StringType, "The model JSON (optional when a path is given).", false),
                    (PathKey, StringType, "File path to read (optional when text is given).", false)),
                a => OpenModel(set, a)));
            tools.Add(new ChatTool("describe_conventions", "Report the unit conventions used by the model tools.",
                Schema(),
                _ => Conventions()));
            // Renders the current model to a PNG image and returns it with a caption. Models
            // without nodes are refused before rendering.
            tools.Add(new ChatTool("render_model", "Render a picture of the model.",
                Schema((ViewKey, StringType, "View direction, e.g. 'iso' (default), 'top', 'front' or 'side'.", false)),
                a =>
                {
                    StructuralModel model = get();
                    if (model == null) return NoModel();
                    if (model.Nodes.Count == 0) return "The model has no nodes to render.";
                    // The view is trimmed and lower-cased, with "iso" when missing. ModelRenderer
                    // receives it unchanged.
                    string view = (Str(a, ViewKey) ?? "iso").Trim().ToLowerInvariant();
                    byte[] png;
                    try
                    {
                        // The image is always 760 × 560 pixels. A renderer exception becomes a
                        // text reply.
                        png = ModelRenderer.RenderPng(model, 760, 560, view);
                    }
                    catch (Exception ex)
                    {
                        return "Rendering failed: " + ex.Message;
                    }
                    (double sizeX, double sizeY, double sizeZ) = ModelRenderer.BoundingBox(model);
                    // The extent is the bounding-box size with no decimals, for example "Extent
                    // 12000 x 8000 x 3500.".
                    string caption = string.Format("{0} ({1} view): {2} nodes, {3} line elements, ", model.Name, view, model.Nodes.Count, model.LineElements.Count())
                        + string.Format("{0} area elements, {1} supports. ", model.AreaElements.Count(), model.Supports.Count)
                        + string.Format("Extent {0:0} x {1:0} x {2:0}.", sizeX, sizeY, sizeZ);
                    // The PNG bytes are Base64-encoded and wrapped with their MIME type and
                    // caption by ChatImageResult.Encode.
                    return ChatImageResult.Encode("image/png", Convert.ToBase64String(png), caption);
                }));
            // The run_grasshopper tool exists only when the host supplies a callback. It only
            // refuses when there is no model.
            if (requestGrasshopper != null)
            {
                tools.Add(new ChatTool("run_grasshopper", "Queue the current model for a Grasshopper run.",
                    Schema(),
                    _ =>
                    {
                        if (get() == null) return "There is no model to send to Grasshopper.";
                        requestGrasshopper();
                        return "The model was queued for a Grasshopper run.";
                    }));
            }
            // Switching to the bake step calls the host callback. The reply says nothing about
            // what the host does next.
            if (requestBakeSetup != null)
            {
                tools.Add(new ChatTool("open_bake_setup", "Switch to the Baking Setup step to review materials, sections and loads.",
                    Schema(),
                    _ =>
                    {
                        if (get() == null) return "There is no model to set up for baking.";
                        requestBakeSetup();
                        return "Switched to the Baking Setup step.";
                    }));
            }
            // Extraction uses ElementFilter.From like the other filtered tools. The report is
            // returned even when no sub-model was produced, and setSubModel is then not called.
            if (setSubModel != null)
            {
                tools.Add(new ChatTool("extract_sub_model", "Output the elements matching the filter as a separate model.",
                    Schema(WithFilter()),
                    a =>
                    {
                        StructuralModel model = get();
                        if (model == null) return NoModel();
                        StructuralModel subModel = model.ExtractSubModel(ElementFilter.From(a), out string report);
                        if (subModel != null) setSubModel(subModel);
                        return report;
                    }));
            }
            return tools;
        }

        /// <summary>
        /// Builds a JSON-Schema-shaped object from (name, type, description, required) tuples.
        /// Schema((NameKey, StringType, "", true)) gives { type: "object", properties: { name: {
        /// type: "string", description: "" } }, required: ["name"] }.
        /// </summary>
        private static Dictionary<string, object> Schema(params (string Name, string Type, string Description, bool Required)[] fields)
        {
            var properties = new Dictionary<string, object>();
            var required = new List<object>();
            foreach ((string Name, string Type, string Description, bool Required) field in fields)
            {
                var property = new Dictionary<string, object> { ["type"] = field.Type, ["description"] = field.Description };
                // Array fields always get numeric items, since every array argument here is a list
                // of numbers.
                if (field.Type == ArrayType)
                    property["items"] = new Dictionary<string, object> { ["type"] = NumberType };
                properties[field.Name] = property;
                if (field.Required) required.Add(field.Name);
            }
            var schema = new Dictionary<string, object> { ["type"] = "object", ["properties"] = properties };
            // The "required" entry is left out entirely when no field is required, rather than
            // written as an empty list.
            if (required.Count > 0) schema["required"] = required;
            return schema;
        }

        /// <summary>
        /// Returns the value only when it is a string. A missing key, a null dictionary or a value
        /// of another type, such as a number, gives null.
        /// </summary>
        private static string Str(Dictionary<string, object> args, string key)
        {
            if (args == null || !args.TryGetValue(key, out object value)) return null;
            return value as string;
        }

        /// <summary>
        /// Only a boxed double counts. A missing key, a string or a boxed integer all give the
        /// fallback, so argument decoding has to produce doubles for numbers.
        /// </summary>
        private static double Num(Dictionary<string, object> args, string key, double fallback)
        {
            if (args != null && args.TryGetValue(key, out object value) && value is double number) return number;
            return fallback;
        }

        /// <summary>
        /// Same test as Num, but it reports "not given" as null so update tools can leave fields
        /// unchanged.
        /// </summary>
        private static double? NumOrNull(Dictionary<string, object> args, string key)
        {
            if (args != null && args.TryGetValue(key, out object value) && value is double number) return number;
            return null;
        }

        /// <summary>
        /// Builds a point from three keys, with each missing coordinate set to 0.
        /// </summary>
        private static Vector3 Vec(Dictionary<string, object> args, string xKey, string yKey, string zKey) =>
            new Vector3(Num(args, xKey, 0), Num(args, yKey, 0), Num(args, zKey, 0));

        /// <summary>
        /// Filter fields including the element-kind field, with any extra tool-specific fields
        /// placed first.
        /// </summary>
        private static (string Name, string Type, string Description, bool Required)[] WithFilter(
            params (string Name, string Type, string Description, bool Required)[] extra) =>
            FilterFields(true, extra);

        /// <summary>
        /// Returns the shared element-filter parameters for a schema, after the extra fields. The
        /// line- and area-load tools pass includeKind false, because they choose the element kind
        /// themselves.
        /// </summary>
        private static (string Name, string Type, string Description, bool Required)[] FilterFields(bool includeKind,
            params (string Name, string Type, string Description, bool Required)[] extra)
        {
            var fields = new List<(string Name, string Type, string Description, bool Required)>
            {
                (LevelKey, StringType, "Filter: storey level name.", false),
                (SectionKey, StringType, "Filter: section name.", false),
                (MaterialKey, StringType, "Filter: material name.", false),
                (GroupKey, StringType, "Filter: group name.", false),
                (ElementNameKey, StringType, "Filter: element name.", false),
                (TagKey, StringType, "Filter: tag.", false)
            };
            // elementKind is inserted at index 1, just after level, so the filter order is level,
            // elementKind, section, material, group, elementName, tag.
            if (includeKind)
                fields.Insert(1, (ElementKindKey, StringType, "Filter: element kind, 'link' or 'area'.", false));
            // Extra fields come first, so a tool's own required parameters lead the property list.
            return extra.Concat(fields).ToArray();
        }

        /// <summary>
        /// A blank or missing nature gives null. Any other text is parsed, and unknown words become
        /// LoadNature.Other.
        /// </summary>
        private static LoadNature? NatureOrNull(Dictionary<string, object> args) =>
            !string.IsNullOrWhiteSpace(Str(args, NatureKey)) ? ParseLoadNature(Str(args, NatureKey)) : (LoadNature?)null;

        /// <summary>
        /// Builds a linear-static load case. A blank name takes the nature's enum name, so "snow"
        /// gives "Snow". When the nature parses to Other, the name is "Load".
        /// </summary>
        private static LoadCase MakeLoadCase(string name, string natureText)
        {
            LoadNature nature = ParseLoadNature(natureText);
            return new LoadCase(string.IsNullOrWhiteSpace(name) ? (nature != LoadNature.Other ? nature.ToString() : "Load") : name,
                nature, LoadCaseType.LinearStatic, 0, "");
        }

        /// <summary>
        /// Maps free text, trimmed and lower-cased, to a LoadNature. Several spellings share a
        /// nature, for example "imposed" and "variable" both map to Live. Empty or unrecognised
        /// text maps to Other.
        /// </summary>
        private static LoadNature ParseLoadNature(string text)
        {
            switch ((text ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "dead":
                case "permanent":
                case "self-weight":
                case "selfweight":
                    return LoadNature.Dead;
                case "superdead":
                case "super dead":
                case "sdl":
                case "superimposed dead":
                    return LoadNature.SuperimposedDead;
                case "live":
                case "imposed":
                case "variable":
                    return LoadNature.Live;
                case "roof live":
                case "live roof":
                case "liveroof":
                    return LoadNature.LiveRoof;
                case "reducible":
                case "live reducible":
                case "reducible live":
                    return LoadNature.LiveReducible;
                case "wind":
                    return LoadNature.Wind;
                case "snow":
                    return LoadNature.Snow;
                case "rain":
                    return LoadNature.Rain;
                case "ice":
                    return LoadNature.Ice;
                case "soil":
                case "earth pressure":
                case "earth":
                    return LoadNature.Soil;
                case "hydrostatic":
                case "water pressure":
                case "water":
                    return LoadNature.Hydrostatic;
                case "earthquake":
                case "seismic":
                case "quake":
                    return LoadNature.Seismic;
                case "temperature":
                case "thermal":
                    return LoadNature.Thermal;
                case "prestress":
                case "prestressed":
                case "pretensioned":
                case "post-tension":
                    return LoadNature.Prestress;
                case "notional":
                    return LoadNature.Notional;
                case "construction":
                    return LoadNature.Construction;
                default:
                    return LoadNature.Other;
            }
        }

        /// <summary>
        /// Maps trimmed, lower-cased text to a MaterialType. Both spellings of aluminium are
        /// accepted, and "wood" counts as timber. Anything else is Other.
        /// </summary>
        private static MaterialType ParseMaterialType(string text)
        {
            switch ((text ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "concrete":
                    return MaterialType.Concrete;
                case "steel":
                    return MaterialType.Steel;
                case "timber":
                case "wood":
                    return MaterialType.Timber;
                case "aluminum":
                case "aluminium":
                    return MaterialType.Aluminium;
                case "masonry":
                    return MaterialType.Masonry;
                default:
                    return MaterialType.Other;
            }
        }

        /// <summary>
        /// "top", "bottom" and "middle"/"center"/"centre" select the matching justification. Empty
        /// or unrecognised text gives GeometryCenter.
        /// </summary>
        private static BeamJustification ParseJustification(string text)
        {
            string value = (text ?? string.Empty).Trim().ToLowerInvariant();
            if (value == "top") return BeamJustification.TopCenter;
            if (value == "bottom") return BeamJustification.BottomCenter;
            if (value == "middle" || value == "center" || value == "centre") return BeamJustification.MiddleCenter;
            return BeamJustification.GeometryCenter;
        }

        /// <summary>
        /// Array arguments must arrive as List&lt;object&gt;. Entries that are not boxed doubles
        /// are dropped, and any other value shape gives an empty list, which callers reject as "no
        /// coordinates".
        /// </summary>
        private static List<double> Numbers(Dictionary<string, object> args, string key)
        {
            if (args != null && args.TryGetValue(key, out object value) && value is List<object> list)
                return list.OfType<double>().ToList();
            return new List<double>();
        }

        private static string NoModel() => "No model is loaded.";

        /// <summary>
        /// Solves one load case with linear analysis, then lets SectionOptimizer resize members
        /// from that result. It returns the optimiser's report lines. An analysis exception becomes
        /// a message before any optimisation runs.
        /// </summary>
        private static string OptimizeSections(StructuralModel model, string loadCase, double units, double margin, int iterations, int steps)
        {
            if (model == null) return NoModel();
            // A units factor that is not positive falls back to 1000.
            var solverUnits = new SolverUnits(units > 0 ? units : 1000);
            // A blank load case becomes null before it is passed to SolveCase.
            loadCase = string.IsNullOrWhiteSpace(loadCase) ? null : loadCase.Trim();
            AnalysisResult result;
            try
            {
                result = new LinearAnalysis().SolveCase(model, solverUnits, loadCase, 1);
            }
            catch (Exception ex)
            {
                return "Analysis failed: " + ex.Message;
            }
            SectionOptimization optimization = SectionOptimizer.Optimize(model, result, null, margin,
                Math.Max(1, iterations), Math.Max(1, steps), null, 0.7, null);
            // When the optimiser made choices its report stands alone. Otherwise a "No section
            // changes" line is put before it.
            if (optimization.Choices.Count != 0) return string.Join("\n", optimization.Report);
            return "No section changes were found.\n" + string.Join("\n", optimization.Report);
        }

        /// <summary>
        /// Merges nodes within the tolerance with StructuralModel.NodeMerger and publishes the
        /// model it returns through set. The reply gives the node counts before and after and any
        /// elements removed as collapsed.
        /// </summary>
        private static string MergeNodes(StructuralModel model, Action<StructuralModel> set, double tolerance, string modeText)
        {
            string mode = (modeText ?? "average").Trim().ToLowerInvariant();
            // "average" is the default. "dominant" is matched exactly, and every other mode,
            // "first" included, selects First.
            PointCullMode cullMode = mode == "average" ? PointCullMode.Average
                : mode == "dominant" ? PointCullMode.Dominant
                : PointCullMode.First;
            int before = model.Nodes.Count;
            StructuralModel merged = StructuralModel.NodeMerger.Merge(model, tolerance, out int removed, out int collapsed, cullMode);
            // When nothing merged, set is not called and the model stays as it was.
            if (removed == 0) return "No nodes were close enough to merge.";
            set(merged);
            return string.Format("Merged {0} nodes: {1} -> {2} ({3}).", removed, before, before - removed, cullMode)
                + (collapsed > 0 ? string.Format(" {0} collapsed elements were removed.", collapsed) : "");
        }

        /// <summary>
        /// An empty level list is refused. Otherwise the reply reports the count of moved nodes
        /// that SnapNodesToLevels returns, with the tolerance used.
        /// </summary>
        private static string SnapToLevels(StructuralModel model, List<double> levels, double tolerance)
        {
            if (levels.Count == 0) return "Give at least one level elevation.";
            int moved = model.SnapNodesToLevels(levels, tolerance);
            return string.Format("Snapped {0} nodes to the levels (tolerance {1} mm).", moved, tolerance);
        }

        /// <summary>
        /// Returns the LoadCaseChecker report for the parsed code. A null model gives the no-model
        /// message.
        /// </summary>
        private static string CheckLoadCombinations(StructuralModel model, string code, bool detailed)
        {
            if (model == null) return NoModel();
            return LoadCaseChecker.Check(model, ParseDesignCode(code), detailed);
        }

        /// <summary>
        /// Recognises several aliases for ASCE 7, NBCC and AS/NZS 1170. Everything else, including
        /// "eurocode", "en1990" and empty text, falls to Eurocode.
        /// </summary>
        private static DesignCode ParseDesignCode(string text)
        {
            switch ((text ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "asce":
                case "asce7":
                case "asce-7":
                case "ibc":
                case "usa":
                case "sei":
                case "us":
                    return DesignCode.Asce7;
                case "nbcc":
                case "canada":
                    return DesignCode.Nbcc;
                case "1170":
                case "asnzs":
                case "as/nzs":
                case "as-nzs":
                case "nz":
                case "australia":
                    return DesignCode.AsNzs1170;
                default:
                    return DesignCode.Eurocode;
            }
        }

        /// <summary>
        /// Rounds the counts, keeps each at least 1, and passes dimensions and flags to
        /// GenerateBuilding. Storey height and bay widths default to 3 and 6 as written in the
        /// schema.
        /// </summary>
        private static string GenerateBuilding(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            // Counts are rounded before clamping, so 2.6 storeys gives 3, and 0 or a negative
            // value gives 1.
            int storeys = Math.Max(1, (int)Math.Round(Num(args, StoreysKey, 1)));
            double storeyHeight = Num(args, StoreyHeightKey, 3);
            int baysX = Math.Max(1, (int)Math.Round(Num(args, BaysXKey, 3)));
            int baysY = Math.Max(1, (int)Math.Round(Num(args, BaysYKey, 3)));
            double bayWidthX = Num(args, BayWidthXKey, 6);
            double bayWidthY = Num(args, BayWidthYKey, 6);
            // Slabs are kept unless slabs is "false", and bracing is kept unless bracing is
            // "none", both compared ignoring case.
            bool slabs = !string.Equals(Str(args, SlabsKey), FalseValue, StringComparison.OrdinalIgnoreCase);
            bool bracing = !string.Equals(Str(args, BracingKey), NoneValue, StringComparison.OrdinalIgnoreCase);
            string result = model.GenerateBuilding(storeys, storeyHeight, baysX, baysY, bayWidthX, bayWidthY, slabs, true, bracing);
            set(model);
            return result;
        }

        /// <summary>
        /// Adds one beam per group of six coordinates, all with one section, justification, level
        /// and role. It reports how many were added by comparing line-element counts before and
        /// after.
        /// </summary>
        private static string AddBeamArray(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            List<double> values = Numbers(args, CoordinatesKey);
            if (values.Count == 0) return "Give the beam coordinates.";
            // A list that does not split into whole beams is rejected before any beam is added.
            // For example, 14 numbers give this message.
            if (values.Count % 6 != 0)
                return string.Format("The coordinate count {0} is not a multiple of six.", values.Count);

            double depth = Num(args, DepthKey, 500);
            double width = Num(args, WidthKey, 300);
            string sectionName = Str(args, SectionKey);
            // The section material is always null here. Without a name the section is "Beam
            // <depth>x<width>", defaulting to "Beam 500x300".
            BeamSectionProperty section = model.BeamSec(
                string.IsNullOrWhiteSpace(sectionName) ? string.Format(BeamSectionFormat, depth, width) : sectionName, depth, width, null);
            BeamJustification justification = ParseJustification(Str(args, JustificationKey));
            string level = Str(args, LevelKey);
            string role = string.IsNullOrWhiteSpace(Str(args, RoleKey)) ? BeamRole : Str(args, RoleKey);
            // Counting line elements before and after shows how many AddBeam calls actually added
            // an element.
            int before = model.LineElements.Count();
            for (int i = 0; i + 5 < values.Count; i += 6)
            {
                model.AddBeam(new Vector3(values[i], values[i + 1], values[i + 2]), new Vector3(values[i + 3], values[i + 4], values[i + 5]),
                    section, level, role, justification, BeamType.Beam);
            }
            set(model);
            int added = model.LineElements.Count() - before;
            int requested = values.Count / 6;
            // When fewer beams appear than groups were given, the reply states the shortfall. For
            // example, 4 groups with 3 added reports 1 not added.
            if (added != requested)
                return string.Format("Added {0} beams of section {1}; {2} were not added.", added, section.Name, requested - added);
            return string.Format("Added {0} beams of section {1}.", added, section.Name);
        }

        /// <summary>
        /// Adds one support per coordinate triple, all fixed or all pinned. The reply reports the
        /// change in the support count, which can be smaller than the number of triples.
        /// </summary>
        private static string AddSupportArray(StructuralModel model, Action<StructuralModel> set, Dictionary<string, object> args)
        {
            List<double> values = Numbers(args, CoordinatesKey);
            if (values.Count == 0) return "Give the support coordinates.";
            if (values.Count % 3 != 0)
                return string.Format("The coordinate count {0} is not a multiple of three.", values.Count);

            // Supports are pinned only for "pinned", compared ignoring case, and any other value
            // gives fixed, matching the single-support tool.
            bool isFixed = !string.Equals(Str(args, TypeKey), PinnedValue, StringComparison.OrdinalIgnoreCase);
            int before = model.Supports.Count();
            for (int i = 0; i + 2 < values.Count; i += 3)
                model.AddSupportAt(new Vector3(values[i], values[i + 1], values[i + 2]), isFixed);
            set(model);
            int added = model.Supports.Count() - before;
            return string.Format("Added {0} {1} supports.", added, isFixed ? FixedValue : PinnedValue);
        }

        /// <summary>
        /// Passes kind and thickness to AddCladding and publishes the model. A null model returns
        /// the no-model message, although the tool always passes Current's model.
        /// </summary>
        private static string AddCladding(StructuralModel model, Action<StructuralModel> set, string kind, double thickness)
        {
            if (model == null) return NoModel();
            string result = model.AddCladding(kind, thickness);
            set(model);
            return result;
        }
    }
}
