/*
 * Component that generates load combinations for a set of load cases, using a preset and a variant
 * picked from two linked dropdowns. It outputs the combinations, their names and a CSV factor
 * table. The preset in the first dropdown decides both the design code passed to
 * LoadCombinationGenerator.Generate and the list of variants in the second dropdown. The chosen
 * variant string is passed to the generator as it stands. Changing the preset rebuilds and resets
 * the variant list, so the variant stays one the current preset offers. Load cases are gathered
 * and merged by name through LoadConverters before generation.
 */
using Valdelio.Core.Loads;
using Valdelio.Grasshopper.Components.ComponentUI;
using Valdelio.Grasshopper.Helpers;
using Valdelio.Grasshopper.Utils;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Components.Loads
{
    public sealed class GH_CodeLoadCombinations : GH_ValdelioDropDownComponent
    {
        /// <summary>
        /// Parameter positions captured from the Add calls in the Register methods and read back in
        /// SolveInstance.
        /// </summary>
        private int loadCasesIndex;
        private int includeSlsIndex;
        private int combinationsOutputIndex;
        private int idsOutputIndex;
        private int tableOutputIndex;

        /// <summary>
        /// Entries of the first dropdown. The first entry is the initial selection.
        /// </summary>
        private static readonly string[] presets =
        [
            StringLiterals.CodePresetNotSelected,
            StringLiterals.CodePresetEC0Ka,
            StringLiterals.CodePresetEC0Kb,
            StringLiterals.CodePresetEC0Kc,
            StringLiterals.CodePresetEC0KdKi,
            StringLiterals.CodePresetSection9_5
        ];

        public GH_CodeLoadCombinations() : base(StringLiterals.CodeLoadCombinations, StringLiterals.CodeLoadCombinationsAcronym, StringLiterals.CodeLoadCombinationsDescription, GH_ComponentCategories.Loads) { }

        public override Guid ComponentGuid => new("F31B90E7-5177-44BB-82F2-1716ADE803D2");
        protected override System.Drawing.Bitmap Icon => ResourceBitmaps.LoadBitmap(StringLiterals.CodeLoadCombinationsIconName)!;
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void InitialiseDropdowns()
        {
            // There are two dropdowns: index 0 holds the preset and index 1 the variant. At start
            // the preset is the not-selected entry. Its fallback option list gives four variants,
            // and the first of them is selected.
            SpacerDescriptions = [StringLiterals.Presets, StringLiterals.Variant];
            DropDownItems = [new List<string>(presets), new List<string>(GetPresetOptions(presets[0]))];
            SelectedItems = [presets[0], GetPresetOptions(presets[0])[0]];

            IsInitialised = true;
        }

        public override void SetSelected(int dropdownIndex, int itemIndex)
        {
            SelectedItems[dropdownIndex] = DropDownItems[dropdownIndex][itemIndex];

            // Only a preset change touches the variant list. For example, picking the EC0Kb preset
            // replaces the four default variants with Standard and Extended and selects Standard.
            // Picking a variant leaves the preset alone.
            if (dropdownIndex == 0)
            {
                DropDownItems[1] = new List<string>(GetPresetOptions(SelectedItems[0]));
                SelectedItems[1] = DropDownItems[1][0];
            }
        }

        private static string[] GetPresetOptions(string preset) => preset switch
        {
            StringLiterals.CodePresetEC0Ka =>
                [StringLiterals.CodePresetVariantEqExpr, StringLiterals.CodePresetVariantSimplified],
            StringLiterals.CodePresetEC0Kb or StringLiterals.CodePresetEC0Kc =>
                [StringLiterals.CodePresetVariantStandard, StringLiterals.CodePresetVariantExtended],
            StringLiterals.CodePresetEC0KdKi =>
                [StringLiterals.CodePresetSection9_5ReducedActions, StringLiterals.CodePresetSection9_5Full],
            StringLiterals.CodePresetSection9_5 =>
                [StringLiterals.CodePresetEC0Kc, StringLiterals.CodePresetEC0KdKi],
            _ =>
                [StringLiterals.CodePresetNoSelectionSimplified, StringLiterals.CodePresetNoSelectionFull, StringLiterals.CodePresetEC0Kc, StringLiterals.CodePresetEC0KdKi]
        };

        /// <summary>
        /// Maps the preset to a design code. EC0Ka uses Eurocode0_336, and EC0Kb and EC0Kc share
        /// Eurocode0_NorwayNA. Every other preset, including the not-selected, EC0KdKi and Section
        /// 9.5 entries, maps to DesignCode.None.
        /// </summary>
        private static DesignCode GetDesignCode(string preset) => preset switch
        {
            StringLiterals.CodePresetEC0Ka => DesignCode.Eurocode0_336,
            StringLiterals.CodePresetEC0Kb or StringLiterals.CodePresetEC0Kc => DesignCode.Eurocode0_NorwayNA,
            _ => DesignCode.None
        };

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            loadCasesIndex = pManager.AddGenericParameter(StringLiterals.LoadCases, StringLiterals.LoadCasesAcronym, StringLiterals.LoadCasesInputDescription, GH_ParamAccess.list);
            includeSlsIndex = pManager.AddBooleanParameter(StringLiterals.IncludeSls, StringLiterals.IncludeSlsAcronym, StringLiterals.IncludeSlsInputDescription, GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            combinationsOutputIndex = pManager.AddGenericParameter(StringLiterals.LoadCombinations, StringLiterals.LoadCombinationsAcronym, StringLiterals.LoadCombinationsOutputDescription, GH_ParamAccess.list);
            idsOutputIndex = pManager.AddTextParameter(StringLiterals.LoadCombinationIds, StringLiterals.LoadCombinationIdsAcronym, StringLiterals.LoadCombinationIdsOutputDescription, GH_ParamAccess.list);
            tableOutputIndex = pManager.AddTextParameter(StringLiterals.LoadCombinationTable, StringLiterals.TableAcronym, StringLiterals.LoadCombinationTableOutputDescription, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            var loadCaseValues = new List<IGH_Goo>();
            da.GetDataList(loadCasesIndex, loadCaseValues);

            var loadCases = LoadConverters.CollectLoadCases(loadCaseValues);
            // Stops with a warning and sets no outputs when no named load case was found, for
            // example when only models without loads are connected.
            if (loadCases.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringLiterals.LoadCaseInputMissingWarning);
                return;
            }

            var includeSls = false;
            da.GetData(includeSlsIndex, ref includeSls);

            IReadOnlyList<LoadCombination> combinations = LoadCombinationGenerator.Generate(
                GetDesignCode(SelectedItems[0]),
                SelectedItems[1],
                loadCases,
                includeSls: includeSls);
            LoadConverters.SetLoadOutputs(da, combinationsOutputIndex, idsOutputIndex, tableOutputIndex, loadCases, combinations);
            Message = $"{combinations.Count} {StringLiterals.LoadCombinationsGenerated}";
        }
    }
}
