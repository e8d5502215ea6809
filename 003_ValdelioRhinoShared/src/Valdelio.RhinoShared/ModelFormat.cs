namespace Valdelio.RhinoShared
{
    /// <summary>The model file formats <see cref="ModelImport"/> tells apart by extension.</summary>
    public enum ModelFormat
    {
        /// <summary>
        /// The default value; stands for an extension not recognised.
        /// </summary>
        Unknown,
        Ifc,
        Etabs,
        Sap2000,
        Strand7
    }
}
