/*
 * Holds the constant texts that the model methods build their replies from. They come as format
 * strings with numbered placeholders, sentence pieces meant to be joined in sequence, lower-case
 * keywords to match input against, and default names for generated items. Nothing here computes.
 * Where a sentence is split across constants, the pieces must still fit together, for example when
 * one constant ends with an opening quote and the next begins with the closing one. User-facing
 * messages are mostly Spanish, while names and keywords are English. Being const, every value is
 * compiled into the code that uses it, so any assembly reading a changed value must be rebuilt.
 */
namespace Valdelio.Core
{
    /// <summary>
    /// Texts of <see cref="StructuralModels.StructuralModel"/>: the messages its edit, query and generator
    /// methods return, the names it gives to generated elements, sections and levels, and the keywords
    /// (load kinds, truss types, brace patterns, arch shapes, planes, cladding kinds) it compares its inputs with.
    /// </summary>
    public static class Local
    {
        // Separators, punctuation and number formats.
        public const string NoText = "";
        /// <summary>
        /// A bare line feed rather than Environment.NewLine, so the break is the same on every
        /// platform.
        /// </summary>
        public const string LineSeparator = "\n";
        public const string ListSeparator = ", ";
        public const string NatureSeparator = "/";
        /// <summary>
        /// The spaces belong to the separator, so 300 and 500 joined with it read "300 x 500".
        /// </summary>
        public const string DimensionSeparator = " x ";
        public const string KeySeparator = ",";
        public const string SectionKeySeparator = "|";
        public const string SentenceEnd = ".";
        /// <summary>
        /// The opening parenthesis carries its own leading space, so name, ParenOpen, detail and
        /// ParenClose read "Beam (viga)". SectionDetailOpen and SectionDetailClose hold the same
        /// characters but are separate constants, so editing one pair leaves the other unchanged.
        /// </summary>
        public const string ParenOpen = " (";
        public const string ParenClose = ")";
        public const string QuoteClose = "'";
        public const string SectionDetailOpen = " (";
        public const string SectionDetailClose = ")";
        /// <summary>
        /// Custom numeric format with at most three decimals and trailing zeros dropped: 2.5 prints
        /// "2.5", 3.0 prints "3" and 1.23456 prints "1.235". The decimal mark follows the culture
        /// given to ToString.
        /// </summary>
        public const string NumberFormat = "0.###";
        /// <summary>
        /// Like NumberFormat but with two decimals and no group separator: 1234.567 prints
        /// "1234.57" and 6000.0 prints "6000".
        /// </summary>
        public const string LengthFormat = "0.##";
        /// <summary>
        /// Takes the key as {0} and the count as {1}, so "C30/37" and 4 give "C30/37: 4".
        /// </summary>
        public const string KeyCountFormat = "{0}: {1}";
        public const string MaterialTypeFormat = "{0} ({1})";
        /// <summary>
        /// Takes the level name as {0}, then two counts: "Level 2", 8 and 4 give "Level 2: 8
        /// barras, 4 elementos de área".
        /// </summary>
        public const string LevelSummaryFormat = "{0}: {1} barras, {2} elementos de área";

        // Keywords compared with the (lower-cased) inputs.
        public const string LoadKind_Point = "point";
        public const string LoadKind_Line = "line";
        public const string LoadKind_Area = "area";
        public const string TrussType_Pratt = "pratt";
        public const string TrussType_Howe = "howe";
        public const string TrussType_Warren = "warren";
        public const string TrussType_Vierendeel = "vierendeel";
        public const string Brace_Cross = "cross";
        public const string Brace_Diagonal = "diagonal";
        public const string ArchShape_Circular = "circular";
        public const string ArchShape_Parabolic = "parabolic";
        public const string Plane_XZ = "xz";
        public const string Plane_YZ = "yz";
        public const string Cladding_All = "all";
        public const string Cladding_Roof = "roof";
        public const string Cladding_Walls = "walls";

