using Valdelio.Core.Geometry;
using Valdelio.Core.Sections;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Types;

/// <summary>
/// Grasshopper goo wrapper for <see cref="ShellSection"/>. Casting from a positive numeric scalar
/// produces a constant-thickness shell, which keeps the components usable from a plain Number Slider.
/// </summary>
public class GH_ShellSection : GH_Goo<ShellSection>
{
    public GH_ShellSection()
    {
    }

    public GH_ShellSection(ShellSection value)
    {
        Value = value;
    }

    public GH_ShellSection(GH_ShellSection other)
    {
        // The copy constructor reuses the other wrapper's ShellSection reference instead of
        // constructing a new section.
        Value = other.Value;
    }

    public override bool IsValid => Value != null;

    public override string TypeName => "ShellSection";

    public override string TypeDescription => "Valdelio shell section (per-node thickness).";

    public override IGH_Goo Duplicate()
    {
        return new GH_ShellSection(this);
    }

    public override string ToString()
    {
        return Value?.ToString() ?? "(null)";
    }

    public override bool CastFrom(object source)
    {
        if (source == null)
        {
            return false;
        }

        if (source is ShellSection direct)
        {
            Value = direct;
            return true;
        }

        if (source is GH_ShellSection wrapper)
        {
            Value = wrapper.Value;
            return true;
        }

        // Numeric scalar (number slider, panel, etc.) → constant-thickness shell.
        if (GH_Convert.ToDouble(source, out double d, GH_Conversion.Both) && d > 0.0)
        {
            // A single-element thickness array is the constant-thickness form.
            Value = new ShellSection(new[] { d });
            return true;
        }

        return false;
    }
}
