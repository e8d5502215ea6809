/*
 * Builds a structural analysis model from a Valdelio model wired into Grasshopper and publishes
 * both the assembled result and its pieces. SolveInstance reads the model, the two tolerances and
 * the reinforcement flag, and turns them into builder options. It then calls
 * AnalyticalModelBuilder.Build to get the analytical elements. Those elements are split by kind
 * into wall and slab areas, column and beam axes, and thicknesses and names. They are also passed
 * to AnalyticalModelAssembler.Assemble, and the two logs are merged after it. The index fields
 * recorded at registration link each parameter to the data access calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Metadata;
using Valdelio.Grasshopper.Properties;
using Valdelio.Grasshopper.Types;
using Valdelio.RhinoShared;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Valdelio.Core.Geometry;

namespace Valdelio.Grasshopper.Components.Analysis;

/// <summary>
/// Analytical model: builds the structural analysis model from a Valdelio model
/// and outputs the assembled model, wall and slab areas, column and beam axes,
/// thicknesses, element names and the build log.
/// </summary>
public sealed class GH_AnalyticalModel : GH_ValdelioComponent
{
    /// <summary>
    /// Input slot indices, captured from the return values of the Add calls in RegisterInputParams
    /// and read back in SolveInstance.
    /// </summary>
    int idxModel, idxLevelTolerance, idxPlanTolerance, idxReinforcement;
    /// <summary>
    /// Output slot indices. Their numbers follow the order in which RegisterOutputParams adds them,
    /// not the order of this declaration.
    /// </summary>
    int oModel, oWallAreas, oColumnAxes, oBeam, oNames, oSlabAreas, oThickness, oLog;


    /// <summary>
    /// Initializes a new instance of the GH_AnalyticalModel class.
    /// </summary>
    public GH_AnalyticalModel()
        : base(ComponentMetadata.AnalyticalModel.Name,
               ComponentMetadata.AnalyticalModel.Nickname,
               ComponentMetadata.AnalyticalModel.Description,
               ComponentMetadata.AnalyticalModel.RibbonCategory)
    {
    }

    public override Guid ComponentGuid => new Guid(ComponentMetadata.AnalyticalModel.Guid);
    protected override System.Drawing.Bitmap Icon => Resources.AnalyticalModel;
    /// <summary>
    /// Hidden exposure keeps the component off the ribbon tabs, though it can still be placed by
    /// search.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        idxModel = pManager.AddGenericParameter(ComponentMetadata.Model.Name, 
                                                ComponentMetadata.Model.Nickname,
                                                ComponentMetadata.Model.Description,
                                                GH_ParamAccess.item);
        // The default of 500 applies when nothing is wired. It becomes the builder's
        // LevelTolerance, and the closing coverage warning asks the user to raise it.
        idxLevelTolerance = pManager.AddNumberParameter(ComponentMetadata.SearchTolerance.Name,
                                                ComponentMetadata.SearchTolerance.Nickname,
                                                ComponentMetadata.SearchTolerance.Description,
                                                GH_ParamAccess.item, 500);
        // The default of 500 becomes the builder's PlanTolerance. Its raw value also scales the
        // assembler tolerance further down.
        idxPlanTolerance = pManager.AddNumberParameter(ComponentMetadata.Offset.Name,
                                                     ComponentMetadata.Offset.Nickname,
                                                     ComponentMetadata.Offset.Description,
                                                     GH_ParamAccess.item, 500);
        // False by default. SolveInstance negates it into SkipReinforcement, so reinforcement is
        // built only when this is true.
        idxReinforcement = pManager.AddBooleanParameter(ComponentMetadata.BuildReinforcement.Name,
                                                     ComponentMetadata.BuildReinforcement.Nickname,
                                                     ComponentMetadata.BuildReinforcement.Description,
                                                     GH_ParamAccess.item, false);
        // Marking the three settings optional lets the component solve with only a model wired,
        // using the registered defaults.
        pManager[idxLevelTolerance].Optional = true;
        pManager[idxPlanTolerance].Optional = true;
        pManager[idxReinforcement].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        oModel = pManager.AddGenericParameter(ComponentMetadata.Model.Name, 
                                                ComponentMetadata.Model.Nickname,
                                                ComponentMetadata.Model.Description,
                                                GH_ParamAccess.item);
        // Walls and slabs get separate outputs, even though both reuse the same AreaGeometry
        // metadata.
        oWallAreas = pManager.AddGeometryParameter(ComponentMetadata.AreaGeometry.Name, 
                                               ComponentMetadata.AreaGeometry.Nickname,
                                               ComponentMetadata.AreaGeometry.Description,
                                               GH_ParamAccess.list);
        oSlabAreas = pManager.AddGeometryParameter(ComponentMetadata.AreaGeometry.Name, 
                                               ComponentMetadata.AreaGeometry.Nickname,
                                               ComponentMetadata.AreaGeometry.Description,
                                               GH_ParamAccess.list);
        oColumnAxes = pManager.AddCurveParameter(ComponentMetadata.Arc.Name,
                                           ComponentMetadata.Arc.Nickname,
                                           ComponentMetadata.Arc.Description,
                                           GH_ParamAccess.list);
        oBeam = pManager.AddCurveParameter(ComponentMetadata.Beam.Name,
                                            ComponentMetadata.Beam.Nickname,
                                            ComponentMetadata.Beam.Description,
                                            GH_ParamAccess.list);
        // One thickness per wall or slab element that has an area, walls first and then slabs. It
        // is parallel to the names output.
        oThickness = pManager.AddNumberParameter(ComponentMetadata.Depth.Name,
                                             ComponentMetadata.Depth.Nickname,
                                             ComponentMetadata.Depth.Description,
                                             GH_ParamAccess.list);
        

        oNames = pManager.AddTextParameter(ComponentMetadata.Support.Name,
                                              ComponentMetadata.Support.Nickname,
                                              ComponentMetadata.Support.Description,
                                              GH_ParamAccess.list);
        oLog = pManager.AddTextParameter(ComponentMetadata.Log.Name,
                                          ComponentMetadata.Log.Nickname,
                                          ComponentMetadata.Log.Description,
                                          GH_ParamAccess.list);

    }

    protected override void SolveInstance(IGH_DataAccess da)
    {
        // When the guard reports false, the solve stops before any input is read and no outputs
        // are set.
        if (!PreviewGuard.EnsureAvailable(this)) 
            return;

        GH_Model? modelElem = null;
        // Both a failed read and a wrapper whose Value is null end the solve with a warning and
        // leave every output unset.
        if (!da.GetData(idxModel, ref modelElem) || modelElem?.Value is null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Provide a valid Valdelio model.");
            return;
        }
        // These initial values are overwritten by GetData, which also delivers the registered
        // defaults for unwired optional inputs.
        double levelTolerance = 500.0, planTolerance = 500.0;
        bool countReinforcement = false;
        da.GetData(idxLevelTolerance, ref levelTolerance);
        da.GetData(idxPlanTolerance, ref planTolerance);
        da.GetData(idxReinforcement, ref countReinforcement);

        // Non-positive tolerances fall back to 500, so a value of 0 or -10 becomes 500. Progress
        // text is always reported at the fixed fraction 0.5.
        var options = new Valdelio.RhinoShared.AnalyticalModelBuilder.Options
        {
            LevelTolerance = levelTolerance > 0 ? levelTolerance : 500.0,
            PlanTolerance = planTolerance > 0 ? planTolerance : 500.0,
            SkipReinforcement = !countReinforcement,
            Progress = s => ReportProgress(0.5, s)
        };

        AnalyticalModelBuilder.BuildResult result;
        List<AnalyticalModelBuilder.AnalyticalElement> wallElements, slabElements, all;
        AnalyticalModelAssembler.Result assembled;
        List<string> log;
        try
        {
            // Only exceptions from Build are turned into an error message here. The assembly step
            // below runs outside this try.
            result = AnalyticalModelBuilder.Build(modelElem.Value, SolidConvert.ToRhino, options);
        }
        catch (Exception e)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analytical build failed: " + e.Message);
            return;
        }

        // Wall and slab areas plus column and beam axes.
        wallElements = result.Elements.Where(a => a.Kind == AnalyticalModelBuilder.Kind.Wall && a.HasArea).ToList();
        // Elements without an area are dropped, so they appear in neither the area outputs nor the
        // thickness and name outputs.
        slabElements = result.Elements.Where(a => a.Kind == AnalyticalModelBuilder.Kind.Slab && a.HasArea).ToList();
        // Walls come before slabs, so index i of thickness and names matches wall area i for i
        // below the wall count, and slab areas after that.
        all = wallElements.Concat(slabElements).ToList();

        da.SetDataList(oWallAreas, wallElements.Select(a => a.AreaGeometry));
        da.SetDataList(oSlabAreas, slabElements.Select(a => a.AreaGeometry));
        // Column and beam elements with a null Axis are skipped, so these lists can be shorter
        // than the element counts.
        da.SetDataList(oColumnAxes, result.Elements
            .Where(a => a.Kind == AnalyticalModelBuilder.Kind.Column && a.Axis is not null)
            .Select(a => a.Axis!));
        da.SetDataList(oBeam, result.Elements
            .Where(a => a.Kind == AnalyticalModelBuilder.Kind.Beam && a.Axis is not null)
            .Select(a => a.Axis!));
        da.SetDataList(oThickness, all.Select(a => a.Thickness));
        da.SetDataList(oNames, all.Select(a => a.Name));



        // The mesh is named after the model plus "_mesh". The tolerance is 2% of the wired plan
        // tolerance with a floor of 1: 500 gives 10, and 20 gives 0.4, which is raised to 1. A
        // non-positive input also gives 1, because the 500 fallback is not applied here.
        assembled = AnalyticalModelAssembler.Assemble(result.Elements, $"{modelElem.Value.Name}_mesh",
            Math.Max(1.0, planTolerance * 0.02));
        da.SetData(oModel, new GH_Model(assembled.Model));

        // The builder log entries come first, followed by the assembler entries.
        log = new List<string>(result.Log);
        log.AddRange(assembled.Log);
        da.SetDataList(oLog, log);

        // Warn when too few vertical ends land on a slab.
        if (result.VerticalEnds > 0)
        {
            // The zero check above prevents division by zero. With 45 of 50 ends on a slab,
            // coverage is 90 and no warning is raised; 44 of 50 gives 88 and triggers the warning.
            double coverage = 100.0 * result.VerticalEndsOnSlab / result.VerticalEnds;
            if (coverage < 90.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Only {coverage:F0}% of vertical ends integrated onto a slab; raise Level tolerance.");
            }
        }
        // The summary under the component counts beams and shells as reported by the assembler,
        // not the lists output above.
        Message = $"{assembled.Beams} beams, {assembled.Shells} shells";
    }
}
