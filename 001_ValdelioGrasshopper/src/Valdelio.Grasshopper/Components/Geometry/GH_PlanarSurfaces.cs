/*
 * Turns a list of closed planar curves into planar Breps and outputs them with their outer and
 * inner boundary loops as curves. SolveInstance drops open and non-planar curves with counted
 * warnings, groups the rest by shared plane through PlanesMatch, and calls Brep.CreatePlanarBreps
 * once per group so curves on one plane can form faces with holes. A closing message reports how
 * many groups, surfaces and inner loops resulted.
 */
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using l10n = Localization.StringTable;

namespace Valdelio.Grasshopper.Components.Geometry;

public sealed class GH_PlanarSurfaces : GH_ValdelioComponent
{
    public GH_PlanarSurfaces() : base(
        l10n.PlanarSurfacesLabel(),
        l10n.PlanarSurfacesNickname(),
        l10n.PlanarSurfacesDescription(),
        l10n.Utility())
    {
    }

    public override Guid ComponentGuid => new Guid(l10n.PlanarSurfacesGUID());

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(l10n.IconPlanarSurfaces());

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddCurveParameter(l10n.ClosedCurves(), l10n.ClosedCurves(), l10n.PlanarSurfacesClosedCurvesDescription(), GH_ParamAccess.list);
        pManager.AddNumberParameter(l10n.ToleranceTitle(), l10n.ToleranceTitle(), l10n.PlanarSurfacesToleranceDescription(), GH_ParamAccess.item, 0);
        pManager[1].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddBrepParameter(l10n.Surfaces(), l10n.CachedText612(), l10n.PlanarSurfacesOutputSurfacesDescription(), GH_ParamAccess.list);
        pManager.AddCurveParameter(l10n.OuterLoop(), l10n.CachedText459(), l10n.PlanarSurfacesOutputOuterLoopDescription(), GH_ParamAccess.list);
        pManager.AddCurveParameter(l10n.InnerLoop(), l10n.InnerLoopNickname(), l10n.PlanarSurfacesOutputInnerLoopDescription(), GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        var curves = new List<Curve>();
        // With no curve data every output is left unset.
        if (!da.GetDataList(0, curves))
        {
            return;
        }

        var tolerance = 0.0;
        da.GetData(1, ref tolerance);

        // A tolerance of 0 or less, which is the default, falls back to the active document's
        // absolute tolerance, or 0.001 when there is no document.
        if (tolerance <= 0.0)
        {
            tolerance = Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;
        }

        // Angle tolerance comes from the document, else 1 degree converted to radians; it only
        // feeds PlanesMatch.
        var angleTolerance = Rhino.RhinoDoc.ActiveDoc?.ModelAngleToleranceRadians
            ?? Rhino.RhinoMath.ToRadians(1.0);

        // Phase 1: remove non-closed curves and curves without a plane.
        var planarCurves = new List<(Curve Curve, Plane Plane)>();
        var nonClosedCount = 0;
        var noPlaneCount = 0;

        foreach (var curve in curves)
        {
            // Null items are skipped without being counted in either warning.
            if (curve is null)
            {
                continue;
            }

            if (!curve.IsClosed)
            {
                nonClosedCount++;
                continue;
            }

            // Curves that are not planar within the tolerance are dropped and counted.
            if (!curve.TryGetPlane(out var plane, tolerance))
            {
                noPlaneCount++;
                continue;
            }

            planarCurves.Add((curve, plane));
        }

        if (nonClosedCount > 0)
        {
            // Message is the count followed by the localized text, so 3 open curves give "3"
            // joined to that text.
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Warning,
                $"{nonClosedCount}{l10n.PlanarSurfacesNonClosedRemoved()}");
        }

        if (noPlaneCount > 0)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Warning,
                $"{noPlaneCount}{l10n.PlanarSurfacesNoPlaneRemoved()}");
        }

        // If no curve survived filtering, the outputs stay unset.
        if (planarCurves.Count == 0)
        {
            return;
        }

        // Phase 2: group curves into families sharing the same plane (within tolerance and angle tolerance).
        var groups = new List<(Plane Plane, List<Curve> Curves)>();
        foreach (var (curve, plane) in planarCurves)
        {
            // First-match grouping: each group keeps the plane of its first curve and later curves
            // are compared only against that plane, so the grouping can depend on input order.
            var matchIndex = groups.FindIndex(g => PlanesMatch(g.Plane, plane, tolerance, angleTolerance));
            if (matchIndex < 0)
            {
                groups.Add((plane, new List<Curve> { curve }));
            }
            else
            {
                groups[matchIndex].Curves.Add(curve);
            }
        }

        // Phase 3: build Breps from each plane group (each group may contain outer loops and holes).
        var outputBreps = new List<Brep>();
        var outputOuterCurves = new List<Curve>();
        var outputInnerCurves = new List<Curve>();

        foreach (var (_, groupCurves) in groups)
        {
            // A null result drops that group's surfaces, though the group still counts toward the
            // group total in the summary.
            var breps = Brep.CreatePlanarBreps(groupCurves, tolerance);
            if (breps is null)
            {
                continue;
            }

            foreach (var brep in breps)
            {
                outputBreps.Add(brep);

                foreach (var loop in brep.Loops)
                {
                    // Loops of any other type are not exported.
                    if (loop.LoopType == BrepLoopType.Outer)
                    {
                        outputOuterCurves.Add(loop.To3dCurve());
                    }
                    else if (loop.LoopType == BrepLoopType.Inner)
                    {
                        outputInnerCurves.Add(loop.To3dCurve());
                    }
                }
            }
        }

        if (outputBreps.Count == 0)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Warning,
                l10n.PlanarSurfacesNoValidSurface());
        }
        else
        {
            // Blank-level summary of group, surface and inner loop counts, each followed by its
            // localized text.
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Blank,
                $"{groups.Count}{l10n.PlanarSurfacesFamiliesDetected()}" +
                $"{outputBreps.Count}{l10n.PlanarSurfacesSurfacesBuilt()}" +
                $"{outputInnerCurves.Count}{l10n.PlanarSurfacesInnerLoops()}");
        }

        da.SetDataList(0, outputBreps);
        da.SetDataList(1, outputOuterCurves);
        da.SetDataList(2, outputInnerCurves);
    }

    /// <summary>
    /// Planes match when their normals are parallel or opposite within the angle tolerance, tested
    /// as |dot| &gt;= cos(angle), and b's origin lies within posTolerance of plane a. Example: at 1
    /// degree the cosine is about 0.99985, so normals about 2 degrees apart fail.
    /// </summary>
    private static bool PlanesMatch(Plane a, Plane b, double posTolerance, double angleTolerance)
    {
        if (Math.Abs(a.ZAxis * b.ZAxis) < Math.Cos(angleTolerance))
        {
            return false;
        }

        return Math.Abs(a.DistanceTo(b.Origin)) <= posTolerance;
    }
}
