/*
 * Unpacks a structural model received on the single input into nine output lists: nodes,
 * materials, properties, line elements, area elements, solids, supports, loads and load cases.
 * RegisterInputParams and RegisterOutputParams store the index each parameter receives, and
 * SolveInstance reads and writes through those stored indices. Line and area elements are
 * converted using a length scale taken from the active Rhino document. Solids are wrapped as they
 * are, and supports and loads are converted without a scale. When the input carries no model, an
 * error is raised and no output is set.
 */
using System;
using System.Drawing;
using System.Linq;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using Localization;
using Rhino;
using GH_IO.Serialization;

namespace Valdelio.Grasshopper.Components.Model;

/// <summary>
///     A Grasshopper component to deconstruct a model.
/// </summary>
public sealed class GH_DeconstructModel : GH_ValdelioComponent
{
    /// <summary>
    /// Grasshopper calls the register methods before SolveInstance, and they set these indices.
    /// Each index is the position returned for its parameter, so the outputs are numbered 0 to 8 in
    /// the order they are registered, starting with nodes.
    /// </summary>
    private int _indexInputModel;
    private int _indexOutputAreaElements;
    private int _indexOutputLineElements;
    private int _indexOutputLoadCases;
    private int _indexOutputLoads;
    private int _indexOutputMaterials;
    private int _indexOutputNodes;
    private int _indexOutputProperties;
    private int _indexOutputSolids;
    private int _indexOutputSupports;

    /// <summary>
    ///     Initializes a new instance of the GH_DeconstructModel class.
    /// </summary>
    public GH_DeconstructModel()
        : base(
            StringTable.LookupString786(),
            StringTable.LookupString787(),
            StringTable.LookupString788(),
            StringTable.LookupString751())
    {
    }

    /// <summary>
    /// Grasshopper identifies the component type in saved definitions by this GUID, so it must stay
    /// constant for existing files to find the component.
    /// </summary>
    public override Guid ComponentGuid => new(StringTable.LookupString789());


    ///<summary>Provides an icon for the component.</summary>
    protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.LookupString790());

    public override GH_Exposure Exposure => GH_Exposure.primary;

    /// <summary>
    ///     Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // The model arrives through a generic item parameter, so SolveInstance depends on
        // DA.GetData converting the input into a GH_Model. It handles a false result the same way
        // as a missing input.
        _indexInputModel = pManager.AddGenericParameter(
            StringTable.TextValue100(),
            StringTable.TextValue171(),
            StringTable.LookupString791(),
            GH_ParamAccess.item);
    }

    /// <summary>
    ///     Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        _indexOutputNodes = pManager.AddGenericParameter(
            StringTable.LookupString792(),
            StringTable.LookupString793(),
            StringTable.LookupString792(),
            GH_ParamAccess.list);

        _indexOutputMaterials = pManager.AddGenericParameter(
            StringTable.LookupString794(),
            StringTable.LookupString795(),
            StringTable.LookupString794(),
            GH_ParamAccess.list);

        _indexOutputProperties = pManager.AddGenericParameter(
            StringTable.LookupString796(),
            StringTable.LookupString797(),
            StringTable.LookupString798(),
            GH_ParamAccess.list);

        _indexOutputLineElements = pManager.AddGenericParameter(
            StringTable.LookupString799(),
            StringTable.LookupString800(),
            StringTable.LookupString801(),
            GH_ParamAccess.list);

        _indexOutputAreaElements = pManager.AddGenericParameter(
            StringTable.LookupString802(),
            StringTable.CachedText693(),
            StringTable.LookupString803(),
            GH_ParamAccess.list);

        _indexOutputSolids = pManager.AddGenericParameter(
            StringTable.LookupString804(),
            StringTable.CachedText509(),
            StringTable.LookupString805(),
            GH_ParamAccess.list);

        _indexOutputSupports = pManager.AddGenericParameter(
            StringTable.CachedText619(),
            StringTable.CachedText620(),
            StringTable.LookupString806(),
            GH_ParamAccess.list);

        _indexOutputLoads = pManager.AddGenericParameter(
            StringTable.TextValue112(),
            StringTable.CachedText622(),
            StringTable.LookupString807(),
            GH_ParamAccess.list);

        _indexOutputLoadCases = pManager.AddGenericParameter(
            StringTable.LookupString808(),
            StringTable.LookupString809(),
            StringTable.LookupString810(),
            GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        GH_Model? inputModel = null;
        // A failed read and a wrapper whose Value is null both end here. Returning before any
        // SetDataList call leaves every output empty for this solve.
        if (!DA.GetData(_indexInputModel, ref inputModel) || inputModel?.Value == null)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Error,
                StringTable.LookupString811());
            return;
        }

        StructuralModel model = inputModel.Value;
        // The scale is computed once per solve and shared by both element conversions below.
        double unitScale = DocumentUnitScale();

        DA.SetDataList(_indexOutputNodes, model.Nodes.Select(n => new GH_Node(n)));
        DA.SetDataList(_indexOutputMaterials, model.Materials.Select(m => new GH_Material(m)));
        DA.SetDataList(_indexOutputProperties, model.Properties.Select(p => new GH_Section(p)));
        // Line and area elements go through ToAssignment together with unitScale. Solids below are
        // wrapped directly, and supports and loads use the overload that takes no scale.
        DA.SetDataList(
            _indexOutputLineElements,
            model.LineElements.Select(e => new GH_GeometryAssignment(ModelAssignments.ToAssignment(e, unitScale))));
        DA.SetDataList(
            _indexOutputAreaElements,
            model.AreaElements.Select(e => new GH_GeometryAssignment(ModelAssignments.ToAssignment(e, unitScale))));
        DA.SetDataList(
            _indexOutputSolids,
            model.Solids.Select(e => new GH_GeometryAssignment(e)));
        DA.SetDataList(
            _indexOutputSupports,
            model.Supports.Select(s => new GH_GeometryAssignment(ModelAssignments.ToAssignment(s))));
        DA.SetDataList(
            _indexOutputLoads,
            model.Loads.Select(l => new GH_GeometryAssignment(ModelAssignments.ToAssignment(l))));
        // LoadCases is called as a method on the model, unlike the other outputs, which read
        // stored collections, so it runs again on each solve.
        DA.SetDataList(
            _indexOutputLoadCases,
            model.LoadCases().Select(lc => new GH_LoadCase(lc)));
    }

    /// <summary>
    ///     Returns the scale from millimetres to the model units of the active document, or 1 without a document.
    /// </summary>
    private static double DocumentUnitScale()
    {
        RhinoDoc rhinoDoc = RhinoDoc.ActiveDoc;
        // RhinoMath.UnitScale returns the factor that converts a length from the first unit system
        // to the second. For a document in metres it is 0.001, and for one in millimetres it is
        // 1.0. With no active document, the factor 1.0 means no conversion is applied.
        return rhinoDoc != null
            ? RhinoMath.UnitScale(Rhino.UnitSystem.Millimeters, rhinoDoc.ModelUnitSystem)
            : 1.0;
    }
}
