/*
 * Imports a SAP2000 file into a structural model and sends it out with a summary, the importer's
 * warnings, the load combinations as CSV, and shell meshes with their area property names. A solve
 * only imports when the Read toggle is true or a button has set a one-shot flag; SolveInstance
 * clears the flags at its start. The bake button also imports, then bakes the model into the
 * active Rhino document and reports progress through ReportBakeProgress. The active document's
 * model units are turned into a millimetre scale for the importer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Sap2000;
using Valdelio.Core.StructuralModels;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Types;
using Valdelio.RhinoShared;
using Localization;

namespace Valdelio.Grasshopper.Components.Connectors.SAP2000
{
    /// <summary>
    /// Reads a SAP2000 model file and optionally bakes the imported model into the active Rhino document.
    /// </summary>
    public sealed class GH_ReadSap2000 : GH_ValdelioComponent
    {
        /// <summary>
        /// Slot positions recorded during parameter registration and read back in SolveInstance to
        /// address each input and output.
        /// </summary>
        private int iFilePathIndex, iReadIndex, iIncludeAreasIndex;
        private int oModelIndex, oSummaryIndex, oWarningsIndex, oCombinationsIndex, oShellMeshesIndex, oAreaPropertiesIndex;
        /// <summary>
        /// One-shot flags set by the button actions. They are consumed by the next SolveInstance,
        /// so one click causes one import whatever its outcome.
        /// </summary>
        private bool readRequested;
        private bool bakeRequested;

        public GH_ReadSap2000()
            : base(StringTable.ReadComponentName(), StringTable.ReadComponentNickname(), StringTable.ReadComponentDescription(), StringTable.Sap2000Category())
        { }

        public override Guid ComponentGuid => new(StringTable.ReadComponentGuid());

        protected override Bitmap Icon => ResourceBitmaps.LoadBitmap(StringTable.ReadIconFile()) ??
                                          ResourceBitmaps.LoadBitmap(StringTable.CapsuleIconFile());

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override void CreateAttributes()
        {
            // Pairs each button label with its action; pressing a button runs that method on this
            // component.
            m_attributes = new ActionButtonsComponentAttributes(this, new (string, Action)[]
            {
                (StringTable.TextValue262(), SelectFile),
                (StringTable.TextValue263(), RequestRead),
                (StringTable.TextValue264(), RequestReadAndBake)
            });
        }

        public void SelectFile() => ConnectFileToInput(iFilePathIndex, StringTable.S2kFileFilter());
        /// <summary>
        /// ExpireSolution(true) schedules a new solve at once, so the flag just set is picked up
        /// straight away.
        /// </summary>
        public void RequestRead() { readRequested = true; ExpireSolution(true); }
        public void RequestReadAndBake() { bakeRequested = true; ExpireSolution(true); }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            iFilePathIndex = pManager.AddTextParameter(StringTable.FilePathInputName(), StringTable.TextValue291(), StringTable.FilePathInputDescription(), GH_ParamAccess.item);
            iReadIndex = pManager.AddBooleanParameter(StringTable.TextValue263(), StringTable.CachedText471(), StringTable.ReadInputDescription(), GH_ParamAccess.item, false);
            // Defaults to true, so areas are imported unless this input is set to false.
            iIncludeAreasIndex = pManager.AddBooleanParameter(StringTable.BakeInputName(), StringTable.CachedText392(), StringTable.BakeInputDescription(), GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            oModelIndex = pManager.AddGenericParameter(StringTable.TextValue100(), StringTable.TextValue171(), StringTable.ModelOutputDescription(), GH_ParamAccess.item);
            oSummaryIndex = pManager.AddTextParameter(StringTable.SummaryOutputName(), StringTable.CachedText612(), StringTable.SummaryOutputDescription(), GH_ParamAccess.item);
            oWarningsIndex = pManager.AddTextParameter(StringTable.NotesOutputName(), StringTable.CachedText580(), StringTable.NotesOutputDescription(), GH_ParamAccess.list);
            oCombinationsIndex = pManager.AddTextParameter(StringTable.CombinationsParamName(), StringTable.CombinationsOutputNickname(), StringTable.CombinationsOutputDescription(), GH_ParamAccess.item);
            oShellMeshesIndex = pManager.AddMeshParameter(StringTable.ShellMeshesOutputName(), StringTable.ShellMeshesOutputNickname(), StringTable.ShellMeshesOutputDescription(), GH_ParamAccess.list);
            oAreaPropertiesIndex = pManager.AddTextParameter(StringTable.AreaPropertiesOutputName(), StringTable.AreaPropertiesOutputNickname(), StringTable.AreaPropertiesOutputDescription(), GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // Returning here leaves the flags set, so a pending click still takes effect on a
            // later solve that passes the guard.
            if (!PreviewGuard.EnsureAvailable(this)) return;

            // Copies the flags and clears them before any early return, so a click that ends in a
            // missing path or a failed import does not replay on later solves.
            bool reading = readRequested;
            bool baking = bakeRequested;
            readRequested = false;
            bakeRequested = false;

            string filePath = string.Empty;
            bool initiated = false;
            bool includeAreas = true;

            // With no path the solve ends silently, and the flags read above are already cleared.
            if (!da.GetData(iFilePathIndex, ref filePath)) return;
            da.GetData(iReadIndex, ref initiated);
            da.GetData(iIncludeAreasIndex, ref includeAreas);

            // A true Read toggle re-imports on every solve; otherwise only a button press gets
            // past this point.
            if (!initiated && !reading && !baking) return;

            // The message shows the path as given, which helps when it is blank or mistyped.
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.FileNotFoundMessage() + filePath);
                return;
            }

            try
            {
                ReportProgress(0.0, StringTable.ReadingPrefix() + Path.GetFileName(filePath) + StringTable.LookupString867());

                var options = new Sap2000ImportOptions
                {
                    IncludeAreas = includeAreas,
                    TargetLengthToMillimetres = GetUnitScaleToMillimetres()
                };
                // For example, a document in metres gives a scale of 1000, which the importer
                // receives through TargetLengthToMillimetres.
                Sap2000ImportResult result = Sap2000Importer.ImportFile(filePath, options);

                da.SetData(oModelIndex, new GH_Model(result.Model));
                da.SetData(oSummaryIndex, result.Summary());
                da.SetDataList(oWarningsIndex, result.Warnings);
                da.SetData(oCombinationsIndex, result.LoadCombinations.ToCsv());

                // The area property names from the out list go to their own output, next to the
                // meshes.
                List<Mesh> shellMeshes = ShellMeshes.PerProperty(result.Model, out List<string> propertyNames);
                da.SetDataList(oShellMeshesIndex, shellMeshes);
                da.SetDataList(oAreaPropertiesIndex, propertyNames);

                // Warnings go to the Notes output and also appear on the component as remarks.
                foreach (string warning in result.Warnings)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, warning);

                // Baking runs only after every output is set, and targets whatever document is
                // active, with the component nickname as the prefix.
                if (baking)
                {
                    var bakeOptions = new BakeOptions { Prefix = StringTable.ReadComponentNickname() };
                    BakeResult baked = ModelBaker.Bake(RhinoDoc.ActiveDoc, result.Model, bakeOptions, SolidConvert.ToRhino, ReportBakeProgress);
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, StringTable.BakedPrefix() + baked.Count + StringTable.BakedSuffix());
                    Message = StringTable.BakedPrefix() + baked.Count;
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.ReadErrorPrefix() + ex.Message);
            }
            finally
            {
                // Runs after both success and failure, so a bar left by the import or the bake is
                // always cleared.
                ClearProgress();
            }
        }

        private static double GetUnitScaleToMillimetres()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            // With no active document the scale falls back to 1.0, which treats the model as
            // already in millimetres.
            return doc is null ? 1.0 : RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Millimeters);
        }

        private void ReportBakeProgress(int position, int total)
        {
            // Gives a fraction for the bar and an integer percentage for the text. For example,
            // position 3 of 8 gives 0.375 and 300/8 = 37 by integer division. A total of 0 gives 0
            // and avoids dividing by zero.
            double progress = total > 0 ? (double)position / total : 0.0;
            ReportProgress(progress, StringTable.LookupString785() + (total > 0 ? 100 * position / total : 0) + StringTable.TextValue138());
        }
    }
}