        // Names given to models, materials, sections, levels and generated elements.
        public const string Default_Untitled = "Untitled";
        public const string ImportedModelName = "Imported geometry";
        public const string DefaultConcreteName = "Concrete";
        public const string DefaultMemberSectionName = "Member";
        /// <summary>
        /// The trailing space is part of the prefix, so appending 3 yields "Level 3".
        /// </summary>
        public const string LevelPrefix = "Level ";
        public const string AddCladding_SectionName = "Cladding {0}";
        /// <summary>
        /// Two placeholders with no spaces around the x, unlike DimensionSeparator: 300 and 500
        /// give "Beam 300x500".
        /// </summary>
        public const string FromGeometry_BeamSection = "Beam {0}x{1}";
        public const string FromGeometry_ShellSection = "Shell {0}";
        /// <summary>
        /// Several Section_* and Tag_* constants share their text (Column, Beam, Slab, Core wall,
        /// Strut, Hanger) but remain separate constants, so changing one does not change its twin.
        /// </summary>
        public const string Section_Column = "Column";
        public const string Section_Beam = "Beam";
        public const string Section_Slab = "Slab";
        public const string Section_CoreWall = "Core wall";
        public const string Section_Strut = "Strut";
        public const string Section_TensionRing = "Tension ring";
        public const string Section_RadialCable = "Radial cable";
        public const string Section_Hanger = "Hanger";
        public const string Section_Membrane = "Membrane";
        public const string Tag_Arch = "Arch";
        public const string Tag_BaseEdge = "Base edge";
        public const string Tag_Beam = "Beam";
        public const string Tag_Brace = "Brace";
        public const string Tag_Chord = "Chord";
        public const string Tag_Column = "Column";
        public const string Tag_CoreWall = "Core wall";
        public const string Tag_EaveBeam = "Eave beam";
        public const string Tag_Frame = "Frame";
        public const string Tag_GridBeam = "Grid beam";
        public const string Tag_Hanger = "Hanger";
        public const string Tag_Longitudinal = "Longitudinal";
        public const string Tag_LowerRadial = "Lower radial cable";
        public const string Tag_LowerTensionRing = "Lower tension ring";
        public const string Tag_Meridian = "Meridian";
        public const string Tag_OuterRing = "Outer ring";
        public const string Tag_Panel = "Panel";
        public const string Tag_PyramidEdge = "Pyramid edge";
        public const string Tag_Rafter = "Rafter";
        public const string Tag_Ring = "Ring";
        public const string Tag_RoofPanel = "Roof panel";
        public const string Tag_Shell = "Shell";
        public const string Tag_Slab = "Slab";
        public const string Tag_Strut = "Strut";
        public const string Tag_UpperRadial = "Upper radial cable";
        public const string Tag_UpperTensionRing = "Upper tension ring";
        public const string Tag_VaultPanel = "Vault panel";
        public const string Tag_Vertical = "Vertical";
        public const string Tag_WallPanel = "Wall panel";
        public const string Tag_Web = "Web";

        // Adding and validation.
        public const string ItemParam = "item";
        /// <summary>
        /// Each *Word names an item kind with a capital first letter, so it can open a sentence;
        /// with DuplicateId, NodeWord and 7 give "Nodo con id duplicado: 7.".
        /// </summary>
        public const string NodeWord = "Nodo";
        public const string MaterialWord = "Material";
        public const string PropertyWord = "Propiedad";
        public const string ElementWord = "Elemento";
        public const string SupportWord = "Apoyo";
        public const string PointLoadWord = "Carga puntual";
        /// <summary>
        /// Has no placeholder and ends in ": ", so the type name is appended after it rather than
        /// formatted in.
        /// </summary>
        public const string UnsupportedItemType = "Tipo no admitido en el modelo: ";
        /// <summary>
        /// The closing full stop is already inside the text, so appending SentenceEnd as well would
        /// print two.
        /// </summary>
        public const string DuplicateId = "{0} con id duplicado: {1}.";
        /// <summary>
        /// Each Validate_* string takes the id of the item being checked as {0} and the id it
        /// refers to as {1}: property 3 and material 9 give "La propiedad 3 usa el material 9, que
        /// no está en el modelo.".
        /// </summary>
        public const string Validate_PropertyMissingMaterial = "La propiedad {0} usa el material {1}, que no está en el modelo.";
        public const string Validate_ElementMissingNode = "El elemento {0} usa el nodo {1}, que no está en el modelo.";
        public const string Validate_ElementMissingProperty = "El elemento {0} usa la propiedad {1}, que no está en el modelo.";
        public const string Validate_SupportMissingNode = "El apoyo {0} está en el nodo {1}, que no está en el modelo.";
        public const string Validate_LoadMissingNode = "La carga puntual {0} está en el nodo {1}, que no está en el modelo.";

