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
        /// <summary>At the section's centroid, loads applied on the analysis line; what an unknown justification name reads as.</summary>
        ApplyLoadsToBeamCenter,
    }
}
