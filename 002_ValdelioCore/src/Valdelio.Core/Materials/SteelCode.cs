namespace Valdelio.Core.Materials
{
    /// <summary>
    /// Design/analysis standard a <see cref="SteelMaterial"/> is dimensioned under. The grade
    /// identifier lives in the material's <c>"grade"</c> property.
    /// </summary>
    public enum SteelCode
    {
        /// <summary>
        /// This is the sole named member, so default(SteelCode) is Eurocode.
        /// </summary>
        Eurocode,
    }
}
