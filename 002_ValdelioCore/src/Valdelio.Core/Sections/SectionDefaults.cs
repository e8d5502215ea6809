/*
 * Picks a default material family for a cross section and builds a matching material. Solid
 * rectangle and solid circle sections map to concrete, and every other section, including null,
 * maps to steel. CreateDefaultMaterial goes through PreferredMaterialType, so the two methods
 * always agree.
 */
using Valdelio.Core.Materials;

namespace Valdelio.Core.Sections
{
    /// <summary>
    /// Suggested materials for cross sections: structural shapes default to
    /// steel, solid RC sections (rectangle / circle) default to concrete.
    /// </summary>
    public static class SectionDefaults
    {
        public static MaterialType PreferredMaterialType(CrossSection? section) =>
            section is SolidRectangleSection or SolidCircleSection
                ? MaterialType.Concrete
                : MaterialType.Steel;

        public static bool IsSteelByDefault(CrossSection? section) =>
            PreferredMaterialType(section) == MaterialType.Steel;

        public static Material CreateDefaultMaterial(CrossSection? section, int id = 0)
        {
            if (PreferredMaterialType(section) == MaterialType.Steel)
            {
                // Only the steel material sets DesignStrength; the id passes straight through and
                // defaults to 0.
                return new Material(id, Tr.MaterialNames.Steel, 210000.0, 0.3, 7850.0, MaterialType.Steel)
                {
                    DesignStrength = 355.0
                };
            }

            return new Material(id, Tr.MaterialNames.Concrete, 33000.0, 0.2, 2500.0, MaterialType.Concrete);
        }
    }
}