        // ToString.
        public const string ToString_Prefix = "StructuralModel '";
        public const string ToString_NameSuffix = "': ";
        public const string ToString_Nodes = "{0} nodos, ";
        public const string ToString_Elements = "{0} elementos, ";
        public const string ToString_Materials = "{0} materiales, ";
        public const string ToString_Properties = "{0} propiedades, ";
        /// <summary>
        /// Nodes through Properties end in ", " and Solids ends bare, while Supports and Loads
        /// begin with ", ". Joined in declaration order, the list therefore has no trailing comma
        /// whether or not the last two parts are added.
        /// </summary>
        public const string ToString_Solids = "{0} sólidos";
        public const string ToString_Supports = ", {0} apoyos";
        public const string ToString_Loads = ", {0} cargas puntuales";

        // Load cases.
        public const string NoLoadCases = "El modelo no tiene cargas.";
        public const string PointLoadsLine = "Cargas puntuales en nodos: {0}";
        public const string LoadCase_LineLoads = "{0} cargas lineales";
        public const string LoadCase_AreaLoads = "{0} cargas de superficie";
        public const string LoadCase_OtherLoads = "{0} otras cargas";
        /// <summary>
        /// Begins with a space and carries its own parentheses, so it can follow the preceding text
        /// directly.
        /// </summary>
        public const string LoadCase_MixedNatures = " (atención: el caso mezcla naturalezas de carga)";
        /// <summary>
        /// Closes a parenthesis opened earlier and opens a bracket that LoadCase_CountsClose shuts,
        /// with the count phrases such as LoadCase_LineLoads fitting between.
        /// </summary>
        public const string LoadCase_CountsOpen = ") [";
        public const string LoadCase_CountsClose = "]";
        public const string UpdateLoadCase_NoCase = "Indica el nombre del caso de carga.";
        public const string UpdateLoadCase_NothingToChange = "Indica un nombre nuevo o una naturaleza nueva para el caso de carga.";
        /// <summary>
        /// NotFound ends with an opening quote and Available begins with the closing one, so
        /// NotFound, the case name, Available and the list read "Ninguna carga pertenece al caso
        /// 'X'. Casos de carga del modelo:" followed by the list on a new line.
        /// </summary>
        public const string UpdateLoadCase_NotFound = "Ninguna carga pertenece al caso '";
        public const string UpdateLoadCase_Available = "'. Casos de carga del modelo:\n";
        public const string UpdateLoadCase_Updated = "{0} cargas del caso '{1}' actualizadas";
        /// <summary>
        /// Leaves its quote open for the new name, and QuoteClose supplies the closing one.
        /// </summary>
        public const string UpdateLoadCase_RenamedTo = ", caso renombrado a '";
        public const string UpdateLoadCase_NatureFormat = ", naturaleza {0}";

