/*
 * Colours each beam element of an analysed structural model by its governing design utilisation,
 * previews it in the Rhino viewport, and outputs per-member ids, utilisations, governing checks
 * and failing ids. SolveInstance reads the analysis results and options, asks BeamDesignReport for
 * a per-element design over all supplied cases, and fills _visualLines and _visualMeshes, which
 * DrawViewportWires and DrawViewportMeshes replay on each redraw. The _hasContent and
 * _anyBucklingGoverns flags set during the solve drive the screen legend and the samples exposed
 * through ISampleSource to LegendAttributes. Because the preview lists are cleared at the start of
 * every solve, drawing always reflects only the latest solve.
 */
#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Analysis;
using Valdelio.Core.Geometry;
using Valdelio.Core.Materials;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Components.Analysis
{
    /// <summary>
    /// Member design utilisation colouring for beam members: each member is drawn in a colour by its governing utilisation.
    /// Members that fail their checks are drawn in magenta.
    /// </summary>
    public sealed class GH_BeamDesign : GH_ValdelioComponent, ISampleSource
    {
        /// <summary>
        /// Parameter indices captured at registration so SolveInstance reads inputs by the exact
        /// slot each was added at, not by a hard-coded position.
        /// </summary>
        private int _analysisParameterIndex;
        private int _designStrengthParameterIndex;
        private int _solidsParameterIndex;
        private int _deflectedParameterIndex;
        private int _deflectionScaleParameterIndex;
        private int _samplingParameterIndex;

        /// <summary>
        /// Output slot indices, set in RegisterOutputParams; the four output lists written to them
        /// share one index per member, apart from the failing-ids list.
        /// </summary>
        private int _idOutputIndex;
        private int _utilisationOutputIndex;
        private int _governingOutputIndex;
        private int _failingIdsOutputIndex;

        /// <summary>
        /// True only when the last solve produced at least one designed member; it gates both the
        /// legend and the Samples list.
        /// </summary>
        private bool _hasContent;
        /// <summary>
        /// Reset at each solve and set when any non-failing member is coloured for buckling, so the
        /// legend adds the accent swatch only when that colour is on screen.
        /// </summary>
        private bool _anyBucklingGoverns;

        /// <summary>
        /// Line-drawn segments; the failing flag picks a thicker wire width when drawn.
        /// </summary>
        private readonly List<(Rhino.Geometry.Line line, System.Drawing.Color colour, bool failing)> _visualLines = new List<(Line, System.Drawing.Color, bool)>();
        /// <summary>
        /// Coloured box meshes, one per polyline segment, for members drawn as solids.
        /// </summary>
        private readonly List<Mesh> _visualMeshes = new List<Mesh>();

        public GH_BeamDesign()
            : base(Localisation.strings.BeamDesign_Name, Localisation.strings.BeamDesign_Nickname, Localisation.strings.BeamDesign_Description, Localisation.strings.Category_Analysis)
        {
        }

        public override Guid ComponentGuid => new Guid(Localisation.strings.BeamDesign_ComponentGuid);

        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(Localisation.strings.BeamDesign_Icon);

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override void CreateAttributes()
        {
            // The component is passed in both constructor roles, so the attributes can read this
            // class's ISampleSource samples and colours.
            m_attributes = new LegendAttributes(this, this);
        }

        IReadOnlyList<(string, double, double)> ISampleSource.Samples
        {
            get
            {
                // With no content the legend gets an empty list rather than a stale range from an
                // earlier solve.
                if (!_hasContent)
                    return Array.Empty<(string, double, double)>();
                // A single sample spanning 0 to 1, matching the utilisation gradient used for
                // member colours.
                return new[] { (Localisation.strings.BeamDesign_OutputUtilisation, 0.0, 1.0) };
            }
        }

        System.Drawing.Color ISampleSource.ColorForValue(double value) => ColorScale.GetGradientColor(value);

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            _analysisParameterIndex = pManager.AddGenericParameter(Localisation.strings.BeamDesign_InputAnalysis, Localisation.strings.BeamDesign_InputAnalysisNickname, Localisation.strings.BeamDesign_InputAnalysisDescription, GH_ParamAccess.list);
            _designStrengthParameterIndex = pManager.AddNumberParameter(Localisation.strings.BeamDesign_InputDesignStrength, Localisation.strings.BeamDesign_InputDesignStrengthNickname, Localisation.strings.BeamDesign_InputDesignStrengthDescription, GH_ParamAccess.item);
            _solidsParameterIndex = pManager.AddBooleanParameter(Localisation.strings.Common_InputSolids, Localisation.strings.Common_InputSolidsNickname, Localisation.strings.Common_InputSolidsDescription, GH_ParamAccess.item);
            _deflectedParameterIndex = pManager.AddBooleanParameter(Localisation.strings.BeamDesign_InputDeflected, Localisation.strings.BeamDesign_InputDeflectedNickname, Localisation.strings.BeamDesign_InputDeflectedDescription, GH_ParamAccess.item, false);
            _deflectionScaleParameterIndex = pManager.AddNumberParameter(Localisation.strings.BeamDesign_InputScale, Localisation.strings.BeamDesign_InputScaleNickname, Localisation.strings.BeamDesign_InputScaleDescription, GH_ParamAccess.item);
            _samplingParameterIndex = pManager.AddIntegerParameter(Localisation.strings.Common_InputSampling, Localisation.strings.Common_InputSamplingNickname, Localisation.strings.Common_InputSamplingDescription, GH_ParamAccess.item, 5);

            // Every input except the analysis list is optional; defaults for omitted values are
            // set in SolveInstance, while the deflected flag and sampling also carry registered
            // defaults.
            pManager[_designStrengthParameterIndex].Optional = true;
            pManager[_solidsParameterIndex].Optional = true;
            pManager[_deflectedParameterIndex].Optional = true;
            pManager[_deflectionScaleParameterIndex].Optional = true;
            pManager[_samplingParameterIndex].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            _idOutputIndex = pManager.AddIntegerParameter(Localisation.strings.BeamDesign_OutputId, Localisation.strings.BeamDesign_OutputIdNickname, Localisation.strings.BeamDesign_OutputIdDescription, GH_ParamAccess.list);
            _utilisationOutputIndex = pManager.AddNumberParameter(Localisation.strings.BeamDesign_OutputUtilisation, Localisation.strings.BeamDesign_OutputUtilisationNickname, Localisation.strings.BeamDesign_OutputUtilisationDescription, GH_ParamAccess.list);
            _governingOutputIndex = pManager.AddTextParameter(Localisation.strings.BeamDesign_OutputGoverningCheck, Localisation.strings.BeamDesign_OutputGoverningCheckNickname, Localisation.strings.BeamDesign_OutputGoverningCheckDescription, GH_ParamAccess.list);
            _failingIdsOutputIndex = pManager.AddIntegerParameter(Localisation.strings.BeamDesign_OutputFailingIds, Localisation.strings.BeamDesign_OutputFailingIdsNickname, Localisation.strings.BeamDesign_OutputFailingIdsDescription, GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // Clearing first means an early return below leaves an empty preview and no legend
            // instead of the previous solve's geometry.
            _visualLines.Clear();
            _visualMeshes.Clear();
            _hasContent = false;

            List<GH_AnalysisResult> resultValues = new List<GH_AnalysisResult>();
            da.GetDataList(_analysisParameterIndex, resultValues);

            // Drops null wrappers and entries whose Value, Result or Model is null, so the first
            // surviving entry can be dereferenced without further checks.
            List<GH_AnalysisResult> results = resultValues
                .Where(result => result?.Value?.Result != null && result.Value.Model != null)
                .ToList();
            if (results.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Localisation.strings.Error_NoResultInputPlural);
                Attributes?.ExpireLayout();
                return;
            }

            // The model, units and reference result for deflection all come from the first valid
            // entry; the other entries contribute only their results as extra cases.
            StructuralModel model = results[0].Value.Model;
            AnalysisResult reference = results[0].Value.Result;
            SolverUnits units = results[0].Value.Units;

            // Every valid result becomes a labelled case so the report can pick the governing one
            // per member.
            List<(string, AnalysisResult)> cases = results.Select(result => (result.Value.Label, result.Value.Result)).ToList();

            double designStrength = 0.0;
            // A strength only counts when read and positive; zero or a negative value falls back
            // to passing null to the report.
            bool designStrengthGiven = da.GetData(_designStrengthParameterIndex, ref designStrength) && designStrength > 0.0;
            // The same strength is returned for every material, whatever the material.
            Func<Material, double> limitStress = designStrengthGiven ? material => designStrength : (Func<Material, double>)null;

            // Solids default to true when the input is omitted, so members are drawn as boxes
            // unless turned off.
            bool solids = true;
            da.GetData(_solidsParameterIndex, ref solids);

            bool deflected = false;
            da.GetData(_deflectedParameterIndex, ref deflected);

            double deflectionScaleInput = 0.0;
            da.GetData(_deflectionScaleParameterIndex, ref deflectionScaleInput);

            int sampling = 5;
            da.GetData(_samplingParameterIndex, ref sampling);
            // Values below 5 are raised to 5, e.g. 2 becomes 5 while 12 stays 12; sampling only
            // matters for deflected shapes.
            sampling = Math.Max(5, sampling);

            double metresPerModelUnit = MemberSolids.UnitScale();

            // Automatic deformation scale when none is given.
            double deflectionScale = deflectionScaleInput;
            // A positive user scale is used as given; a zero or negative one triggers the
            // automatic scale, and the scale is ignored when not deflected.
            if (deflected && deflectionScale <= 0.0)
            {
                // Largest translational displacement magnitude from the first three components of
                // each node's vector; an empty set gives zero.
                double maximumMagnitude = reference.Displacements.Count == 0 ? 0.0 : reference.Displacements.Values.Max(values => Math.Sqrt(values[0] * values[0] + values[1] * values[1] + values[2] * values[2]));
                BoundingBox modelBox = new BoundingBox(model.Nodes.Select(node => PointOf(node.Position)));
                double diagonal = modelBox.Diagonal.Length;
                // Scales so the largest displacement spans 5% of the model's bounding-box
                // diagonal: diagonal 20 and maximum 0.01 give 0.05×20/0.01 = 100. A zero
                // displacement or a zero-size model falls back to 1.
                deflectionScale = (maximumMagnitude > 0.0 && diagonal > 0.0) ? (0.05 * diagonal) / maximumMagnitude : 1.0;
            }

            // Governing design per beam-like element.
            Dictionary<int, MemberDesignResult> byElement = BeamDesignReport.Build(model, cases, limitStress, units).Members.ToDictionary(member => member.ElementId);

            // byElement above keys the report's members by ElementId, so ToDictionary throws if
            // two members share an id.
            _anyBucklingGoverns = false;
            List<int> ids = new List<int>();
            List<double> utilisations = new List<double>();
            List<string> governings = new List<string>();
            List<int> failing = new List<int>();

            foreach (BeamElement element in model.LineElements.OfType<BeamElement>())
            {
                // Beams without a design entry are skipped entirely: no outputs and no preview
                // geometry.
                if (!byElement.TryGetValue(element.Id, out MemberDesignResult design)) continue;

                ids.Add(element.Id);
                utilisations.Add(design.OverallUtilisation);
                governings.Add(design.OverallGoverning);
                // Failing ids are a subset of ids, in the same element order.
                if (!design.OverallOk) failing.Add(element.Id);

                System.Drawing.Color colour;
                // Priority is failing magenta, then the buckling accent colour, then the
                // utilisation gradient, so a failing buckling-governed member still shows magenta.
                if (!design.OverallOk) colour = System.Drawing.Color.Magenta;
                else if (design.BucklingGoverns)
                {
                    colour = ColorScale.accentColor;
                    _anyBucklingGoverns = true;
                }
                else colour = ColorScale.GetGradientColor(design.OverallUtilisation);

                // Undeflected members give a two-point polyline and so one segment; deflected
                // members give one segment per consecutive pair of sampled points.
                Point3d[] polyline = MemberPolyline(element, reference, deflected, deflectionScale, sampling);

                // Boxes need a beam section property with a non-null section; otherwise the member
                // falls back to plain lines.
                bool drawBox = solids && element.Property is BeamSectionProperty property && property.Section != null;
                if (drawBox)
                {
                    CrossSection section = ((BeamSectionProperty)element.Property).Section;
                    // Half-depths come from the section's extreme fibre distances scaled by
                    // MemberSolids.UnitScale().
                    double halfY = section.ExtremeFibreY * metresPerModelUnit;
                    double halfZ = section.ExtremeFibreZ * metresPerModelUnit;
                    for (int i = 0; i + 1 < polyline.Length; i++)
                    {
                        Mesh box = MemberSolids.Box(Vector3Of(polyline[i]), Vector3Of(polyline[i + 1]), element.Orientation, element.RotationDegrees, halfY, halfZ);
                        // When MemberSolids.Box returns null for a segment, that segment is drawn
                        // as a line instead, so no part of the member goes missing.
                        if (box != null) { MemberSolids.Colour(box, colour, colour); _visualMeshes.Add(box); }
                        else _visualLines.Add((new Rhino.Geometry.Line(polyline[i], polyline[i + 1]), colour, !design.OverallOk));
                    }
                }
                else
                {
                    for (int i = 0; i + 1 < polyline.Length; i++)
                        _visualLines.Add((new Rhino.Geometry.Line(polyline[i], polyline[i + 1]), colour, !design.OverallOk));
                }
            }

            // Set after the loop so the flag reflects members actually designed, not merely
            // results received.
            _hasContent = ids.Count > 0;

            da.SetDataList(_idOutputIndex, ids);
            da.SetDataList(_utilisationOutputIndex, utilisations);
            da.SetDataList(_governingOutputIndex, governings);
            da.SetDataList(_failingIdsOutputIndex, failing);

            // The count is prefixed directly to the localised message text.
            if (failing.Count > 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{failing.Count}{Localisation.strings.BeamDesign_FailingMembers}");

            // Called on both the success and early-return paths so the attribute layout is
            // refreshed after the flags change.
            Attributes?.ExpireLayout();
        }

        // The member's display polyline: undeformed ends, or the deflected shape scaled by the given factor.
        private static Point3d[] MemberPolyline(BeamElement element, AnalysisResult reference, bool deflected, double deflectionScale, int sampling)
        {
            // Without deflection only the two end nodes are used, and the scale and sampling are
            // ignored.
            if (!deflected)
                return new[] { PointOf(element.Start.Position), PointOf(element.End.Position) };

            // A node missing from the reference displacements gets a six-zero vector, so that end
            // is drawn undisplaced.
            double[] startDisplacement = reference.Displacements.TryGetValue(element.Start.Id, out double[] a) ? a : new double[6];
            double[] endDisplacement = reference.Displacements.TryGetValue(element.End.Id, out double[] b) ? b : new double[6];

            // Only the sampled points are kept from BeamShape.Deflected, whose output here is
            // drawn only from the first valid result.
            return BeamShape.Deflected(element.Start.Position, element.End.Position, element.Orientation, element.RotationDegrees, startDisplacement, endDisplacement, deflectionScale, sampling, false).Select(sample => sample.Point).ToArray();
        }

        // Viewport preview: coloured member lines, then the legend.
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Base wires are drawn before the member lines, and the legend is drawn last.
            base.DrawViewportWires(args);

            // Failing members draw at width 5, the rest at width 3.
            foreach (var line in _visualLines)
                args.Display.DrawLine(line.line, line.colour, line.failing ? 5 : 3);

            DrawLegend(args);
        }

        // Filled-mesh preview for member solids.
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            base.DrawViewportMeshes(args);

            // DrawMeshFalseColors shows the vertex colours that MemberSolids.Colour applied in
            // SolveInstance.
            foreach (Mesh mesh in _visualMeshes)
                args.Display.DrawMeshFalseColors(mesh);
        }

        // A small screen-space swatch legend for the utilisation gradient.
        private void DrawLegend(IGH_PreviewArgs args)
        {
            // No legend is drawn when the last solve designed no members.
            if (!_hasContent) return;

            // The bar's left edge comes from ColorScale.NextId(24); its 16-pixel width and the
            // label offsets below build on it.
            int x = ColorScale.NextId(24);
            const int height = 200;
            const int steps = 48;
            int top = 60;

            // The top of the bar reads as full utilisation.
            for (int i = 0; i < steps; i++)
            {
                // Step 0 maps to 1.0 and step 47 to 0.0, so utilisation falls from top to bottom.
                double utilisation = 1.0 - (double)i / (steps - 1);
                System.Drawing.Color colour = ColorScale.GetGradientColor(utilisation);
                // Integer division spreads the 200 pixels over 48 bands of 4 or 5 rows with no
                // gaps: step 0 covers rows 60 to 63 and the last ends at row 259, just above 260.
                int pixel = top + (height * i) / steps;
                int nextPixel = top + (height * (i + 1)) / steps;
                for (int y = pixel; y < nextPixel; y++)
                    args.Display.Draw2dLine(new System.Drawing.Point(x, y), new System.Drawing.Point(x + 16, y), colour, 1.0f);
            }

            System.Drawing.Color text = System.Drawing.Color.Black;
            // Labels sit at the top, middle and bottom of the bar, 6 pixels right of the 16-pixel
            // swatch, with the title 16 pixels above.
            args.Display.Draw2dText(Localisation.strings.BeamDesign_LegendOverstressed, text, new Rhino.Geometry.Point2d(x + 16 + 6, top), false, 12);
            args.Display.Draw2dText(Localisation.strings.BeamDesign_LegendHalfStressed, text, new Rhino.Geometry.Point2d(x + 16 + 6, top + height / 2.0), false, 12);
            args.Display.Draw2dText(Localisation.strings.BeamDesign_LegendUnstressed, text, new Rhino.Geometry.Point2d(x + 16 + 6, top + height), false, 12);
            args.Display.Draw2dText(Localisation.strings.BeamDesign_OutputUtilisation, text, new Rhino.Geometry.Point2d(x, top - 16), false, 12);

            // Members governed by buckling use the accent colour: show its swatch below the bar.
            if (_anyBucklingGoverns)
            {
                // The buckling swatch sits 18 pixels below the bar, drawn as a 6-pixel-thick line
                // with its label centred on it.
                int below = top + height + 18;
                float labelX = x + 16 + 6;

                args.Display.Draw2dLine(new System.Drawing.Point(x, below), new System.Drawing.Point(x + 16, below), ColorScale.accentColor, 6.0f);
                args.Display.Draw2dText(Localisation.strings.BeamDesign_LegendLTB, text, new Rhino.Geometry.Point2d(labelX, below - 6), false, 12);
            }
        }

        /// <summary>
        /// Conversions between the core Vector3 and Rhino Point3d, copying X, Y and Z unchanged.
        /// </summary>
        private static Point3d PointOf(Vector3 vector) => new Point3d(vector.X, vector.Y, vector.Z);
        private static Vector3 Vector3Of(Point3d point) => new Vector3(point.X, point.Y, point.Z);
    }
}
