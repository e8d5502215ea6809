namespace Valdelio.Core.Sections
{
    /// <summary>A labelled dimension of a section drawing and where it is placed.</summary>
    public sealed class SectionDimension
    {
        /// <summary>
        /// Stores the values as given with no checks, so a negative or NaN value passes through
        /// unchanged.
        /// </summary>
        public SectionDimension(string label, double value, SectionDimPlacement placement)
        {
            Label = label;
            Value = value;
            Placement = placement;
        }

        public string Label { get; }
        public double Value { get; }
        public SectionDimPlacement Placement { get; }
    }
}
