using System.Collections.Generic;

namespace Valdelio.Core.Ifc
{
    public static partial class IfcImporter
    {
        // Entity types skipped when IfcImportOptions.SkipFasteners is set.
        private static HashSet<string> FastenerTypes => IfcKnownTypes.Fasteners;

        // Key of the unsupported-profile counts for an extrusion whose profile reference resolves to nothing.
        private const string MissingProfileKey = "(missing profile)";

        // STEP boolean false (IfcFaceBound.Orientation).
        private const string StepFalse = ".F.";

        // Spatial container labels of the element categories.
        private const string StoreyLabel = "Storey";
        /// <summary>
        /// Labels of the spatial containers an imported element can sit in, one per container kind.
        /// </summary>
        private const string BuildingLabel = "Building";
        private const string SiteLabel = "Site";
        private const string FacilityLabel = "Facility";
        private const string FacilityPartLabel = "Facility part";
        private const string AssemblyLabel = "Assembly";

        // Name of a material whose IfcMaterial has no name, followed by its entity id.
        private const string MaterialNamePrefix = "Material #";

        // Words looked for in IfcMaterialProperties property names (Pset_MaterialMechanical, Pset_MaterialCommon).
        private const string ElasticModulusKeyword = "YoungModulus";
        /// <summary>
        /// Density is itself part of MassDensity, so a name search for Density also finds
        /// MassDensity properties.
        /// </summary>
        private const string PoissonRatioKeyword = "PoissonRatio";
        private const string DensityKeyword = "Density";
        private const string MassDensityKeyword = "MassDensity";

        // Key of a mapped-item frame: origin and X axis, then Y and Z axes.
        private const string FrameSignatureOriginFormat = "O({0:R},{1:R},{2:R})X({3:R},{4:R},{5:R})";
        /// <summary>
        /// The "R" format writes each double so it reads back to the same value, so two frames
        /// share a key only when every component is equal.
        /// </summary>
        private const string FrameSignatureAxesFormat = "Y({0:R},{1:R},{2:R})Z({3:R},{4:R},{5:R})";

        // Type label of an imported solid: "Ifc" + entity type, then ": " + object type when there is one.
        private const string TypeLabelPrefix = "Ifc";
        /// <summary>
        /// Appended when the element has no object type, so the label ends right after the entity
        /// type.
        /// </summary>
        private const string TypeLabelWithoutObjectType = "";
        private const string LabelSeparator = ": ";

        // Import warnings.
        private const string MissingProfileSummary = "{0} extruded solid(s) have no profile";
        /// <summary>
        /// The explanation follows the filled summary with no space, e.g. "3 extruded solid(s) have
        /// no profile: the profile they reference...".
        /// </summary>
        private const string MissingProfileExplanation = ": the profile they reference is not in the file, so their elements are kept without a body shape.";
        private const string UnsupportedProfileSummary = "{0} extruded solid(s) use the profile type {1}";
        /// <summary>
        /// Begins with a comma so it continues the summary sentence, giving "... use the profile
        /// type X, which is not supported: ...".
        /// </summary>
        private const string UnsupportedProfileExplanation = ", which is not supported: their elements are kept without a body shape.";
        private const string DrapeNoGroundWarning = "Drape on ground: no ground element found (a name with a ground keyword and at least three vertices), nothing was draped.";
        private const string DrapeAppliedWarning = "Drape on ground: {0} element(s) moved onto the ground.";
        private const string DistantElementsWarning = "{0} element(s) lie far from the rest of the model, the farthest {1:0.#} m away";
        /// <summary>
        /// The farthest element's name goes between DistantNameOpen and DistantNameClose. For
        /// example: "2 element(s) lie far from the rest of the model, the farthest 1234.5 m away
        /// ('B7'). Set a drop distance...".
        /// </summary>
        private const string DistantNameOpen = " ('";
        private const string DistantNameClose = "'). Set a drop distance to remove them.";
        private const string DistantDroppedWarning = "{0} element(s) farther than {1} m from the model centre were dropped";
        /// <summary>
        /// Appended to DistantDroppedWarning. "0.#" keeps at most one decimal, so 1234.0 prints as
        /// "1234".
        /// </summary>
        private const string DistantDroppedDetail = "; the farthest lay {0:0.#} m away ('{1}').";
    }
}
