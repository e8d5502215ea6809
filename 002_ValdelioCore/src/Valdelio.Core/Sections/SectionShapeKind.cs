namespace Valdelio.Core.Sections
{
    /// <summary>
    /// Generic cross-section silhouette kind, shared across structural
    /// material families, independently of which renderer (steel,
    /// concrete, timber, 3D-printed) draws it.
    /// </summary>
    public enum SectionShapeKind
    {
        IBeam,
        RectHollow,
        RectSolid,
        CircleHollow,
        CircleSolid,
        Angle,
        Tee,
        Channel,
        Outline,
        /// <summary>
        /// None is last with value 9. The default value 0 is IBeam, not None.
        /// </summary>
        None,
    }
}
