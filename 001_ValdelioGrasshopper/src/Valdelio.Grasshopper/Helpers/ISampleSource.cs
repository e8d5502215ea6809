using System.Collections.Generic;
using System.Drawing;

namespace Valdelio.Grasshopper.Helpers
{
    /// <summary>Named samples with two values each, and the colour assigned to a value.</summary>
    internal interface ISampleSource
    {
        /// <summary>
        /// The items are unnamed, so callers depend on their order: the name comes first, then the
        /// two values.
        /// </summary>
        IReadOnlyList<(string, double, double)> Samples { get; }

        Color ColorForValue(double value);
    }
}
