/*
 * Passes closed curves and points to CurvePointProjector.Project and outputs the curves and
 * per-curve flags it returns, adding a note when its match count is zero. Input and output indices
 * are captured during registration and reused by SolveInstance.
 */
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using l10n = Localization.StringTable;

namespace Valdelio.Grasshopper.Components.Geometry;

public sealed class GH_ProjectCurvesToPoints : GH_ValdelioComponent
{
    /// <summary>
    /// Slots returned by the Add calls during registration; SolveInstance reads them, so it relies
    /// on registration having run first.
    /// </summary>
    private int _curvesIndex;
    private int _pointsIndex;
    private int _toleranceIndex;
    private int _outputCurvesIndex;
    private int _outputAffectedIndex;

    public GH_ProjectCurvesToPoints() : base(
        l10n.ProjectCurvesToPointsLabel(),
        l10n.ProjectCurvesToPointsNickname(),
        l10n.ProjectCurvesToPointsDescription(),
        l10n.GEOMETRY())
    {
    }

    public override Guid ComponentGuid => new Guid(l10n.ProjectCurvesToPointsGUID());

    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(l10n.IconProjectCurvesToPoints());

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        _curvesIndex = pManager.AddCurveParameter(l10n.ClosedCurves(), l10n.CachedText353(), l10n.Curves(), GH_ParamAccess.list);
        _pointsIndex = pManager.AddPointParameter(l10n.PointsParameterName(), l10n.CachedText401(), l10n.ProjectCurvesToPointsPointsDescription(), GH_ParamAccess.list);
        _toleranceIndex = pManager.AddNumberParameter(l10n.ToleranceTitle(), l10n.CachedText685(), l10n.ProjectCurvesToPointsToleranceDescription(), GH_ParamAccess.item, 0.0);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        _outputCurvesIndex = pManager.AddCurveParameter(l10n.ClosedCurves(), l10n.CachedText353(), l10n.ProjectCurvesToPointsModifiedCurvesDescription(), GH_ParamAccess.list);
        _outputAffectedIndex = pManager.AddBooleanParameter(l10n.SynergyDataSet(), l10n.TextValue267(), l10n.ProjectCurvesToPointsModifiedFlagsDescription(), GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        var curves = new List<Curve>();
        // A missing or empty curve list leaves every output unset.
        if (!da.GetDataList(_curvesIndex, curves) || curves.Count == 0)
        {
            return;
        }

        var points = new List<Point3d>();
        da.GetDataList(_pointsIndex, points);

        var tolerance = 0.0;
        // Tolerance is passed on unchanged, the default 0 included; no document fallback is
        // applied here.
        da.GetData(_toleranceIndex, ref tolerance);

        // Without points the curves pass through as they came, with one false flag per curve so
        // both lists stay the same length.
        if (points.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, l10n.ProjectCurvesToPointsNoPoints());
            da.SetDataList(_outputCurvesIndex, curves);
            da.SetDataList(_outputAffectedIndex, curves.Select(_ => false).ToList());
            return;
        }

        // affected and matchCount come back as out values, and the curve and flag lists are output
        // exactly as returned.
        var result = CurvePointProjector.Project(curves, points, tolerance, out var affected, out var matchCount);

        da.SetDataList(_outputCurvesIndex, result);
        da.SetDataList(_outputAffectedIndex, affected);

        // A zero match count still sets both outputs and only adds a blank-level note.
        if (matchCount == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, l10n.ProjectCurvesToPointsNoMatchFound());
        }
    }
}
