/*
 * Reads a structural model, optional load combinations, limits and a section catalogue filter,
 * then runs the converged section optimiser and splits its result across several output lists. The
 * registration methods store each parameter's index in a field, and SolveInstance reads inputs and
 * writes outputs through those indices. Data flows from the model, combinations and units, through
 * catalogue resolution, into SectionOptimizer.OptimizeConverged, then into the outputs and runtime
 * messages. The element id, category, section and utilisation outputs are all projected from the
 * same Choices list, so position i in each list describes the same element.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Valdelio.Core.Analysis;
using Valdelio.Core.Loads;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Components.Analysis
{
    /// <summary>
    /// Smallest-section optimisation for a steel-section model, driven by
    /// <see cref="SectionOptimizer.OptimizeConverged"/>: reports the chosen section,
    /// category and utilisation per element together with the beam and column sections.
    /// </summary>
    public sealed class GH_OptimizeSections : GH_ValdelioComponent
    {
        /// <summary>
        /// Input parameter indices as returned by the parameter manager during registration;
        /// SolveInstance reads through these fields, so reordering the Add calls keeps reads
        /// consistent.
        /// </summary>
        private int inModel;
        private int inCombos;
        private int inMargin;
        private int inMaxBeamSections;
        private int inMaxColumnSections;
        private int inCatalog;
        private int inMaxIterations;
        private int inMillimetresPerUnit;

        /// <summary>
        /// Output parameter indices, captured the same way as the input indices and used by the
        /// SetData and SetDataList calls.
        /// </summary>
        private int outModel;
        private int outResults;
        private int outElementIds;
        private int outCategory;
        private int outSection;
        private int outUtilisation;
        private int outBeamSections;
        private int outColumnSections;
        private int outReport;

        public GH_OptimizeSections()
            : base(Strings.GH_OptimizeSectionsName, Strings.GH_OptimizeSectionsNickname, Strings.GH_OptimizeSectionsDescription, Strings.GH_OptimizeCategory)
        {
        }

        public override Guid ComponentGuid => new Guid(Strings.GH_OptimizeSections_GUID);

        protected override Bitmap Icon => new Bitmap(global::Valdelio.Grasshopper.Properties.Resources.OptimizeStiffness);

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar ribbon while still letting it be
        /// used.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            inModel = pManager.AddGenericParameter(Strings.GH_ModelObjectsParameterName, Strings.FEMModelParameterNickname, Strings.GH_ModelObjectsParameterDescription, GH_ParamAccess.item);
            inCombos = pManager.AddGenericParameter(Strings.GH_LoadCombinationsParameterName, Strings.GH_LoadCombinationsParameterNickname, Strings.GH_LoadCombinationsParameterDescription, GH_ParamAccess.list);
            inMargin = pManager.AddNumberParameter(Strings.GH_UtilisationMarginName, Strings.GH_UtilisationMarginNickname, Strings.GH_UtilisationMarginDescription, GH_ParamAccess.item, 0.1);
            inMaxBeamSections = pManager.AddIntegerParameter(Strings.GH_BeamSectionCountName, Strings.GH_BeamSectionCountNickname, Strings.GH_BeamSectionCountDescription, GH_ParamAccess.item, 1);
            inMaxColumnSections = pManager.AddIntegerParameter(Strings.GH_ColumnSectionCountName, Strings.GH_ColumnSectionCountNickname, Strings.GH_ColumnSectionCountDescription, GH_ParamAccess.item, 1);
            inCatalog = pManager.AddTextParameter(Strings.GH_CatalogName, Strings.GH_CatalogNickname, Strings.GH_CatalogDescription, GH_ParamAccess.list);
            inMaxIterations = pManager.AddIntegerParameter(Strings.GH_MaxIterationsName, Strings.GH_MaxIterationsNickname, Strings.GH_MaxIterationsDescription, GH_ParamAccess.item, 5);
            // No default is registered here, so an empty input makes GetData fail and the document
            // unit is used instead.
            inMillimetresPerUnit = pManager.AddNumberParameter(Strings.GH_MillimetresPerUnitName, Strings.GH_MillimetresPerUnitNickname, Strings.GH_MillimetresPerUnitDescription, GH_ParamAccess.item);

            pManager[inCombos].Optional = true;
            pManager[inMargin].Optional = true;                            // defaults to 0.1
            pManager[inMaxBeamSections].Optional = true;                   // defaults to 1
            pManager[inMaxColumnSections].Optional = true;                 // defaults to 1
            pManager[inCatalog].Optional = true;
            pManager[inMaxIterations].Optional = true;                     // defaults to 5
            pManager[inMillimetresPerUnit].Optional = true;                // defaults to the Rhino document unit
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            outModel = pManager.AddGenericParameter(Strings.GH_ModelObjectsParameterName, Strings.FEMModelParameterNickname, Strings.ModelOutParameterDescription, GH_ParamAccess.item);
            outResults = pManager.AddGenericParameter(Strings.GH_AnalysisResultsParameterName, Strings.GH_AnalysisResultsParameterNickname, Strings.GH_AnalysisResultsParameterDescription, GH_ParamAccess.list);
            outElementIds = pManager.AddIntegerParameter(Strings.GH_OptimizeElementIdsName, Strings.GH_OptimizeElementIdsNickname, Strings.GH_OptimizeElementIdsDescription, GH_ParamAccess.list);
            outCategory = pManager.AddTextParameter(Strings.GH_OptimizeMemberCategoryName, Strings.GH_OptimizeMemberCategoryNickname, Strings.GH_OptimizeMemberCategoryDescription, GH_ParamAccess.list);
            outSection = pManager.AddTextParameter(Strings.GH_OptimizeChosenSectionName, Strings.GH_OptimizeChosenSectionNickname, Strings.GH_OptimizeChosenSectionDescription, GH_ParamAccess.list);
            outUtilisation = pManager.AddNumberParameter(Strings.GH_OptimizeUtilisationName, Strings.GH_OptimizeUtilisationNickname, Strings.GH_OptimizeUtilisationDescription, GH_ParamAccess.list);
            outBeamSections = pManager.AddTextParameter(Strings.GH_OptimizeBeamSectionsName, Strings.GH_OptimizeBeamSectionsNickname, Strings.GH_OptimizeBeamSectionsDescription, GH_ParamAccess.list);
            outColumnSections = pManager.AddTextParameter(Strings.GH_OptimizeColumnSectionsName, Strings.GH_OptimizeColumnSectionsNickname, Strings.GH_OptimizeColumnSectionsDescription, GH_ParamAccess.list);
            outReport = pManager.AddTextParameter(Strings.GH_OptimizeReportName, Strings.GH_OptimizeReportNickname, Strings.GH_OptimizeReportDescription, GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            GH_Model model = null;
            // A missing input and a wrapper with a null Value are handled alike: a warning is
            // raised and every output stays empty.
            if (!da.GetData(inModel, ref model) || model?.Value == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Strings.MsgMissingModelOutput);
                return;
            }

            StructuralModel structuralModel = model.Value;
            var comboInputs = new List<IGH_Goo>();
            da.GetDataList(inCombos, comboInputs);
            // When the optional input is empty, an empty list is passed on to the optimiser.
            List<LoadCombination> combos = LoadConverters.CollectLoadCombinations(comboInputs);
            // Locals are seeded with the same defaults as the registration, because GetData leaves
            // the variable unchanged when it returns no value.
            double margin = 0.1;
            int maxBeamSections = 1;
            int maxIterations = 5;
            da.GetData(inMargin, ref margin);
            da.GetData(inMaxBeamSections, ref maxBeamSections);
            da.GetData(inMaxIterations, ref maxIterations);
            double mpu = 0;
            // The mpu > 0 guard means 0, a negative value or a missing input all fall back to the
            // document scale; for example, mpu = 1000 builds SolverUnits(1000), while mpu = -5
            // uses MillimetresPerModelUnit().
            var units = da.GetData(inMillimetresPerUnit, ref mpu) && mpu > 0
                ? new SolverUnits(mpu)
                : new SolverUnits(ComponentUI.GH_ValdelioComponent.MillimetresPerModelUnit());

            // Catalog filter: exact designations, otherwise every catalogue entry matching the key.
            var catalogue = new List<string>();
            da.GetDataList(inCatalog, catalogue);
            var catalogueSections = new List<CrossSection>();
            var seenDes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Each key is tried first as an exact designation; otherwise every entry matching the
            // key is added. The case-insensitive set drops repeats, so "HEA200" followed by
            // "hea200", or an exact key also covered by a wider key, is added only once, in the
            // order first seen.
            foreach (string key in catalogue)
            {
                string k = key?.Trim();
                // Blank or null entries are skipped and do not count as unmatched keys.
                if (string.IsNullOrWhiteSpace(k)) continue;
                if (SectionCatalog.TryGet(k, out var exact))
                {
                    if (seenDes.Add(exact.Designation)) catalogueSections.Add(exact);
                    continue;
                }
                foreach (var cs in SectionCatalog.All(k))
                    if (seenDes.Add(cs.Designation)) catalogueSections.Add(cs);
            }
            // The warning fires only when keys were given and none resolved; an empty selection is
            // then passed as null, the same as giving no filter.
            if (catalogue.Count > 0 && catalogueSections.Count == 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Strings.GH_OptimizeCatalogNoMatch);

            SectionOptimization optimization;
            try
            {
                int maxColumnSections = 1;
                da.GetData(inMaxColumnSections, ref maxColumnSections);
                // Only AnalysisException is caught below. Any other exception from the optimiser
                // propagates out of SolveInstance.
                optimization = SectionOptimizer.OptimizeConverged(
                    structuralModel, units, combos,
                    catalogueSections.Count > 0 ? catalogueSections : null,
                    margin, maxBeamSections, maxColumnSections, maxIterations,
                    null, 0.7);
            }
            catch (AnalysisException exception)
            {
                // The exception text becomes the error message, and no outputs are set.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, exception.Message);
                return;
            }

            // If the optimiser returns no model, the input model is output instead, and every
            // result below is bound to that same model.
            var optimizedModel = optimization.Model ?? structuralModel;
            da.SetData(outModel, new GH_Model(optimizedModel));
            // Each result tuple is unpacked with Item2 and Item1 into AnalysisData, tied to
            // optimizedModel and the units chosen above.
            da.SetDataList(outResults, optimization.Results.Select(s =>
                new GH_AnalysisResult(new AnalysisData(optimizedModel, s.Item2, units, s.Item1))));
            da.SetDataList(outElementIds, optimization.Choices.Select(a => a.ElementId));
            da.SetDataList(outCategory, optimization.Choices.Select(a => a.Category.ToString()));
            // An element with no chosen section gets placeholder text instead of null, which keeps
            // this list the same length as the element id list.
            da.SetDataList(outSection, optimization.Choices.Select(a => a.Section?.StandardName ?? Strings.GH_OptimizeNoSectionChosen));
            da.SetDataList(outUtilisation, optimization.Choices.Select(a => a.Utilisation));
            da.SetDataList(outBeamSections, optimization.BeamSections.Select(a => a.StandardName));
            da.SetDataList(outColumnSections, optimization.ColumnSections.Select(a => a.StandardName));
            da.SetDataList(outReport, optimization.Report);
            // The converged case uses the localised format string with the iteration count, while
            // the non-converged case shows only the count.
            Message = optimization.Converged
                ? string.Format(Strings.GH_OptimizeConvergedMessage, optimization.Iterations)
                : $"{optimization.Iterations} iterations";
            // The remark needs both non-convergence and at least one choice, so an optimisation
            // that chose nothing raises no cap remark.
            if (!optimization.Converged && optimization.Choices.Count > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"Optimisation reached the iteration cap ({optimization.Iterations}) without converging. " +
                    "The last pass still changed sections, so the design may be unstable. " +
                    "Monitor convergence, or re-run with a higher cap to settle.");
            }
            // One warning covers all insufficient elements, whatever their number.
            if (optimization.Choices.Any(a => a.Insufficient))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Strings.MsgInsufficientSections);
            }
            // The remark reports how many choices have BucklingGoverns set, counted over the same
            // Choices list used for the outputs.
            if (optimization.Choices.Any(a => a.BucklingGoverns))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"{optimization.Choices.Count(a => a.BucklingGoverns)} element/classification groups show buckling governing; the largest available sections were chosen - verify EN 1993-1-1 buckling or use a stockier section.");
            }
        }
    }
}
