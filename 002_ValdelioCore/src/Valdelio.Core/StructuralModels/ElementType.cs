namespace Valdelio.Core.StructuralModels
{
    /// <summary>
    /// Structural dimension class of a discretized element.
    /// </summary>
    public enum ElementType
    {
        /// <summary>
        /// Beam is value 0 and therefore the default ElementType.
        /// </summary>
        Beam,   // 1D
        Shell,  // 2D
        Link,   // Link
    }
}
