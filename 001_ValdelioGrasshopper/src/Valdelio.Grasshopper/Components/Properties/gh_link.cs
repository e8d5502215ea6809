/*
 * Turns a required curve and optional text inputs into a link assignment for the structural model,
 * and draws a preview of it. The index fields are set while the inputs and output are registered,
 * and SolveInstance reads and writes through them, so registration has to run first. SolveInstance
 * reduces the curve to an ordered point list and reads the type and release text. It then builds a
 * LinkProperty wrapped in a CurveAssignment, outputs it as a GH_GeometryAssignment, and adds one
 * preview line per consecutive pair of points.
 */
namespace Valdelio.Grasshopper.Components.Properties
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using Valdelio.Core.Geometry;
    using Valdelio.Core.Properties;
    using Valdelio.Core.StructuralModels;
    using Valdelio.Grasshopper.Components.ComponentUI;
    using Valdelio.Grasshopper.Helpers;
    using Valdelio.Grasshopper.Types;
    using global::Grasshopper.Kernel;
    using Localization;
    using Rhino.Geometry;

    /// <summary>Beam / truss link component.</summary>
    public sealed class GH_Link : GH_ValdelioComponent
    {
        private static readonly Color PreviewColor = Color.FromArgb(122, 79, 163);

        /// <summary>
        /// Parameter positions recorded at registration so that SolveInstance does not depend on
        /// hard-coded input order.
        /// </summary>
        private int curveIndex;
        private int typeIndex;
        private int releaseModeIndex;
        private int nameIndex;
        private int outIndex;

        public GH_Link() : base(StringTable.LookupString716(), StringTable.LookupString716(), StringTable.LookupString717(), StringTable.CachedText456()) { }

        public override Guid ComponentGuid => new Guid(StringTable.LookupString718());

        protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.LookupString719());

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            curveIndex = pManager.AddCurveParameter(StringTable.TextValue79(), StringTable.CachedText353(), StringTable.LookupString720(), GH_ParamAccess.item);
            typeIndex = pManager.AddTextParameter(StringTable.LookupString721(), StringTable.CachedText380(), StringTable.LookupString722(), GH_ParamAccess.item, StringTable.LookupString723());
            releaseModeIndex = pManager.AddTextParameter(StringTable.LookupString724(), StringTable.CachedText685(), StringTable.LookupString725(), GH_ParamAccess.item, StringTable.LookupString726());
            nameIndex = pManager.AddTextParameter(StringTable.TextValue74(), StringTable.TextValue237(), StringTable.LookupString727(), GH_ParamAccess.item, string.Empty);
            // Only the curve is required. The other three inputs carry registered defaults and may
            // be left unconnected.
            pManager[typeIndex].Optional = true;
            pManager[releaseModeIndex].Optional = true;
            pManager[nameIndex].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            outIndex = pManager.AddGenericParameter(StringTable.LookupString716(), StringTable.CachedText414(), StringTable.LookupString728(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            Curve? curve = null;
            // Locals start from the same defaults that were registered for the optional inputs.
            string? type = StringTable.LookupString723();
            string? release = StringTable.LookupString726();
            string? name = string.Empty;

            // Without a curve the component stops here with no output and no runtime message.
            if (!da.GetData(curveIndex, ref curve) || curve is null) return;
            da.GetData(typeIndex, ref type);
            da.GetData(releaseModeIndex, ref release);
            da.GetData(nameIndex, ref name);

            var points = new List<Vector3>();
            // A polyline curve keeps every vertex, so a three-segment polyline gives four points
            // and three preview lines.
            if (curve.TryGetPolyline(out Polyline polyline) && polyline.Count >= 2)
            {
                points.AddRange(polyline.Select(p => new Vector3(p.X, p.Y, p.Z)));
            }
            else
            {
                // Any other curve collapses to its two endpoints, so an arc becomes a single
                // straight chord.
                Point3d s = curve.PointAtStart;
                Point3d e = curve.PointAtEnd;
                points.Add(new Vector3(s.X, s.Y, s.Z));
                points.Add(new Vector3(e.X, e.Y, e.Z));
            }

            if (points.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.LookupString729());
                return;
            }

            // The release text is trimmed and upper-cased so token matching ignores case and
            // surrounding spaces. Empty text, or either of two whole-string tokens, marks all six
            // flags as true. Otherwise each flag is set only when the mode string contains that
            // flag's token anywhere, so token order and separators do not matter.
            string releaseMode = (release ?? StringTable.LookupString726()).Trim().ToUpperInvariant();
            bool fullyFixed = releaseMode.Length == 0 || releaseMode == StringTable.LookupString730() || releaseMode == StringTable.LookupString731();
            // The property id is the raw name, which may be empty, while its display name falls
            // back to the string-table default when the name is blank. The kind is Truss only when
            // the lower-cased type starts with the truss token; everything else becomes Beam.
            var assignment = new CurveAssignment(new LinkProperty(name!, string.IsNullOrWhiteSpace(name) ? StringTable.LookupString716() : name)
            {
                Kind = (type ?? StringTable.LookupString723()).Trim().ToLowerInvariant().StartsWith(StringTable.LookupString732()) ? LinkKind.Truss : LinkKind.Beam,
                Dx = fullyFixed || releaseMode.Contains(StringTable.LookupString733()),
                Dy = fullyFixed || releaseMode.Contains(StringTable.LookupString734()),
                Dz = fullyFixed || releaseMode.Contains(StringTable.LookupString735()),
                Rx = fullyFixed || releaseMode.Contains(StringTable.CachedText558()),
                Ry = fullyFixed || releaseMode.Contains(StringTable.CachedText559()),
                Rz = fullyFixed || releaseMode.Contains(StringTable.CachedText560()),
            }) { Name = name ?? string.Empty, Points = points };

            da.SetData(outIndex, new GH_GeometryAssignment(assignment));

            // With n points this draws n−1 segments, for example four points give three lines.
            for (int i = 0; i + 1 < points.Count; i++)
            {
                AddPreview(new LineCurve(
                    new Point3d(points[i].X, points[i].Y, points[i].Z),
                    new Point3d(points[i + 1].X, points[i + 1].Y, points[i + 1].Z)),
                    PreviewColor);
            }
        }
    }
}
