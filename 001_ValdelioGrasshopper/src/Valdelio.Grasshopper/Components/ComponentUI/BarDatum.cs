using System.Drawing;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
    /// <summary>One bar of a stacked bar chart: its label and its segments with their colours.</summary>
    public sealed class BarDatum
    {
        public string Label { get; set; } = string.Empty;
        public double[] Segments { get; set; } = new double[0];
        public Color[] Colors { get; set; } = new Color[0];
    }
}
