/*
 * Removes near-coincident points from a point list, using a tolerance and one of three cull modes
 * picked from a dropdown. SolveInstance converts the input points to Vector3 and passes them to
 * PointCuller.Cull. It then turns the returned cull map into one count per result and a tree of
 * source indices. The dropdown stores the chosen mode as text, and SolveInstance maps that text
 * back to a PointCullMode by its position in ModeNames. DefaultTolerance supplies both the
 * registered default for the tolerance input and the fallback used while solving.
 */
using Valdelio.Core.Geometry;
using Valdelio.Grasshopper.Components.ComponentUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Valdelio.Grasshopper.Helpers;
using Localization;

namespace Valdelio.Grasshopper.Components.Geometry
{
    /// <summary>
    /// Culls duplicates from a collection of 3D points within a tolerance.
    /// </summary>
    public sealed class GH_CullDuplicatePoints : GH_ValdelioDropDownComponent
    {
        /// <summary>
        /// Positions returned by the param managers at registration; SolveInstance reads and writes
        /// through these.
        /// </summary>
        private int inIndexPoints;
        private int inIndexTolerance;
        private int outIndexPoints;
        private int outIndexCount;
        private int outIndexCullMap;

        /// <summary>
        /// SolveInstance casts each name's position straight to a PointCullMode value, so this
        /// order must match the enum's order.
        /// </summary>
        private static readonly string[] ModeNames =
        {
            StringTable.StringAt2146(),
            StringTable.StringAt2147(),
            StringTable.StringAt2148()
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_CullDuplicatePoints"/> class.
        /// </summary>
        public GH_CullDuplicatePoints()
            : base(StringTable.StringAt2133(), StringTable.StringAt2134(),
                StringTable.StringAt2135(), StringTable.GeometryCategory())
        {
        }

        /// <inheritdoc />
        public override Guid ComponentGuid => new Guid(StringTable.StringAt2136());

        /// <inheritdoc />
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.StringAt2137());

        /// <inheritdoc />
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <inheritdoc />
        protected override void InitialiseDropdowns()
        {
            SpacerDescriptions = new List<string>
            {
                StringTable.StringAt2138()
            };

            DropDownItems = new List<List<string>>
            {
                ModeNames.ToList()
            };

            SelectedItems = new List<string>
            {
                ModeNames[0]
            };

            // Set only after all three lists are filled: one dropdown whose items are ModeNames,
            // with the first name selected.
            IsInitialised = true;
        }

        /// <inheritdoc />
        public override void SetSelected(int dropdownIndex, int itemIndex)
        {
            // Stores the item text, not its index; SolveInstance recovers the mode by finding that
            // text in ModeNames.
            SelectedItems[dropdownIndex] = DropDownItems[dropdownIndex][itemIndex];
        }

        private static double DefaultTolerance()
        {
            RhinoDoc? doc = RhinoDoc.ActiveDoc;
            // A missing document or a non-positive model tolerance falls back to 0.001. For
            // example, 0.01 is used as is, but 0.0 yields 0.001.
            if (doc is not null && doc.ModelAbsoluteTolerance > 0.0)
            {
                return doc.ModelAbsoluteTolerance;
            }

            return 0.001;
        }

        /// <inheritdoc />
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            inIndexPoints = pManager.AddPointParameter(StringTable.GH_CullDuplicatePoints_Points_Name(),
                StringTable.TextValue291(), StringTable.StringAt2139(),
                GH_ParamAccess.list);

            // The default is evaluated here at registration, so it reflects the document that was
            // active then.
            inIndexTolerance = pManager.AddNumberParameter(StringTable.GropperConstCommon_inTolerance_Name(),
                StringTable.GropperConstCommon_inTolerance_Nickname(), StringTable.StringAt2140(),
                GH_ParamAccess.item, DefaultTolerance());
        }

        /// <inheritdoc />
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            outIndexPoints = pManager.AddPointParameter(StringTable.GH_CullDuplicatePoints_Points_Name(),
                StringTable.TextValue291(), StringTable.StringAt2141(),
                GH_ParamAccess.list);

            outIndexCount = pManager.AddIntegerParameter(StringTable.StringAt2142(),
                StringTable.TextValue237(),
                StringTable.StringAt2143(),
                GH_ParamAccess.list);

            outIndexCullMap = pManager.AddIntegerParameter(StringTable.StringAt2144(),
                StringTable.LookupString827(),
                StringTable.StringAt2145(),
                GH_ParamAccess.tree);
        }

        /// <inheritdoc />
        protected override void SolveInstance(IGH_DataAccess da)
        {
            List<Point3d> inPoints = new();
            // A failed read or an empty list returns without setting any output.
            if (!da.GetDataList<Point3d>(inIndexPoints, inPoints) || inPoints.Count == 0)
            {
                return;
            }

            double tolerance = DefaultTolerance();
            // GetData leaves tolerance untouched when nothing can be read, so the DefaultTolerance
            // value stays.
            da.GetData(inIndexTolerance, ref tolerance);

            int mode = Array.IndexOf(ModeNames, SelectedItems[0]);
            // IndexOf returns -1 when the stored text is not one of ModeNames, and that falls back
            // to DuplicateWithinTolerance.
            PointCullMode cullMode = mode < 0 ? PointCullMode.DuplicateWithinTolerance : (PointCullMode)mode;

            IReadOnlyList<Vector3> culled = PointCuller.Cull(
                inPoints.Select(p => new Vector3(p.X, p.Y, p.Z)).ToList(),
                tolerance,
                cullMode,
                out IReadOnlyList<IReadOnlyList<int>> cullMap);

            GH_Structure<GH_Integer> sourceTree = new();
            // Branch {i} holds the source indices grouped under result i. For example, a map of
            // [[0,2],[1]] yields {0}: 0,2 and {1}: 1, and the count output is 2,1.
            for (int i = 0; i < cullMap.Count; i++)
            {
                GH_Path path = new(i);
                foreach (int sourceIndex in cullMap[i])
                {
                    sourceTree.Append(new GH_Integer(sourceIndex), path);
                }
            }

            da.SetDataList(outIndexPoints, culled.Select(v => new Point3d(v.X, v.Y, v.Z)));
            da.SetDataList(outIndexCount, cullMap.Select(i => i.Count));
            da.SetDataTree(outIndexCullMap, sourceTree);

            // Shows the kept count and then the input count, e.g. 2 and 3 around the separator
            // text.
            Message = $"{culled.Count}{StringTable.GH_CullDuplicatePoints_MsgSeparator()}{inPoints.Count}";
        }
    }
}
