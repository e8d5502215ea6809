/*
 * Carries a CrossSection through Grasshopper wires and lets a plain string, or any goo whose text
 * converts, stand in for one by parsing it with SectionFactory.TryParse. CastFrom tries a bare
 * section, then another wrapper, then a raw string, then text from other goo. TryRead wraps that
 * cast for components: it reads one input and returns either a wrapper or a message that quotes
 * the rejected text and appends DesignationHelp.
 */
using System;
using Valdelio.Core.Sections;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace Valdelio.Grasshopper.Types
{
    /// <summary>
    /// Grasshopper wrapper that lets a <see cref="CrossSection"/> travel along a wire. The cast
    /// layer accepts a designation string too, so a panel/slider/Construct can supply a
    /// designation name.
    /// </summary>
    public class GH_CrossSection : GH_Goo<CrossSection>
    {
        public GH_CrossSection()
        {
        }

        public GH_CrossSection(CrossSection value)
        {
            Value = value;
        }

        public GH_CrossSection(GH_CrossSection other)
        {
            Value = other.Value;
        }

        public override bool IsValid => Value != null;
        public override string TypeName => ValdelioInfoConstants.GH_CROSS_SECTION_TYPENAME;
        public override string TypeDescription => ValdelioInfoConstants.GH_CROSS_SECTION_DESCRIPTION;

        /// <summary>
        /// User-facing text that TryRead appends to its error when the supplied text is neither a
        /// section nor a designation that TryParse accepts.
        /// </summary>
        public const string DesignationHelp =
            "A cross-section, or a designation string. All dimensions are in millimetres anything after a '-' (e.g. a grade/finish) is ignored.\n" +
            "Understood formats:\n" +
            "• Catalogue (rolled): UB / UC / UBP / PFC / T / L names, including the UK aliases UKB→UB, UKC→UC, UKBP→UBP, UKPFC→PFC, UKT→T, UKA→L — e.g. \"UC305x305x137\".\n" +
            "• I / wide-flange: I{h}x{top w}x{bot w}x{web}x{top f}x{bot f}, or the symmetric short form I{h}x{w}x{tw}x{tf} — e.g. \"I200x120x130x10x20x20\".\n" +
            "• Tee: T{h}x{w}x{tw}x{tf}.\u2022 Angle: L{h}x{w}x{thickness}.\n\u2022 Channel: C{h}x{w}x{tw}x{tf} (named PFC sizes from the catalogue).\n" +
            "• Hollow Box: RHS{h}x{w}x{tw}x{tf} (or RHS{h}x{t} square, RHS{h}x{w}x{t}), SHS{a}x{t}, CHS{d}x{t}.\n" +
            "• Solid: RS{h}x{w} (or SS{a} square), CS{d}.";

        public override IGH_Goo Duplicate() => new GH_CrossSection(this);

        public override string ToString()
        {
            if (Value == null) return "unset cross-section";
            // Shows only StandardName when Designation is empty or the same as it, else both, so a
            // standard name S with designation D prints "S (D)".
            return string.IsNullOrEmpty(Value.Designation) || Value.Designation == Value.StandardName
                ? Value.StandardName
                : $"{Value.StandardName} ({Value.Designation})";
        }

        public override bool CastFrom(object? source)
        {
            if (source == null)
                return false;

            switch (source)
            {
                case CrossSection value:
                    Value = value;
                    return true;
                case GH_CrossSection wrapped:
                    Value = wrapped.Value;
                    return true;
                // Blank strings skip this case and land in default, where a plain string is not
                // goo and so returns false; other text is trimmed first, so " UC305x305x137 "
                // parses like "UC305x305x137".
                case string name when !string.IsNullOrWhiteSpace(name) && SectionFactory.TryParse(name.Trim(), out CrossSection parsed):
                    Value = parsed;
                    return true;
                default:
                    // Covers text that arrives wrapped, such as a GH_String from a panel: the goo
                    // is turned into a string and parsed the same way.
                    if (source is IGH_Goo goo && GH_Convert.ToString(goo, out string? text, GH_Conversion.Both)
                        && !string.IsNullOrWhiteSpace(text)
                        && SectionFactory.TryParse(text!.Trim(), out CrossSection parsedFromGoo))
                    {
                        Value = parsedFromGoo;
                        return true;
                    }

                    return false;
            }
        }

        // ---------- helper for components ----------

        public static bool TryRead(IGH_DataAccess da, int index, out GH_CrossSection? section, out string error)
        {
            section = null;
            error = string.Empty;

            IGH_Goo? goo = null;
            // No data, or a null item, returns false with an empty error, so a caller can tell a
            // missing input from a bad one.
            if (!da.GetData(index, ref goo) || goo == null)
                return false;

            var wrapper = new GH_CrossSection();
            if (wrapper.CastFrom(goo) && wrapper.Value != null)
            {
                section = wrapper;
                return true;
            }

            // The message depends only on the text: blank text gives the short form, while "abc"
            // gives "'abc' is not a cross-section or a known designation. " followed by
            // DesignationHelp.
            GH_Convert.ToString(goo, out string? text, GH_Conversion.Both);
            error = string.IsNullOrWhiteSpace(text)
                ? "Expected a cross-section."
                : $"'{text!.Trim()}' is not a cross-section or a known designation. " + DesignationHelp;
            return false;
        }
    }
}
