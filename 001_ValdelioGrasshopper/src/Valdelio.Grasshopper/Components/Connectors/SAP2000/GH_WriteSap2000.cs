/*
 * Writes a structural model from the generic input to a SAP2000 text file and outputs the written
 * path and a status line. Writing happens only when the Write toggle is true or the Write button
 * has set a one-shot flag. Before writing, the code resolves the output path, optionally merges
 * nodes closer than a tolerance, and adds load combinations parsed from CSV text. Lengths are
 * scaled from the model units to metres. A warning appears when the supports use more than one
 * distinct freedom case.
 */
using System;
using System.Linq;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Sap2000;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Localization;

namespace Valdelio.Grasshopper.Components.Connectors.SAP2000
{
    /// <summary>
    /// Writes a <see cref="StructuralModel"/> to a SAP2000 text file, optionally
    /// merging coincident nodes and adding load combinations.
    /// </summary>
    public sealed class GH_WriteSap2000 : GH_ValdelioComponent
    {
        /// <summary>
        /// Slot positions recorded at registration and used by SolveInstance to read inputs and set
        /// outputs.
        /// </summary>
        private int iModelIndex, iFilePathIndex, iWriteIndex, iMergeToleranceIndex, iCombinationsIndex;
        private int oFilePathIndex, oStatusIndex;
        /// <summary>
        /// One-shot flag set by the Write button and cleared at the start of the next
        /// SolveInstance.
        /// </summary>
        private bool writeRequested;

        public GH_WriteSap2000()
            : base(StringTable.WriteComponentName(), StringTable.WriteComponentNickname(), StringTable.WriteComponentDescription(), StringTable.Sap2000Category())
        { }

        public override Guid ComponentGuid => new(StringTable.WriteComponentGuid());

        protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.WriteIconFile());

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override void CreateAttributes()
        {
            m_attributes = new ActionButtonsComponentAttributes(this, new (string, Action)[]
            {
                (StringTable.SelectFolderButton(), SelectFolder),
                (StringTable.WriteButton(), RequestWrite)
            });
        }

