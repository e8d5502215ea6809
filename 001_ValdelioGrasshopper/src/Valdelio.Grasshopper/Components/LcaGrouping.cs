/*
 * Enumerates four bar groupings with implicit values Stage 0, Material 1, Property 2 and Level 3,
 * so reordering the members changes any stored integer.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel.Data;
using Rhino.Render;
using Rhino.Display;

using Grasshopper.Documentation;

using Grasshopper;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.UI;
using Rhino.PlugIns;
using Rhino.Input.Custom;

using Localization;

using Valdelio.Core;

using System.Windows.Forms;


namespace Valdelio.Grasshopper.Components.Properties
{
    /// <summary>Grouping of the life-cycle cost graph bars.</summary>
    public enum LcaGrouping
    {
        /// <summary>
        /// Stage is the value, 0, of an LcaGrouping that has not been set.
        /// </summary>
        Stage,
        Material,
        Property,
        Level,
    }
}
