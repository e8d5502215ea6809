namespace Valdelio.Core.Sections
{
    /// <summary>
    /// Where a section dimension is measured on the cross-section
    /// silhouette.
    /// </summary>
    public enum SectionDimPlacement
    {
        /// <summary>Overall height dim — drawn vertically (h).</summary>
        Height,
        /// <summary>Overall width dim — drawn horizontally (b).</summary>
        Width,
        /// <summary>Web thickness (t_w).</summary>
        WebThickness,
        /// <summary>Flange thickness (t_f).</summary>
        FlangeThickness,
        /// <summary>Wall thickness on a hollow / angle leg (t / t_wall).</summary>
        WallThickness,
        /// <summary>Diameter on a round section (d).</summary>
        Diameter,
        /// <summary>Vertical leg length on an angle (l_v).</summary>
        LegVertical,
        /// <summary>Horizontal leg length on an angle (l_h).</summary>
        LegHorizontal,
    }
}
