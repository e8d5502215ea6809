namespace Valdelio.Core.StructuralModels
{
    /// <summary>
    /// Where a beam's section sits relative to its analysis line (insertion
    /// point); the nine box points, then the section's centroid.
    /// </summary>
    public enum BeamJustification
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
        GeometryCenter,
    }
}
