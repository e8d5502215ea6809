/*
 * Holds a bake's outcome: a count, log messages, and expected versus baked solid totals.
 */
using System.Collections.Generic;

namespace Valdelio.RhinoShared
{
    public sealed class BakeResult
    {
        public int Count { get; set; }
        public List<string> Log { get; } = new();
        public int SolidsExpected { get; set; }
        public int SolidsBaked { get; set; }
        /// <summary>
        /// True when no solids were expected, or baked reaches expected; 3 expected with 2 baked is
        /// incomplete.
        /// </summary>
        public bool Complete => SolidsExpected == 0 || SolidsBaked >= SolidsExpected;
    }
}