        // Element queries and edits.
        public const string NoLevel = "(sin nivel)";
        public const string NoneText = "ninguno";
        public const string Uncategorized = "(sin categoría)";
        public const string AllElements = "todos los elementos";
        /// <summary>
        /// DescribeElements_NoMatch and Extract_NoMatch hold identical text, each with its own
        /// suffix constant, so a wording change has to be made in both for them to stay alike.
        /// </summary>
        public const string DescribeElements_NoMatch = "Ningún elemento coincide con el filtro (";
        public const string DescribeElements_NoMatchSuffix = "). ";
        public const string DescribeElements_Summary = "{0} elementos ({1}): {2} barras";
        /// <summary>
        /// Opens a parenthesis but has no closing part of its own.
        /// </summary>
        public const string DescribeElements_LengthPrefix = " (longitud total ";
        public const string DescribeElements_Shells = ", {0} elementos de área.";
        public const string DescribeElements_Levels = "\nNiveles: ";
        public const string DescribeElements_Sections = "\nSecciones: ";
        public const string DescribeElements_Materials = "\nMateriales: ";
        public const string DescribeElements_CategoriesLoads = "Categorías: {0}\nCargas de elemento: {1}.";
        public const string TagElements_NothingToDo = "Indica qué cambiar: nivel, categoría que añadir o quitar, o nombre nuevo.";
        public const string TagElements_NoMatch = "Ningún elemento coincide con el filtro. ";
        /// <summary>
        /// The TagElements_* change labels end in an open quote, leaving the value and a closing
        /// quote to be appended after them.
        /// </summary>
        public const string TagElements_LevelSet = "nivel '";
        public const string TagElements_CategoryAdded = "categoría añadida '";
        public const string TagElements_CategoryRemoved = "categoría quitada '";
        public const string TagElements_Renamed = "nombre '";
        public const string TagElements_Summary = "{0} elementos modificados ({1}): {2}.";
        public const string MoveNode_NoNodes = "El modelo no tiene nodos.";
        /// <summary>
        /// Takes the search distance, the target point and the distance to the nearest node.
        /// RemoveSupports_NotFound has the same three-placeholder shape for supports.
        /// </summary>
        public const string MoveNode_NotFound = "Ningún nodo a menos de {0} de {1}; el más cercano está a {2}.";
        public const string MoveNode_Moved = "Nodo {0} movido de {1} a {2}.";
        public const string DeleteElements_NeedsFilter = "Indica un filtro (nivel, sección, material, tipo, categoría o nombre); sin filtro no se elimina nada.";
        public const string DeleteElements_NoMatch = "Ningún elemento coincide con el filtro. ";
        public const string DeleteElements_Deleted = "{0} elementos eliminados ({1}).";
        public const string ReplaceSection_NoName = "Indica el nombre de la sección nueva.";
        /// <summary>
        /// Begins with the closing quote, so it follows SectionQuoteOpen and the section name:
        /// "Sección 'S1' no existe. Secciones disponibles: ".
        /// </summary>
        public const string ReplaceSection_NotFound = "' no existe. Secciones disponibles: ";
        public const string ReplaceSection_NoneReplaced = "No se ha cambiado la sección de ningún elemento.";
        public const string ReplaceSection_Skipped = " {0} elementos omitidos: la sección no es del mismo tipo (barra o placa).";
        public const string ReplaceSection_Replaced = "Sección '{0}' asignada a {1} elementos";
        public const string ReplaceSection_SkippedSuffix = " {0} elementos omitidos: la sección no es del mismo tipo (barra o placa).";
        public const string Extract_NoMatch = "Ningún elemento coincide con el filtro (";
        public const string Extract_NoMatchSuffix = "). ";
        /// <summary>
        /// Begins with a space, so "Frame" followed by it reads "Frame (extracto)".
        /// </summary>
        public const string Extract_NameSuffix = " (extracto)";
        public const string Extract_Summary = "Submodelo con {0} elementos y {1} nodos";
        public const string Extract_Suffix = "; lleva todos los materiales y secciones del modelo.";

        // Material and section edits.
        public const string MaterialQuoteOpen = "Material '";
        public const string SectionQuoteOpen = "Sección '";
        /// <summary>
        /// Shared by materials and sections: MaterialQuoteOpen or SectionQuoteOpen comes first,
        /// then the name, then this text and the list of available names.
        /// </summary>
        public const string NotFoundAvailable = "' no existe. Disponibles: ";
        /// <summary>
        /// Closes the quote left open by DeleteMaterial_Deleted or DeleteSection_Deleted and ends
        /// the sentence: "Eliminado el material 'M1'.".
        /// </summary>
        public const string DeletedSuffix = "'.";
        /// <summary>
        /// The range -1 to 0.5 appears here only as message text.
        /// </summary>
        public const string UpdateMaterial_InvalidPoisson = "El coeficiente de Poisson debe estar entre -1 y 0.5.";
        public const string UpdateMaterial_Negative = "El módulo elástico y la densidad no pueden ser negativos.";
        /// <summary>
        /// Seven placeholders, {0} to {6}. The text states E in MPa and density in kg/m³, so the
        /// numbers put into it must already be in those units.
        /// </summary>
        public const string UpdateMaterial_Updated = "Material '{0}' actualizado: '{1}', {2}, E = {3} MPa, ν = {4}, densidad {5} kg/m³; lo usan {6} secciones.";
        public const string DeleteMaterial_InUse = "' está en uso en las secciones: ";
        public const string DeleteMaterial_InUseSuffix = ". Cambia su material o elimínalas antes.";
        public const string DeleteMaterial_Deleted = "Eliminado el material '";
        public const string UpdateSection_NegativeThickness = "El espesor no puede ser negativo.";
        /// <summary>
        /// ShellChange and RectangleChange state their sizes in mm, so the values formatted into
        /// them must already be in millimetres.
        /// </summary>
        public const string UpdateSection_ShellChange = "espesor {0} mm, material '{1}'";
        public const string UpdateSection_NeedDepthAndWidth = "Para una sección rectangular indica el canto y el ancho.";
        public const string UpdateSection_RectangleChange = "rectángulo {0} x {1} mm, material '{2}'";
        public const string UpdateSection_MaterialPrefix = "material '";
        public const string UpdateSection_Unsupported = "' no se puede editar: solo se editan secciones de placa y de barra.";
        public const string UpdateSection_Updated = "Sección '{0}' actualizada: '{1}', {2}; la usan {3} elementos.";
        /// <summary>
        /// Takes the section name and the element count, whereas DeleteSection_Deleted leaves the
        /// name to be appended and then closed by DeletedSuffix.
        /// </summary>
        public const string DeleteSection_InUse = "La sección '{0}' está asignada a {1} elementos; no se elimina.";
        public const string DeleteSection_Deleted = "Eliminada la sección '";

