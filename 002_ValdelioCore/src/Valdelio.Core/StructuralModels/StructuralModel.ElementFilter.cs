/*
 * Selects elements by optional text criteria. From reads the criteria out of a loosely typed
 * parameter dictionary. Matches tests one element against every criterion that is set, using
 * StructuralModel's level and category helpers, and Describe renders the active criteria for
 * messages. StructuralModel passes Matches to its element queries and edits, and checks Any before
 * operations that would otherwise act on every element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Materials;

namespace Valdelio.Core.StructuralModels
{
    /// <summary>
    /// Filtro de selección de elementos.
    /// Cada criterio es opcional; los no especificados no restringen. Se construye desde un
    /// diccionario de parámetros con <see cref="From"/> y se evalúa con la lógica ya existente de
    /// nivel/sección/material sobre el modelo.
    /// </summary>
    public sealed class ElementFilter
    {
        /// <summary>
        /// Empty strings count as unset, just like null. Every text comparison in Matches ignores
        /// letter case.
        /// </summary>
        public string Level;         // nivel
        public string Section;       // nombre de la propiedad-sección
        public string Material;      // nombre del material
        public string MaterialKind;  // Concrete | Steel | Timber | Aluminium | Masonry | Other
        public string Type;          // beam | shell
        public string Category;      // categoría por palabra clave
        public string NameContains;  // subcadena en Element.Name

        public static ElementFilter From(Dictionary<string, object> a)
        {
            // Only string values count. A missing key, a non-string value or a null dictionary all
            // leave the criterion null. Category takes "tag" and falls back to "group"; Type is
            // read from "elementKind".
            string S(string k) => a != null && a.TryGetValue(k, out var v) ? v as string : null;
            return new ElementFilter
            {
                Level = S("level"),
                Section = S("section"),
                Material = S("material"),
                MaterialKind = S("materialKind"),
                Type = S("elementKind"),
                Category = S("tag") ?? S("group"),
                NameContains = S("elementName")
            };
        }

        public bool Any =>
            !string.IsNullOrEmpty(Level) || !string.IsNullOrEmpty(Section) || !string.IsNullOrEmpty(Material) ||
            !string.IsNullOrEmpty(MaterialKind) || !string.IsNullOrEmpty(Type) || !string.IsNullOrEmpty(Category) ||
            !string.IsNullOrEmpty(NameContains);

        /// <summary>True si el elemento cumple TODOS los criterios especificados.</summary>
        public bool Matches(Element e)
        {
            // Stops at the first criterion that fails. An element with no LevelProperties has a
            // null level, which never equals a non-empty Level.
            if (!string.IsNullOrEmpty(Level))
                if (!StructuralModel.MatchesLevel(StructuralModel.LevelOf(e), Level)) return false;
            if (!string.IsNullOrEmpty(Section))
                if (!string.Equals(e.Property?.Name, Section, StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.IsNullOrEmpty(Material))
                if (!string.Equals(e.Property?.Material?.Name, Material, StringComparison.OrdinalIgnoreCase)) return false;
            // Unknown family text parses to Other, so it selects elements whose material type is
            // Other. Elements without a section or material never match.
            if (!string.IsNullOrEmpty(MaterialKind))
                if (e.Property?.Material == null || e.Property.Material.Type != ParseKind(MaterialKind)) return false;
            // Called without a guard because TypeMatches itself passes every element when Type is
            // empty.
            if (!TypeMatches(e, Type)) return false;
            if (!string.IsNullOrEmpty(Category))
                if (!StructuralModel.CategoriesOf(e).Any(c => string.Equals(c, Category, StringComparison.OrdinalIgnoreCase))) return false;
            if (!string.IsNullOrEmpty(NameContains))
                if (e.Name == null || e.Name.IndexOf(NameContains, StringComparison.OrdinalIgnoreCase) < 0) return false;
            return true;
        }

        public string Describe()
        {
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(Type)) parts.Add("tipo='" + Type + "'");
            if (!string.IsNullOrEmpty(Level)) parts.Add("nivel='" + Level + "'");
            if (!string.IsNullOrEmpty(Section)) parts.Add("sección='" + Section + "'");
            if (!string.IsNullOrEmpty(Material)) parts.Add("material='" + Material + "'");
            if (!string.IsNullOrEmpty(MaterialKind)) parts.Add("familia='" + MaterialKind + "'");
            if (!string.IsNullOrEmpty(Category)) parts.Add("categoría='" + Category + "'");
            if (!string.IsNullOrEmpty(NameContains)) parts.Add("nombre⊇'" + NameContains + "'");
            // Criteria appear in a fixed order, starting with type, joined by ", ". With none set,
            // the text is "sin criterios".
            return parts.Count > 0 ? string.Join(", ", parts) : "sin criterios";
        }

        /// <summary>
        /// The text is trimmed and lower-cased, so " Beam " works. "beam" matches beam elements,
        /// "link" matches both beam and link elements, and "shell" or "area" matches shells. Any
        /// other non-empty text matches nothing.
        /// </summary>
        internal static bool TypeMatches(Element e, string t)
        {
            if (string.IsNullOrEmpty(t)) return true;
            var k = t.Trim().ToLowerInvariant();
            return ((k == "beam" || k == "link") && e.Type == ElementType.Beam) ||
                   (k == "link" && e.Type == ElementType.Link) ||
                   ((k == "shell" || k == "area") && e.Type == ElementType.Shell);
        }

        internal static MaterialType ParseKind(string k)
        {
            // Accepts "wood" for Timber and both spellings of aluminium. Null, blank or
            // unrecognised text gives Other.
            switch ((k ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "concrete": return MaterialType.Concrete;
                case "steel": return MaterialType.Steel;
                case "timber": return MaterialType.Timber;
                case "wood": return MaterialType.Timber;
                case "aluminium": return MaterialType.Aluminium;
                case "aluminum": return MaterialType.Aluminium;
                case "masonry": return MaterialType.Masonry;
                default: return MaterialType.Other;
            }
        }
    }
}
