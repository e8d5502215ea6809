#pragma warning disable

namespace Localization
{
    // Texts of the file connectors: Read/Write SAP2000, Read ETABS (its button attributes), Read IFC, Write IFC.
    internal partial class StringTable
    {
        public static string TextValue138() => "%";
        public static string TextValue262() => "Select File";
        public static string TextValue263() => "Read";
        public static string TextValue264() => "Read and Bake";
        public static string TextValue265() => "F";

        public static string CachedText612() => "s";

        public static string LookupString785() => "Baking ";
        public static string LookupString867() => "…";
        public static string LookupString958() => ".s2k";

        public static string Sap2000Category() => "Connectors";
        public static string CapsuleIconFile() => "onb";
        public static string FilePathInputName() => "File Path";
        public static string ModelOutputDescription() => "The imported Valdelio model.";
        public static string SummaryOutputName() => "Summary";
        public static string SummaryOutputDescription() => "Element and section counts.";
        public static string NotesOutputName() => "Warnings";
        public static string NotesOutputDescription() => "Per-element warnings.";
        public static string CombinationsParamName() => "Combinations";
        public static string CombinationsOutputNickname() => "LC";
        public static string CombinationsInputNickname() => "LC";
        public static string SentenceEnd() => ".";

        public static string ReadComponentName() => "Read SAP2000";
        public static string ReadComponentNickname() => "SAP2000";
        public static string ReadComponentDescription() => "Import a CSI SAP2000 .s2k text model as a Valdelio model.";
        public static string ReadComponentGuid() => "9383ec73-279e-415f-a1d2-e5e9dea51204";
        public static string ReadIconFile() => "ReadSap2000.png";
        public static string S2kFileFilter() => "SAP2000 Text Files (*.s2k;*.$2k)|*.s2k;*.$2k|All Files (*.*)|*.*";
        public static string FilePathInputDescription() => "Path to the .s2k file.";
        public static string ReadInputDescription() => "Toggle on to read the file.";
        public static string BakeInputName() => "Include Areas";
        public static string BakeInputDescription() => "Include area objects (slabs, walls) as shell elements. Turn off for frame-only models.";
        public static string CombinationsOutputDescription() => "The model's load combinations as CSV text (a row per combination, a column per load case) - wire into a write component's Combinations input.";
        public static string ShellMeshesOutputName() => "Shell Meshes";
        public static string ShellMeshesOutputNickname() => "SM";
        public static string ShellMeshesOutputDescription() => "The shells joined into one mesh per area section.";
        public static string AreaPropertiesOutputName() => "Area Sections";
        public static string AreaPropertiesOutputNickname() => "AS";
        public static string AreaPropertiesOutputDescription() => "The area section of each shell mesh, in the same order.";
        public static string FileNotFoundMessage() => "File not found: ";
        public static string ReadingPrefix() => "Reading ";
        public static string BakedPrefix() => "Baked ";
        public static string BakedSuffix() => " geometry objects.";
        public static string ReadErrorPrefix() => "SAP2000 import failed: ";

        public static string WriteComponentName() => "Write SAP2000";
        public static string WriteComponentNickname() => "WriteSAP";
        public static string WriteComponentDescription() => "Export a Valdelio model as a CSI SAP2000 .s2k text file, optionally merging coincident nodes and adding load combinations.";
        public static string WriteComponentGuid() => "7497bcfb-7f65-4dbc-8ef9-aed5705e345a";
        public static string WriteIconFile() => "WriteSap2000.png";
        public static string SelectFolderButton() => "Select Folder";
        public static string WriteButton() => "Write";
        public static string ModelInputDescription() => "The Valdelio model to export.";
        public static string OutputPathInputName() => "File Path";
        public static string OutputPathInputDescription() => "Folder or path of the .s2k file to create; a folder takes the model's name.";
        public static string WriteInputDescription() => "Toggle on to write the file.";
        public static string MergeToleranceInputName() => "Merge Tolerance";
        public static string MergeToleranceInputDescription() => "Nodes closer than this (model units) are merged before writing. 0 (default) writes the model as given.";
        public static string CombinationsInputDescription() => "Load combinations as CSV text (the Combinations output of a read component), written to the COMBINATION DEFINITIONS table.";
        public static string WrittenPathOutputName() => "File Path";
        public static string WrittenPathOutputDescription() => "Path of the written .s2k file.";
        public static string StatusOutputDescription() => "What was written.";
        public static string InvalidModelMessage() => "The model input is empty or not a Valdelio model.";
        public static string RestraintCasesWarningPrefix() => "The supports use ";
        public static string RestraintCasesWarningSuffix() => " restraint cases; SAP2000 takes one set of joint restraints, so only the first case is written.";
        public static string MergedNodesPrefix() => " Merged ";
        public static string MergedNodesToleranceText() => " coincident node(s) within ";
        public static string MergedPointsPrefix() => "; ";
        public static string MergedPointsSuffix() => " element(s) collapsed and were dropped";
        public static string EmptyCombinationsWarning() => "The Combinations text holds no load combination; none are written.";
        public static string WrittenJointsPrefix() => "Wrote ";
        public static string WrittenElementsPrefix() => " joints and ";
        public static string WrittenFilePrefix() => " elements to ";
        public static string WrittenMessage() => "Written";
        public static string WriteErrorPrefix() => "SAP2000 export failed: ";
    }
}