        // Support and load edits.
        public const string RemoveSupports_None = "El modelo no tiene apoyos.";
        public const string RemoveSupports_RemovedAll = "{0} apoyos eliminados.";
        public const string RemoveSupports_NotFound = "Ningún apoyo a menos de {0} de {1}; el más cercano está a {2}.";
        public const string RemoveSupports_Removed = "Eliminado el apoyo en {0}.";
        public const string RemoveLoads_NoPointLoads = "El modelo no tiene cargas puntuales.";
        public const string RemoveLoads_RemovedPoint = "{0} cargas puntuales eliminadas.";
        public const string RemoveLoads_Removed = "{0} cargas eliminadas.";
        public const string Loads_NoMatch = "Ninguna carga coincide. Casos de carga del modelo:\n";
        public const string ScaleLoads_InvalidFactor = "Indica un factor de escala numérico.";
        /// <summary>
        /// Scaled, PointScaled and ByFactor, followed by the factor, chain into one sentence: 5, 2
        /// and 1.5 give "5 cargas de elemento y 2 cargas puntuales multiplicadas por 1.5".
        /// </summary>
        public const string ScaleLoads_Scaled = "{0} cargas de elemento";
        public const string ScaleLoads_PointScaled = " y {0} cargas puntuales";
        public const string ScaleLoads_ByFactor = " multiplicadas por ";

        // Descriptions.
        public const string NoMaterial = "sin material";
        public const string KindBeam = "viga";
        public const string KindShell = "placa";
        /// <summary>
        /// Four placeholders. Describe_Counts begins with ", " and continues the same sentence with
        /// three more counts, then ends it with the full stop.
        /// </summary>
        public const string Describe_Header = "Modelo '{0}': {1} nodos, {2} barras, {3} elementos de área";
        public const string Describe_Counts = ", {0} sólidos, {1} apoyos, {2} cargas puntuales.";
        public const string Describe_Materials = "\nMateriales: ";
        public const string Describe_Sections = "\nSecciones: ";
        /// <summary>
        /// Describe_Materials, Describe_Sections, Describe_Levels and Describe_Categories each
        /// begin with a line break, so each list starts on its own line.
        /// </summary>
        public const string Describe_Levels = "\nNiveles: ";
        public const string Describe_NoLevels = "ninguno asignado";
        public const string Describe_Categories = "\nCategorías: ";
        public const string Describe_NoCategories = "ninguna asignada";
        public const string Describe_Issues = "Problemas de validación: {0}.";
        public const string DescribeLevels_None = "El modelo no tiene elementos.";
        public const string DescribeLevel_NoName = "Indica el nombre del nivel.";
        public const string DescribeLevel_NotFound = "Ningún elemento está en el nivel '";
        public const string DescribeLevel_Available = "'. Niveles del modelo: ";
        public const string DescribeLevel_Beams = "Nivel '{0}': {1} barras (longitud total {2})";
        public const string DescribeLevel_Shells = ", {0} elementos de área; secciones: {1}";
        public const string DescribeLevel_MaterialsLoads = "; materiales: {0}; {1} cargas de elemento.";
        /// <summary>
        /// FilterHints_Levels opens the hint, and each following FilterHints_* piece begins with ";
        /// " to separate its list from the one before.
        /// </summary>
        public const string FilterHints_Levels = "Niveles: ";
        public const string FilterHints_Sections = "; secciones: ";
        public const string FilterHints_Materials = "; materiales: ";
        public const string FilterHints_Categories = "; categorías: ";