        public void SelectFolder() => ConnectFolderToInput(iFilePathIndex);
        public void RequestWrite() { writeRequested = true; ExpireSolution(true); }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            iModelIndex = pManager.AddGenericParameter(StringTable.TextValue100(), StringTable.TextValue171(), StringTable.ModelInputDescription(), GH_ParamAccess.item);
            iFilePathIndex = pManager.AddTextParameter(StringTable.OutputPathInputName(), StringTable.TextValue291(), StringTable.OutputPathInputDescription(), GH_ParamAccess.item);
            // The path may be left empty; TryGetOutputPath gets it either way, along with the
            // model and a default name string, and resolves the target.
            pManager[iFilePathIndex].Optional = true;
            iWriteIndex = pManager.AddBooleanParameter(StringTable.WriteButton(), StringTable.CachedText580(), StringTable.WriteInputDescription(), GH_ParamAccess.item, false);
            // The default tolerance of 0 leaves merging off.
            iMergeToleranceIndex = pManager.AddNumberParameter(StringTable.MergeToleranceInputName(), StringTable.CachedText401(), StringTable.MergeToleranceInputDescription(), GH_ParamAccess.item, 0.0);
            pManager[iMergeToleranceIndex].Optional = true;
            iCombinationsIndex = pManager.AddTextParameter(StringTable.CombinationsParamName(), StringTable.CombinationsInputNickname(), StringTable.CombinationsInputDescription(), GH_ParamAccess.item);
            pManager[iCombinationsIndex].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            oFilePathIndex = pManager.AddTextParameter(StringTable.WrittenPathOutputName(), StringTable.TextValue265(), StringTable.WrittenPathOutputDescription(), GH_ParamAccess.item);
            oStatusIndex = pManager.AddTextParameter(StringTable.LookupString826(), StringTable.LookupString827(), StringTable.StatusOutputDescription(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            if (!PreviewGuard.EnsureAvailable(this)) return;

            // Consumed before any early return, so one click produces at most one write attempt.
            bool write = writeRequested;
            writeRequested = false;

            IGH_Goo goo = null;
            // GetData results are not checked here, so missing inputs keep the defaults set above:
            // null goo, an empty path, false and 0.0.
            da.GetData(iModelIndex, ref goo);
            string filePath = string.Empty;
            bool initiated = false;
            double mergeTolerance = 0.0;
            da.GetData(iFilePathIndex, ref filePath);
            da.GetData(iWriteIndex, ref initiated);
            da.GetData(iMergeToleranceIndex, ref mergeTolerance);

            // A true Write toggle rewrites the file on every solve; otherwise only a button press
            // continues.
            if (!initiated && !write) return;

            StructuralModel model = ModelHelper.GetModel(goo);
            if (model is null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.InvalidModelMessage());
                return;
            }

            // Counts distinct FreedomCase values among the supports. Two or more trigger the
            // warning, while a model with no supports gives 0 and no warning.
            int distinctFreedomCases = model.Supports.Select(s => s.FreedomCase).Distinct().Count();
            if (distinctFreedomCases > 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{StringTable.RestraintCasesWarningPrefix()}{distinctFreedomCases}{StringTable.RestraintCasesWarningSuffix()}");

            // When no path can be resolved, the helper's error text is shown and nothing is
            // written.
            if (!ModelHelper.TryGetOutputPath(filePath, model, StringTable.LookupString958(), out string resolvedPath, out string error))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                return;
            }

            string mergeReport = string.Empty;
            int mergedNodes = 0, collapsedElements = 0;
            // Only a positive tolerance merges, so zero or negative values write the model
            // unchanged. The merge result replaces the model used from here on.
            if (mergeTolerance > 0.0)
            {
                model = StructuralModel.NodeMerger.Merge(model, mergeTolerance, out mergedNodes, out collapsedElements, PointCullMode.Oldest);
                if (mergedNodes > 0)
                {
                    string nodesPart = $"{StringTable.MergedNodesPrefix()}{mergedNodes}{StringTable.MergedNodesToleranceText()}{mergeTolerance}";
                    string collapsedPart = collapsedElements <= 0 ? StringTable.TextValue62() : $"{StringTable.MergedPointsPrefix()}{collapsedElements}{StringTable.MergedPointsSuffix()}";
                    mergeReport = nodesPart + collapsedPart + StringTable.SentenceEnd();
                }
            }

            var options = new Sap2000WriteOptions { ModelLengthToMetres = ModelHelper.GetModelUnitScaleToMeters() };

            string combinationsCsv = string.Empty;
            // Combinations are read only after the model and path checks have passed. Blank text
            // is skipped entirely.
            da.GetData(iCombinationsIndex, ref combinationsCsv);
            if (!string.IsNullOrWhiteSpace(combinationsCsv))
            {
                LoadCombinationTable combinations = LoadCombinationTable.FromCsv(combinationsCsv);
                // CSV that parses to no combinations raises a warning, but the write still goes
                // ahead without them.
                if (combinations.Combinations.Count == 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.EmptyCombinationsWarning());
                options.Combinations.AddRange(combinations.Combinations);
            }

            try
            {
                // Both serialising and the file write sit inside the try, so a failure in either
                // becomes an error message and no outputs are set.
                string content = Sap2000Writer.Write(model, options);
                System.IO.File.WriteAllText(resolvedPath, content);

                da.SetData(oFilePathIndex, resolvedPath);
                // The joint and element counts come from the model after any merge, so they
                // reflect what was written.
                da.SetData(oStatusIndex, $"{StringTable.WrittenJointsPrefix()}{model.Nodes.Count}{StringTable.WrittenElementsPrefix()}{model.Elements.Count}{StringTable.WrittenFilePrefix()}{System.IO.Path.GetFileName(resolvedPath)}{StringTable.SentenceEnd()}{mergeReport}");

                Message = StringTable.WrittenMessage();
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.WriteErrorPrefix() + ex.Message);
            }
        }
    }
}
