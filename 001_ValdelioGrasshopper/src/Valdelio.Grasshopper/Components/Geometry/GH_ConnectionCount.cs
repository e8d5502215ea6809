/*
 * Finds the points where curves meet each other or optional Brep shells, counts how many members
 * meet at each point, and colours the results. SolveInstance first gathers raw candidates (each
 * curve's two endpoints, curve–curve intersection points and curve–Brep hits), each tagged with up
 * to two owner ids. It then merges candidates lying within tolerance of a seed point into one
 * averaged point, drops points near the exclusion inputs, counts the owners, filters by Min/Max
 * and maps counts to colours. The right-click toggle sets the field that chooses the counting
 * rule, and Write/Read persist that field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Properties;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

// ReSharper disable once CheckNamespace
namespace Valdelio.Grasshopper.Components.Geometry
{
    /// <summary>
    /// Finds connection points between curves and optionally shells by computing geometric intersections.
    /// Each returned point is shared by multiple curves or a curve and shell. The output includes the spatial
    /// coordinates of the connection point and an integer indicating the number of connections
    /// (counting each curve or shell it is connected to).
    /// </summary>
    /// <remarks>
    /// Optional Min/Max filters restrict results to
    /// the specified connection count range. The optional Tolerance is used both for computing intersections
    /// (curve or shell) and for merging nearby intersection points into a single reported point. When Tolerance is
    /// less than or equal to zero, the document's current modeling (absolute) tolerance is used.
    /// Connection points near one of the optional input points are not reported.
    /// By default, a curve running through a connection point is counted twice and a curve ending there once;
    /// shells are counted once. This option can be overridden using the right-click menu.
    /// </remarks>
    public sealed class GH_ConnectionCount : GH_ValdelioComponent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GH_ConnectionCount"/> class.
        /// </summary>
        public GH_ConnectionCount()
          : base(ComponentLang.GH_ConnectionCount_Name,
                ComponentLang.GH_ConnectionCount_NickName,
                ComponentLang.GH_ConnectionCount_Description,
                ComponentLang.GH_ConnectionCount_Category)
        {
        }

        /// <inheritdoc />
        public override Guid ComponentGuid => new(ComponentLang.GH_ConnectionCount_Guid);

        /// <inheritdoc />
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <inheritdoc />
        protected override Bitmap Icon => Resources.ConnectionCount;

        /// <summary>
        /// Parameter indices returned by the managers at registration; SolveInstance reads and
        /// writes data through these instead of hard-coded positions.
        /// </summary>
        private int paramInputCurves;
        private int paramInputShells;
        private int paramInputExcludePoints;
        private int paramInputMinIndex;
        private int paramInputMaxIndex;
        private int paramInputTolerance;
        private int paramOutputConnectionPoints;
        private int paramOutputConnectionCounts;
        private int paramOutputColors;

        /// <summary>
        /// Chooses the counting rule in SolveInstance: true weights curves by how many endpoints
        /// lie at the point, false counts each distinct owner once. Toggled from the menu and saved
        /// in Write/Read.
        /// </summary>
        private bool m_countThroughCurvesTwice = true;

        #region public overrides

        /// <inheritdoc />
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            paramInputCurves = pManager.AddCurveParameter(ComponentLang.ValdelioConnectionCount_ParamInput_Curves_Name,
                ComponentLang.ValdelioConnectionCount_ParamInput_Curves_NickName,
                ComponentLang.ValdelioConnectionCount_ParamInput_Curves_Description,
                GH_ParamAccess.list);
            paramInputShells = pManager.AddBrepParameter(ComponentLang.ValdelioConnectionCount_ParamInput_Shells_Name,
                ComponentLang.ValdelioConnectionCount_ParamInput_Shells_NickName,
                ComponentLang.ValdelioConnectionCount_ParamInput_Shells_Description, GH_ParamAccess.list);
            paramInputExcludePoints = pManager.AddPointParameter(
                ComponentLang.ValdelioConnectionCount_ParamInput_Points_Name,
                ComponentLang.ValdelioConnectionCount_ParamInput_Points_NickName,
                ComponentLang.ValdelioConnectionCount_ParamInput_Points_Description,
                GH_ParamAccess.list);
            paramInputMinIndex = pManager.AddIntegerParameter(
                ComponentLang.ValdelioConnectionCount_ParamInput_Min_Name,
                ComponentLang.ValdelioConnectionCount_ParamInput_Min_NickName,
                ComponentLang.ValdelioConnectionCount_ParamInput_Min_Description,
                GH_ParamAccess.item);
            paramInputMaxIndex = pManager.AddIntegerParameter(
                ComponentLang.ValdelioConnectionCount_ParamInput_Max_Name,
                ComponentLang.ValdelioConnectionCount_ParamInput_Max_NickName,
                ComponentLang.ValdelioConnectionCount_ParamInput_Max_Description,
                GH_ParamAccess.item);
            paramInputTolerance = pManager.AddNumberParameter(
                ComponentLang.ValdelioConnectionCount_ParamInput_Tolerance_Name,
                ComponentLang.ValdelioConnectionCount_ParamInput_Tolerance_NickName,
                ComponentLang.ValdelioConnectionCount_ParamInput_Tolerance_Description,
                GH_ParamAccess.item, 0);

            // Only the curve input is required; with no shells, exclusion points, limits or
            // tolerance, the component still runs on curves alone.
            pManager[paramInputShells].Optional = true;
            pManager[paramInputExcludePoints].Optional = true;
            pManager[paramInputMinIndex].Optional = true;
            pManager[paramInputMaxIndex].Optional = true;
            // The tolerance input defaults to 0, which SolveInstance treats as "use the document
            // tolerance".
            pManager[paramInputTolerance].Optional = true;
        }

        /// <inheritdoc />
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            paramOutputConnectionPoints =
                pManager.AddPointParameter(ComponentLang.OutputParam_Point_Name,
                    ComponentLang.OutputParam_Point_NickName, ComponentLang.OutputParam_Point_Description,
                    GH_ParamAccess.list);
            paramOutputConnectionCounts = pManager.AddIntegerParameter(
                ComponentLang.ValdelioConnectionCount_ParamOutput_Connections_Name,
                ComponentLang.ValdelioConnectionCount_ParamOutput_Connections_NickName,
                ComponentLang.ValdelioConnectionCount_ParamOutput_Connections_Description,
                GH_ParamAccess.list);
            paramOutputColors = pManager.AddColourParameter(ComponentLang.OutputParam_Colour_Name,
                ComponentLang.OutputParam_Colour_NickName,
                ComponentLang.OutputParam_Colour_Description, GH_ParamAccess.list);
        }

        // ReSharper disable once CognitiveComplexity
        /// <inheritdoc />
        protected override void SolveInstance(IGH_DataAccess da)
        {
            var curves = new List<Curve>();
            if (!da.GetDataList(paramInputCurves, curves))
            {
                return;
            }

            // The pattern drops both null and invalid curves, so every owner id used later is an
            // index into this filtered list, not into the original input.
            curves = curves.Where(a => a is { IsValid: true }).ToList();

            if (curves.Count == 0)
            {
                // With no usable curves the method returns before setting any output.
                return;
            }

            var shells = new List<Brep>();
            da.GetDataList(paramInputShells, shells);
            shells = shells.Where(a => a is { IsValid: true }).ToList();
            var excludePoints = new List<Point3d>();
            da.GetDataList(paramInputExcludePoints, excludePoints);

            // tolerance default to doc tolerance if not set
            var tolerance = 0.0;
            da.GetData(paramInputTolerance, ref tolerance);
            // Any non-positive value falls back to the active document's absolute tolerance, or to
            // 0.001 when there is no active document.
            if (tolerance <= 0)
                tolerance = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;

            var minVal = 0;
            var maxVal = 0;
            // GetData returns false when the optional input carries no value, so hasMin and hasMax
            // record whether each limit applies at all.
            var hasMin = da.GetData(paramInputMinIndex, ref minVal);
            var hasMax = da.GetData(paramInputMaxIndex, ref maxVal);

            // Bounding boxes are indexed so that only pairs whose inflated boxes overlap go on to
            // the exact intersection tests.
            var curvesTree = new RTree();
            var curveBoxes = new BoundingBox[curves.Count];
            for (var i = 0; i < curves.Count; i++)
            {
                curveBoxes[i] = curves[i].GetBoundingBox(false);
                curvesTree.Insert(curveBoxes[i], i);
            }

            var shellsTree = new RTree();
            var shellBoxes = new BoundingBox[shells.Count];
            for (var i = 0; i < shells.Count; i++)
            {
                shellBoxes[i] = shells[i].GetBoundingBox(false);
                shellsTree.Insert(shellBoxes[i], i);
            }

            // Owner ids share one integer space: curves are 0..totalCurves-1 and shell j is
            // totalCurves + j. The counting step tells them apart by that offset.
            var totalCurves = curves.Count;

            (List<Point3d> connPoints, List<int> connOwnerA, List<int> connOwnerB) connections = (new(), new(), new());

            for (var i = 0; i < curves.Count; i++)
            {
                // Every endpoint becomes a candidate with owner B = -1 (none). A free end
                // therefore survives grouping as a point with a single owner and is reported with
                // count 1 unless Min excludes it.
                AddConnection(curves[i].PointAtStart, i, -1);
                AddConnection(curves[i].PointAtEnd, i, -1);
            }

            for (var i = 0; i < curves.Count; i++)
            {
                var bb = curveBoxes[i];
                // Inflating by tolerance lets curves that only touch within tolerance still pass
                // the box test.
                bb.Inflate(tolerance);

                var neigh = new List<int>();
                curvesTree.Search(bb, (s, a) =>
                {
                    // Keeping only ids greater than i tests each curve pair once and skips the
                    // curve itself.
                    if (a.Id > i)
                        neigh.Add(a.Id);
                });

                foreach (var j in neigh)
                {
                    var isect = Intersection.CurveCurve(curves[i], curves[j], tolerance, tolerance);
                    if (isect == null) continue;

                    foreach (var rec in isect)
                    {
                        AddConnection(rec.PointA, i, j);
                        // An overlap record contributes both ends of the overlapping stretch on
                        // curve A, not just its start.
                        if (rec.IsOverlap)
                            AddConnection(rec.PointA2, i, j);
                    }
                }
            }

            if (shells.Count > 0)
            {
                for (var i = 0; i < curves.Count; i++)
                {
                    var bb = curveBoxes[i];
                    bb.Inflate(tolerance);

                    var neigh = new List<int>();
                    // Every shell whose box meets the inflated curve box is tested; there is no
                    // ordering filter because curve and shell ids never collide.
                    shellsTree.Search(bb, (s, a) => { neigh.Add(a.Id); });
                    foreach (var j in neigh)
                    {
                        if (Intersection.CurveBrep(curves[i], shells[j], tolerance, out var crvs, out var pts))
                        {
                            if (pts != null)
                                foreach (var pt in pts)
                                {
                                    AddConnection(pt, i, totalCurves + j);
                                }

                            if (crvs != null)
                                foreach (var curve in crvs)
                                {
                                    // Where a curve lies along a shell, the ends of each overlap
                                    // curve are recorded as connection candidates.
                                    AddConnection(curve.PointAtStart, i, totalCurves + j);
                                    AddConnection(curve.PointAtEnd, i, totalCurves + j);
                                }
                        }
                    }
                }
            }


            // id each connection point
            // spatial index to merge nearby points
            var connTree = new RTree();
            // Candidate points are indexed with their list position as id, so search hits map
            // straight back to the owner lists.
            for (var i = 0; i < connections.connPoints.Count; i++)
            {
                connTree.Insert(connections.connPoints[i], i);
            }

            // group connections
            var visited = new bool[connections.connPoints.Count];
            var groupedPoints = new List<Point3d>();
            var groupedOwners = new List<HashSet<int>>();

            // Greedy grouping: each unvisited candidate seeds a group of all unvisited candidates
            // within tolerance of the seed. Grouping is not chained, so a point within tolerance
            // of a neighbour but farther than tolerance from the seed starts or joins another
            // group.
            for (var i = 0; i < connections.connPoints.Count; i++)
            {
                if (visited[i])
                {
                    continue;
                }

                List<int> neigh = new();
                connTree.Search(new Sphere(connections.connPoints[i], tolerance), (s, a) => { neigh.Add(a.Id); });

                var sumX = 0.0;
                var sumY = 0.0;
                var sumZ = 0.0;
                var count = 0;
                var owners = new HashSet<int>();

                foreach (var g in neigh)
                {
                    if (visited[g])
                    {
                        continue;
                    }

                    // Marking a point visited here makes each candidate belong to exactly one
                    // group, even if later seeds' spheres also contain it.
                    visited[g] = true;

                    var p = connections.connPoints[g];
                    sumX += p.X;
                    sumY += p.Y;
                    sumZ += p.Z;
                    count++;

                    // A HashSet is used so an owner contributing several candidates to one group
                    // (for example an intersection point that coincides with its own endpoint) is
                    // counted once.
                    owners.Add(connections.connOwnerA[g]);
                    if (connections.connOwnerB[g] >= 0)
                    {
                        owners.Add(connections.connOwnerB[g]);
                    }
                }

                // The seed lies inside its own sphere and is unvisited, so this guard only matters
                // if the search returns nothing.
                if (count == 0)
                {
                    continue;
                }

                // The reported point is the mean of the merged candidates, so it can sit slightly
                // away from any single intersection.
                groupedPoints.Add(new(sumX / count, sumY / count, sumZ / count));
                groupedOwners.Add(owners);
            }

            // drop connection points that lie near one of the given points
            if (excludePoints.Count > 0)
            {
                var excludeTree = new RTree();
                for (var i = 0; i < excludePoints.Count; i++)
                {
                    excludeTree.Insert(excludePoints[i], i);
                }

                var filteredPts = new List<Point3d>();
                var filteredOwners = new List<HashSet<int>>();

                for (var gi = 0; gi < groupedPoints.Count; gi++)
                {
                    var gp = groupedPoints[gi];

                    var hit = false;
                    // Any exclusion point within tolerance of a grouped point removes that point,
                    // together with its owner set.
                    excludeTree.Search(new Sphere(gp, tolerance), (s, a) => { hit = true; });

                    if (hit)
                    {
                        continue;
                    }

                    filteredPts.Add(gp);
                    filteredOwners.Add(groupedOwners[gi]);
                }

                groupedPoints = filteredPts;
                groupedOwners = filteredOwners;
            }

            // count connections, optionally weight curves by the endpoints at the point
            var epsilon = 2 * tolerance;
            var counts = new List<int>(groupedPoints.Count);
            for (var gi = 0; gi < groupedPoints.Count; gi++)
            {
                if (!m_countThroughCurvesTwice)
                {
                    // In the plain mode the count is simply the number of distinct curves and
                    // shells in the group.
                    counts.Add(groupedOwners[gi].Count);
                    continue;
                }

                var weighted = 0;
                foreach (var ownerIdx in groupedOwners[gi])
                {
                    // Owner ids at or above totalCurves are shells and always add 1.
                    if (ownerIdx >= totalCurves)
                    {
                        weighted += 1;
                        continue;
                    }

                    var curve = curves[ownerIdx];
                    var matches =
                        (groupedPoints[gi].DistanceTo(curve.PointAtStart) <= epsilon ? 1 : 0) +
                        (groupedPoints[gi].DistanceTo(curve.PointAtEnd) <= epsilon ? 1 : 0);

                    // Example: two curves crossing mid-span give 2 + 2 = 4. A T-joint where curve
                    // A ends on curve B gives 1 + 2 = 3. A closed curve's seam matches both
                    // endpoints and gives 2.
                    weighted += matches == 0
                        ? 2
                        : matches; // if point not near endpoints, count as 2 by convention
                }

                counts.Add(weighted);
            }

            if (counts.Count == 0)
            {
                // No grouped points remain (all excluded), so nothing is output.
                return;
            }

            // apply min/max filters
            var finalPts = new List<Point3d>();
            var finalCounts = new List<int>();
            for (var fi = 0; fi < groupedPoints.Count; fi++)
            {
                // Limits are inclusive: with Min = 3 and Max = 4, counts 3 and 4 pass and 2 or 5
                // are dropped.
                if (hasMin && counts[fi] < minVal)
                {
                    continue;
                }

                if (hasMax && counts[fi] > maxVal)
                {
                    continue;
                }

                finalPts.Add(groupedPoints[fi]);
                finalCounts.Add(counts[fi]);
            }

            if (finalCounts.Count == 0)
            {
                return;
            }

            // Supplied limits fix the colour scale; otherwise it stretches over the counts that
            // survived filtering.
            var minC = hasMin ? minVal : finalCounts.Min();
            var maxC = hasMax ? maxVal : finalCounts.Max();
            // Example: if every count is 3 and no limits are given, minC = 3 and maxC becomes 4,
            // so t = 0 and all points are coloured blue.
            if (maxC <= minC)
            {
                // avoid div by zero
                maxC = minC + 1;
            }

            var finalColors = new List<Color>(finalCounts.Count);
            for (var i = 0; i < finalPts.Count; i++)
            {
                // map count to color, low counts blue ... high counts red
                var t = Math.Max(0.0, Math.Min(1.0, (double)(finalCounts[i] - minC) / (maxC - minC)));
                var c = ColorFromNormalized(t);
                finalColors.Add(c);

                // Each point is also handed to the base component's preview, paired with its
                // colour.
                AddPreview(new Rhino.Geometry.Point(finalPts[i]), c);
            }

            da.SetDataList(paramOutputConnectionPoints, finalPts);
            da.SetDataList(paramOutputConnectionCounts, finalCounts);
            da.SetDataList(paramOutputColors, finalColors);

            // Explicit return before the local function below, which only appends to the shared
            // connections tuple.
            return;

            // ReSharper disable once InconsistentNaming
            void AddConnection(Point3d p, int crvA, int crvB)
            {
                // The three lists grow together, so index k in each describes the same candidate.
                connections.connPoints.Add(p);
                connections.connOwnerA.Add(crvA);
                connections.connOwnerB.Add(crvB);
            }
        }

        /// <inheritdoc />
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // The menu item shows a check mark while the counting-twice mode is on, and clicking
            // it calls ToggleEndpoints.
            Menu_AppendItem(menu, ComponentLang.GH_Connections_MenuEntry, ToggleEndpoints, true,
                m_countThroughCurvesTwice);
        }

        private void ToggleEndpoints(object a, EventArgs b)
        {
            // The undo record is taken before the flip, so undo restores the previous mode.
            RecordUndoEvent(ComponentLang.GH_Connections_MenuEntry);
            m_countThroughCurvesTwice = !m_countThroughCurvesTwice;
            // Expiring the solution reruns SolveInstance so the outputs reflect the new counting
            // rule.
            ExpireSolution(true);
        }

        /// <inheritdoc />
        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean(ComponentLang.GH_Connections_IncludeEndpointsTwiceKey, m_countThroughCurvesTwice);
            return base.Write(writer);
        }

        /// <inheritdoc />
        public override bool Read(GH_IReader reader)
        {
            // Files that lack the key load with the mode on, matching the field's default.
            m_countThroughCurvesTwice = !reader.ItemExists(ComponentLang.GH_Connections_IncludeEndpointsTwiceKey) ||
                                        reader.GetBoolean(
                                            ComponentLang.GH_Connections_IncludeEndpointsTwiceKey);
            return base.Read(reader);
        }

        #endregion

        #region private functions

        /// <summary>
        /// Piecewise linear ramp: 0..0.5 blends blue into green and 0.5..1 blends green into red,
        /// so t = 0.5 gives exactly the green value.
        /// </summary>
        private static Color ColorFromNormalized(double t)
        {
            t = Math.Max(0.0, Math.Min(1.0, t));
            // interpolating through
            // blue  40 90 200
            // green 60 180 75
            // red   210 50 40
            return t < 0.5
                ? LerpColor(Color.FromArgb(40, 90, 200), Color.FromArgb(60, 180, 75), t / 0.5)
                : LerpColor(Color.FromArgb(60, 180, 75), Color.FromArgb(210, 50, 40), (t - 0.5) / 0.5);
        }

        /// <summary>
        /// Carries the interpolation factor for Lerp, which receives it by reference.
        /// </summary>
        private struct Lerper
        {
            public double Value;
        }

        private static Color LerpColor(Color a, Color b, double t)
        {
            var lerp = new Lerper
            {
                Value = t,
            };
            // The same factor is applied to each of the R, G and B channels; alpha stays at the
            // FromArgb default.
            return Color.FromArgb(Lerp(a.R, b.R, ref lerp), Lerp(a.G, b.G, ref lerp), Lerp(a.B, b.B, ref lerp));
        }

        private static int Lerp(int a, int b, ref Lerper t)
        {
            // Rounds to the nearest integer; with t between 0 and 1 the result stays between a and
            // b, so it stays within 0..255 for colour channels.
            return (int)Math.Round(a + ((b - a) * t.Value));
        }

        #endregion
    }
}