        // Generators.
        public const string PanelsCount = " y {0} paneles.";
        /// <summary>
        /// Takes the truss type, span in mm, panel count, depth in mm and bar count: "pratt",
        /// 12000, 6, 1500 and 25 give "Cercha pratt de 12000 mm con 6 paneles y 1500 mm de canto:
        /// 25 barras.".
        /// </summary>
        public const string BuildTruss_Summary = "Cercha {0} de {1} mm con {2} paneles y {3} mm de canto: {4} barras.";
        public const string BuildPortalFrames_Summary = "{0} pórticos de {1} mm de luz y {2} mm de altura al alero";
        public const string BuildPortalFrames_RiseSuffix = " mm de flecha en cumbrera";
        public const string BuildPortalFrames_Flat = ", cubierta plana";
        public const string BuildPortalFrames_Counts = ": {0} pilares, {1} dinteles, {2} vigas de alero y {3} apoyos empotrados.";
        public const string BuildArch_Summary = "Arco {0} de {1} mm de luz y {2} mm de flecha: {3} barras";
        public const string BuildArch_SupportedSuffix = ", articulado en los arranques.";
        public const string BuildBeamGrid_Summary = "Emparrillado de {0} x {1} vanos en {2} x {3} mm: {4} vigas.";
        public const string BuildBoxFrame_Prefix = "Marco de ";
        /// <summary>
        /// The bar count 12 is literal text, not a placeholder.
        /// </summary>
        public const string BuildBoxFrame_Suffix = " mm: 12 barras.";
        public const string BuildTube_Prefix = "Retícula ";
        public const string BuildTube_Radius = " de radio ";
        public const string BuildTube_RadiusTo = " a ";
        public const string BuildTube_Counts = "altura {0}, {1} segmentos y {2} anillos: {3} barras";
        /// <summary>
        /// {1} is followed by a degree sign, so the opening angle is printed in degrees.
        /// </summary>
        public const string BuildDome_Summary = "Cúpula de radio {0} mm y {1}° de abertura";
        public const string BuildDome_Counts = ": {0} segmentos, {1} anillos, {2} barras";
        public const string BuildPyramid_Summary = "Pirámide de {0} lados, radio de base {1} mm y altura {2} mm: {3} barras.";
        public const string BuildBarrelVault_Summary = "Bóveda de cañón de {0} mm de longitud y {1} mm de radio, {2} divisiones en el arco y {3} a lo largo";
        public const string BuildBarrelVault_PanelsAndRibs = ": {0} paneles y {1} barras de arco.";
        public const string BuildBarrelVault_Ribs = ": {0} barras de arco.";
        /// <summary>
        /// Prefix, Width, Rise and RiseSuffix interleave with three numbers, the plan size, the
        /// ring width and the oculus rise, and each is followed by "mm".
        /// </summary>
        public const string BuildCableRoof_Prefix = "Cubierta de cables de ";
        public const string BuildCableRoof_Width = " mm en planta, anillo de ";
        public const string BuildCableRoof_Rise = " mm de ancho, óculo elevado ";
        public const string BuildCableRoof_RiseSuffix = " mm";
        /// <summary>
        /// Five placeholders. Cables, Membrane and Supports each begin with a separator so they can
        /// be added after it, and Supports ends the sentence with a full stop.
        /// </summary>
        public const string BuildCableRoof_Counts = "; {0} ejes radiales con {1} péndolas cada uno: {2} tramos de anillo exterior, {3} puntales, {4} tramos de anillo de tracción";
        public const string BuildCableRoof_Cables = ", {0} cables radiales, {1} péndolas";
        public const string BuildCableRoof_Membrane = ", {0} paneles de membrana";
        public const string BuildCableRoof_Supports = " y {0} apoyos.";
        public const string GenerateBuilding_Summary = "Edificio de {0} plantas: {1} pilares, {2} vigas, {3} losas";
        /// <summary>
        /// Seven placeholders, {0} to {6}. Its text begins with ", " so it continues
        /// GenerateBuilding_Summary straight after the slab count.
        /// </summary>
        public const string GenerateBuilding_Details = ", {0} muros de núcleo y {1} apoyos empotrados; {2} x {3} ejes a {4} x {5} mm, altura de planta {6} mm.";
        public const string AddCladding_NoFrame = "El modelo no tiene barras que revestir.";
        public const string AddCladding_NoneAdded = "No queda ninguna cara cerrada y plana del entramado sin revestir.";
        /// <summary>
        /// Takes the roof panel count, the wall panel count and the panel thickness in mm.
        /// </summary>
        public const string AddCladding_Summary = "Revestimiento añadido: {0} paneles de cubierta y {1} de fachada, de {2} mm de espesor.";
    }
}
