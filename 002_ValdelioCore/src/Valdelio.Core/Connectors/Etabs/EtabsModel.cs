/*
 * Builds an in-memory structural model from a parsed .e2k export by querying the parsed file for
 * each record kind and folding the records into name-keyed dictionaries and ordered lists. For
 * most object kinds, a later card with the same name replaces the earlier one. Materials, frame
 * sections, shell properties and point springs instead merge their cards field by field. After the
 * stories are read, ResolveVerticalGeometry turns the declared heights and elevations into
 * absolute elevations and fills private lookup tables. The ElevationOf, ElevationBelow and
 * ElevationLevelsBelow queries answer from those tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Connectors.Etabs;

/// <summary>
/// The structural content of an ETABS model, decoded from a .e2k text export.
/// Objects are kept by name; geometry stays as imported coordinates for the
/// translator. Pure data: file in, model out.
/// </summary>
public sealed class EtabsModel
{
    /// <summary>Unit system declared by the model (default metric).</summary>
    public EtabsUnits Units { get; private set; } = new("N", "m");

    /// <summary>Stories in file order (top-down), each with its elevation resolved.</summary>
    public IReadOnlyList<EtabsStory> Stories { get; private set; } = Array.Empty<EtabsStory>();

    /// <summary>
    /// Points are keyed by name, and a later card with the same name replaces the earlier one; Z is
    /// null when the card gave only two coordinates.
    /// </summary>
    public IReadOnlyDictionary<string, EtabsPoint> Points { get; private set; } =
        new Dictionary<string, EtabsPoint>();

    public IReadOnlyDictionary<string, EtabsMaterial> Materials { get; private set; } =
        new Dictionary<string, EtabsMaterial>();

    public IReadOnlyDictionary<string, EtabsFrameSection> FrameSections { get; private set; } =
        new Dictionary<string, EtabsFrameSection>();

    public IReadOnlyDictionary<string, EtabsShellProperty> ShellProperties { get; private set; } =
        new Dictionary<string, EtabsShellProperty>();

    /// <summary>
    /// A line card replaces any earlier line of the same name outright rather than merging, unlike
    /// materials and sections.
    /// </summary>
    public IReadOnlyDictionary<string, EtabsLine> Lines { get; private set; } =
        new Dictionary<string, EtabsLine>();

    public IReadOnlyDictionary<string, EtabsArea> Areas { get; private set; } =
        new Dictionary<string, EtabsArea>();

    /// <summary>
    /// The three assign lists keep one entry per card in file order, so one object can have several
    /// assigns.
    /// </summary>
    public IReadOnlyList<EtabsLineAssign> LineAssigns { get; private set; } = Array.Empty<EtabsLineAssign>();
    public IReadOnlyList<EtabsAreaAssign> AreaAssigns { get; private set; } = Array.Empty<EtabsAreaAssign>();
    public IReadOnlyList<EtabsPointAssign> PointAssigns { get; private set; } = Array.Empty<EtabsPointAssign>();

    /// <summary>POINT SPRINGS by spring name.</summary>
    public IReadOnlyDictionary<string, EtabsPointSpring> PointSprings { get; private set; } =
        new Dictionary<string, EtabsPointSpring>();

    /// <summary>COMBOS + COMBO DEFINITION.</summary>
    public IReadOnlyList<EtabsCombo> Combos { get; private set; } = Array.Empty<EtabsCombo>();

    /// <summary>GROUPS ASSIGNS — Line member → the groups it belongs to.</summary>
    public IReadOnlyDictionary<string, System.Collections.Generic.List<string>> LineGroups { get; private set; } =
        new Dictionary<string, System.Collections.Generic.List<string>>();

    /// <summary>GROUPS ASSIGNS — Area member → the groups it belongs to.</summary>
    public IReadOnlyDictionary<string, System.Collections.Generic.List<string>> AreaGroups { get; private set; } =
        new Dictionary<string, System.Collections.Generic.List<string>>();

    /// <summary>LOAD PATTERNS + LOAD PATTERN DEFINITIONS: name → type.</summary>
    public IReadOnlyDictionary<string, string> LoadPatterns { get; private set; } =
        new Dictionary<string, string>();

    /// <summary>Area, frame and point loads.</summary>
    public IReadOnlyList<EtabsObjectLoad> Loads { get; private set; } = Array.Empty<EtabsObjectLoad>();

    // ---- Derived vertical geometry ---------------------------------------

    private readonly Dictionary<string, double> _elevation = new();
    /// <summary>
    /// Holds each story's base elevation, which is the top of the story below it, or 0 for the
    /// lowest story.
    /// </summary>
    private readonly Dictionary<string, double> _elevationBelow = new();
    /// <summary>
    /// Holds each story's position in the top-down Stories list; ElevationLevelsBelow uses it to
    /// step between stories.
    /// </summary>
    private readonly Dictionary<string, int> _storyIndex = new();

    /// <summary>
    /// An unknown story name yields 0, which looks the same as a story whose top really sits at 0.
    /// </summary>
    public double ElevationOf(string story) =>
        _elevation.TryGetValue(story, out var z) ? z : 0;

    public double ElevationBelow(string story) =>
        _elevationBelow.TryGetValue(story, out var z) ? z : 0;

    /// <summary>
    /// Because Stories runs top-down, a positive levels moves toward lower stories. With stories
    /// [Roof, L2, L1], ElevationLevelsBelow("L2", 1) reads index 2 and returns L1's elevation. A
    /// levels value of 5 is clamped to the last index.
    /// </summary>
    public double ElevationLevelsBelow(string story, int levels)
    {
        // A story missing from the index falls back to its own elevation, which is 0 when the name
        // is unknown too.
        if (!_storyIndex.TryGetValue(story, out var i))
            return ElevationOf(story);
        var j = i + levels;
        if (j < 0) j = 0;
        if (j > Stories.Count - 1) j = Stories.Count - 1;
        return _elevation.TryGetValue(Stories[j].Name, out var z) ? z : ElevationOf(story);
    }

    // ---- Factories -------------------------------------------------------

    public static EtabsModel FromFile(string path) => From(E2kFile.ParseFile(path));

    public static EtabsModel FromText(string text) => From(E2kFile.Parse(text));

    /// <summary>
    /// The order of steps matters only where one step reads another's result:
    /// ResolveVerticalGeometry must run after Stories is assigned. Every other block reads only the
    /// parsed file.
    /// </summary>
    public static EtabsModel From(E2kFile file)
    {
        var model = new EtabsModel();

        // Units
        var unitRec = file.WithCommand(E2kCommands.Units).FirstOrDefault();
        // Only the first units card counts, and it needs at least two tokens; otherwise the "N",
        // "m" default stays.
        if (unitRec is not null && unitRec.Tokens.Count >= 2)
            model.Units = new EtabsUnits(unitRec.Tokens[0].Value, unitRec.Tokens[1].Value);

        // Stories — written in top-down order; keep it, just resolve elevations.
        var stories = file.WithCommand(E2kCommands.Story)
            .Select(r => new EtabsStory(
                r.Name ?? E2kCommands.DefaultStoryName,
                r.GetDouble(E2kCommands.StoryHeight),
                r.GetDouble(E2kCommands.StoryElevation)))
            .ToList();
        model.Stories = stories;
        // Fills _elevation, _elevationBelow and _storyIndex, so every elevation query before this
        // call would return fallbacks.
        model.ResolveVerticalGeometry();

        // Points
        var points = new Dictionary<string, EtabsPoint>();
        // Only cards in the points section whose command matches case-insensitively are read;
        // anything else in that section is skipped.
        foreach (var r in file.InSection(E2kCommands.SectionPoints))
        {
            if (!string.Equals(r.Command, E2kCommands.Point, StringComparison.OrdinalIgnoreCase))
                continue;
            var name = r.Name;
            if (name is null) continue;
            // The numeric tokens after the point's own name are its coordinates;
            // Z is optional.
            var coords = r.Tokens.Skip(1).Select(t => TryDouble(t)).Where(v => v.HasValue)
                          .Select(v => v!.Value).ToList();
            // The coordinates keep only the tokens that parse as numbers. Fewer than two such
            // values drops the point entirely, and a third value becomes Z.
            if (coords.Count < 2) continue;
            double? z = coords.Count > 2 ? coords[2] : null;
            points[name] = new EtabsPoint(name, coords[0], coords[1], z);
        }
        model.Points = points;

        var materials = new Dictionary<string, EtabsMaterial>();
        foreach (var r in file.WithCommand(E2kCommands.Material))
        {
            var mName = r.Name;
            if (mName is null) continue;
            // A material's first card creates the entry, and ??= lets a later card fill only
            // fields that are still null, so the first value read for a field wins.
            if (!materials.TryGetValue(mName, out var m))
                materials[mName] = m = new EtabsMaterial { Name = mName };
            m.Type ??= r.GetString(E2kCommands.MaterialType);
            m.E ??= r.GetDouble(E2kCommands.E);
            m.Poisson ??= r.GetDouble(E2kCommands.Poisson);
            m.WeightPerVolume ??= r.GetDouble(E2kCommands.MaterialUnitWeight);
        }
        model.Materials = materials;

        // Frame sections merge across cards the same way as materials: the first non-null value
        // seen for each field is kept.
        var frameSections = new Dictionary<string, EtabsFrameSection>();
        foreach (var r in file.WithCommand(E2kCommands.FrameSection))
        {
            var name = r.Name;
            if (name is null) continue;
            if (!frameSections.TryGetValue(name, out var s))
                frameSections[name] = s = new EtabsFrameSection { Name = name };
            s.Material ??= r.GetString(E2kCommands.Material);
            s.Shape ??= r.GetString(E2kCommands.Shape);
            s.Depth ??= r.GetDouble(E2kCommands.Depth);
            s.Width ??= r.GetDouble(E2kCommands.Width);
            s.FlangeThickness ??= r.GetDouble(E2kCommands.TopFlangeThickness);
            s.WebThickness ??= r.GetDouble(E2kCommands.WebThickness);
        }
        model.FrameSections = frameSections;

        var shells = new Dictionary<string, EtabsShellProperty>();
        foreach (var r in file.WithCommand(E2kCommands.ShellProperty))
        {
            var name = r.Name;
            if (name is null) continue;
            if (!shells.TryGetValue(name, out var p))
                shells[name] = p = new EtabsShellProperty { Name = name };
            p.Material ??= r.GetString(E2kCommands.Material);
            // Thickness is taken from the first of the slab, wall and deck keys present on the
            // first card that gives any of them.
            p.Thickness ??= r.GetDouble(E2kCommands.SlabThickness)
                         ?? r.GetDouble(E2kCommands.WallThickness)
                         ?? r.GetDouble(E2kCommands.DeckSlabDepth);
            p.ModelingType ??= r.GetString(E2kCommands.ShellType);
            // The switch always picks a kind, so only a shell's first card decides it. When the
            // type key is missing or unrecognised, the kind is Wall if the card's section text
            // contains the wall marker and Slab otherwise.
            if (p.Kind == EtabsShellKind.Unknown)
            {
                var type = r.GetString(E2kCommands.ShellPropertyType);
                p.Kind = type switch
                {
                    E2kCommands.ShellWall => EtabsShellKind.Wall,
                    E2kCommands.ShellSlab => EtabsShellKind.Slab,
                    E2kCommands.ShellDeck => EtabsShellKind.Deck,
                    _ => r.Section.IndexOf(E2kCommands.WallMarker, StringComparison.OrdinalIgnoreCase) >= 0
                        ? EtabsShellKind.Wall
                        : EtabsShellKind.Slab,
                };
            }
        }
        model.ShellProperties = shells;

        // Lines — name, type, two end points and an optional integer fifth token.
        var lines = new Dictionary<string, EtabsLine>();
        foreach (var r in file.WithCommand(E2kCommands.Line))
        {
            // A line needs a name, a type and two end points; a shorter card is skipped.
            if (r.Tokens.Count < 4) continue;
            var name = r.Tokens[0].Value;
            var type = ParseLineType(r.Tokens[1].Value);
            // A missing or non-integer fifth token gives a level offset of 0.
            var levelOffset = r.Tokens.Count > 4 && int.TryParse(r.Tokens[4].Value, out var offset) ? offset : 0;
            lines[name] = new EtabsLine(name, type, r.Tokens[2].Value, r.Tokens[3].Value, levelOffset);
        }
        model.Lines = lines;

        var areas = new Dictionary<string, EtabsArea>();
        foreach (var r in file.WithCommand(E2kCommands.Area))
        {
            // "Area <name> <type> <n> <p1> … <pn> <node1> … <noden>"
            if (r.Tokens.Count < 3) continue;
            var name = r.Tokens[0].Value;
            var type = r.Tokens[1].Value;
            // A non-numeric count skips the card.
            if (!int.TryParse(r.Tokens[2].Value, out var n)) continue;
            // With n = 4, tokens 3–6 are the points and tokens 7–10 the nodes. A card cut short
            // yields shorter lists, since Take stops at the end.
            var pts = r.Tokens.Skip(3).Take(n).Select(t => t.Value).ToList();
            // A node token that is not an integer becomes 0 rather than dropping the area.
            var nodes = r.Tokens.Skip(3 + n).Take(n)
                .Select(t => int.TryParse(t.Value, out var v) ? v : 0).ToList();
            areas[name] = new EtabsArea(name, type, pts, nodes);
        }
        model.Areas = areas;

        // The cardinal point is read as a double and rounded to the nearest integer, and stays
        // null when absent. The angle defaults to 0.
        model.LineAssigns = file.WithCommand(E2kCommands.LineAssign)
            .Where(r => r.Tokens.Count >= 2)
            .Select(r => new EtabsLineAssign(
                r.Tokens[0].Value,
                r.Tokens[1].Value,
                r.GetString(E2kCommands.AssignSection),
                r.GetDouble(E2kCommands.CardinalPoint) is { } cardinalPoint ? (int)Math.Round(cardinalPoint) : (int?)null,
                r.GetDouble(E2kCommands.Angle) ?? 0,
                r.GetString(E2kCommands.Release),
                ReadModifiers(r)))
            .ToList();

        // Area assigns, like the other assign kinds, require at least two tokens and take their
        // first two tokens as positional values.
        model.AreaAssigns = file.WithCommand(E2kCommands.AreaAssign)
            .Where(r => r.Tokens.Count >= 2)
            .Select(r => new EtabsAreaAssign(
                r.Tokens[0].Value, r.Tokens[1].Value,
                r.GetString(E2kCommands.AssignSection), ReadModifiers(r)))
            .ToList();

        // Point assigns keep the restraint and spring-property strings as read; they are not
        // looked up in PointSprings here.
        model.PointAssigns = file.WithCommand(E2kCommands.PointAssign)
            .Where(r => r.Tokens.Count >= 2)
            .Select(r => new EtabsPointAssign(
                r.Tokens[0].Value, r.Tokens[1].Value,
                r.GetString(E2kCommands.Restraint),
                r.GetString(E2kCommands.SpringProperty)))
            .ToList();

        // Point springs merge their cards per spring name, field by field —
        // a nonzero value already read is kept.
        var springs = new Dictionary<string, EtabsPointSpring>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in file.WithCommand(E2kCommands.PointSpring))
        {
            if (r.Name is null) continue;
            // prev stays null for a new spring name, so every field then starts from 0.
            springs.TryGetValue(r.Name, out var prev);
            // A field's value is only replaced while it is still 0. If one card gives Ux = 2 and a
            // later one Ux = 5, the spring keeps 2; if the first gave 0 or nothing, it takes 5.
            springs[r.Name] = new EtabsPointSpring(
                r.Name,
                Num(prev?.Ux ?? 0, E2kCommands.Ux, r),
                Num(prev?.Uy ?? 0, E2kCommands.Uy, r),
                Num(prev?.Uz ?? 0, E2kCommands.Uz, r),
                Num(prev?.Rx ?? 0, E2kCommands.Rx, r),
                Num(prev?.Ry ?? 0, E2kCommands.Ry, r),
                Num(prev?.Rz ?? 0, E2kCommands.Rz, r));
        }
        model.PointSprings = springs;

        // Combos — one combo per name; each card may set the type and add one
        // constituent case or combo with its scale factor.
        var combos = new List<EtabsCombo>();
        // The list keeps combos in order of first appearance, while the case-insensitive map finds
        // an existing combo, so "ULS1" and "uls1" share one entry.
        var comboByName = new Dictionary<string, EtabsCombo>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in file.WithCommand(E2kCommands.Combo))
        {
            if (r.Name is null) continue;
            if (!comboByName.TryGetValue(r.Name, out var combo))
            {
                combo = new EtabsCombo(r.Name);
                comboByName[r.Name] = combo;
                combos.Add(combo);
            }
            // Unlike materials, the type is overwritten by each later card that carries one, so
            // the last type seen wins.
            var type = r.GetString(E2kCommands.MaterialType);
            if (type is not null) combo.Type = type;

            // One constituent per card is taken from the first key present, in this order; its
            // scale factor defaults to 1.
            var member = r.GetString(E2kCommands.ComboLoadCase)
                      ?? r.GetString(E2kCommands.ComboCombo)
                      ?? r.GetString(E2kCommands.LoadCase);
            if (member is not null)
                combo.Components.Add(new EtabsComboComponent(member, r.GetDouble(E2kCommands.ComboScaleFactor) ?? 1));
        }
        model.Combos = combos;

        // Groups — the group's name is the record's first token, the member
        // object's kind the second and its name the third; each member keeps the
        // groups it belongs to. Line and area members are kept in
        // separate maps because a Name-scoped selector on a line group must not
        // also select an area that happens to share the name.
        var lineGroups = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        // Member names are matched case-sensitively here, while the object kind in the second
        // token is upper-cased before matching.
        var areaGroups = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        foreach (var r in file.WithCommand(E2kCommands.Group))
        {
            if (r.Tokens.Count < 3) continue;
            var group = r.Tokens[0].Value;
            // Only line and area members are kept; any other kind of member is ignored.
            var dict = r.Tokens[1].Value.ToUpperInvariant() switch
            {
                E2kCommands.Line => lineGroups,
                E2kCommands.Area => areaGroups,
                _ => null,
            };
            if (dict is null) continue;
            var member = r.Tokens[2].Value;
            if (!dict.TryGetValue(member, out var groups))
                dict[member] = groups = new List<string>();
            // A member listed twice in the same group keeps a single entry.
            if (!groups.Contains(group)) groups.Add(group);
        }
        model.LineGroups = lineGroups;
        model.AreaGroups = areaGroups;

        // Load-pattern cards are read before load-case cards, and the first card for a name wins
        // case-insensitively, so a load pattern takes precedence over a load case of the same
        // name.
        var patterns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in file.WithCommand(E2kCommands.LoadPattern)
                              .Concat(file.WithCommand(E2kCommands.LoadCase)))
        {
            var name = r.Name;
            if (name is null || patterns.ContainsKey(name)) continue;
            patterns[name] = r.GetString(E2kCommands.MaterialType);
        }
        model.LoadPatterns = patterns;

        // Loads are grouped by target: all area loads first, then frame loads, then point loads,
        // each group in file order.
        var loads = new List<EtabsObjectLoad>();
        loads.AddRange(file.WithCommand(E2kCommands.AreaLoadUniform).Select(r => ReadLoad(r, EtabsLoadTarget.Area)));
        loads.AddRange(file.WithCommand(E2kCommands.FrameLoadUniform).Select(r => ReadLoad(r, EtabsLoadTarget.Frame)));
        loads.AddRange(file.WithCommand(E2kCommands.PointLoadForce).Select(r => ReadLoad(r, EtabsLoadTarget.Point)));
        model.Loads = loads;

        return model;
    }

    /// <summary>
    /// Type tokens are upper-cased before matching, and an unrecognised type becomes Other rather
    /// than failing.
    /// </summary>
    private static EtabsLineType ParseLineType(string t) => t.ToUpperInvariant() switch
    {
        E2kCommands.TypeColumn => EtabsLineType.Column,
        E2kCommands.TypeBeam => EtabsLineType.Beam,
        E2kCommands.TypeBrace => EtabsLineType.Brace,
        _ => EtabsLineType.Other,
    };

    /// <summary>Pull the MODIFIERS sub-fields off an assignment card, if any.</summary>
    private static IReadOnlyDictionary<string, double> ReadModifiers(E2kRecord rec)
    {
        Dictionary<string, double>? m = null;
        // The loop stops one token short of the end because each key's value is the token after
        // it.
        for (var i = 0; i < rec.Tokens.Count - 1; i++)
        {
            var key = rec.Tokens[i].Value;
            if (rec.Tokens[i].Quoted || key is null) continue;
            // Quoted tokens are skipped. A key must start with the modifier prefix and be longer
            // than seven characters; the text after its first seven characters becomes the
            // modifier name.
            if (!key.StartsWith(E2kCommands.ModifierPrefix, StringComparison.OrdinalIgnoreCase) || key.Length <= 7)
                continue;
            if (double.TryParse(rec.Tokens[i + 1].Value, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture, out var v))
                (m ??= new Dictionary<string, double>())[key.Substring(7)] = v;
        }
        // Cards without modifiers share the EmptyModifiers instance instead of each getting its
        // own empty dictionary.
        return m ?? EtabsLineAssign.EmptyModifiers;
    }

    /// <summary>
    /// Keep a nonzero value already read for a spring field; otherwise take the
    /// card's value (0 when absent).
    /// </summary>
    private static double Num(double prev, string key, E2kRecord rec)
    {
        // A zero already read counts as unset, so a later card can still supply a value.
        var v = rec.GetDouble(key);
        return prev != 0 ? prev : v ?? 0;
    }

    /// <summary>Read one load applied to an area, frame or point.</summary>
    internal static EtabsObjectLoad ReadLoad(E2kRecord rec, EtabsLoadTarget target)
    {
        // A single uniform value, or failing that a temperature, sets both ends of the load to the
        // same value.
        var uniform = rec.GetDouble(E2kCommands.LoadValue) ?? rec.GetDouble(E2kCommands.Temperature);
        // Without a uniform value, the start value comes from either start key and defaults to 0.
        var value = uniform ?? rec.GetDouble(E2kCommands.LoadValueStart) ?? rec.GetDouble(E2kCommands.ValueStart) ?? 0;
        // The end value falls back to the start value. A card with a start of 2 and no end key
        // gives Value = 2 and ValueEnd = 2.
        var valueEnd = uniform ?? rec.GetDouble(E2kCommands.LoadValueEnd) ?? rec.GetDouble(E2kCommands.ValueEnd)
                    ?? value;

        // The object and story come from the first two tokens and are empty when missing. The load
        // positions default to 0 and 1.
        return new EtabsObjectLoad
        {
            Target = target,
            Kind = rec.GetString(E2kCommands.MaterialType),
            Object = rec.Tokens.Count > 0 ? rec.Tokens[0].Value : string.Empty,
            Story = rec.Tokens.Count > 1 ? rec.Tokens[1].Value : string.Empty,
            LoadPattern = rec.GetString(E2kCommands.LoadPatternField)
                       ?? rec.GetString(E2kCommands.LoadCase)
                       ?? rec.GetString(E2kCommands.ComboLoadCase)
                       ?? string.Empty,
            Direction = rec.GetString(E2kCommands.LoadDirection),
            Value = value,
            ValueEnd = valueEnd,
            PosStart = rec.GetDouble(E2kCommands.LoadDistI) ?? rec.GetDouble(E2kCommands.LoadDist) ?? 0,
            PosEnd = rec.GetDouble(E2kCommands.LoadDistJ) ?? rec.GetDouble(E2kCommands.LoadDistEnd) ?? 1,
        };
    }

    // ---- Helpers ---------------------------------------------------------

    private static double? TryDouble(E2kToken t) =>
        double.TryParse(t.Value, System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : (double?)null;

    /// <summary>
    /// Turn per-story heights/elevations into absolute elevations.
    /// ETABS convention: elevations are the TOP of each story; the ground
    /// story declared only with a height has its base at 0.
    /// </summary>
    private void ResolveVerticalGeometry()
    {
        // Walk from the base up: Z of a story's base.
        double z = 0;
        // The list is top-down, so the base story is the last one.
        for (var i = Stories.Count - 1; i >= 0; i--)
        {
            // The loop runs bottom-up because a height-only story needs the top elevation of the
            // story below it.
            var s = Stories[i];
            // baseZ is the top of the story below, or 0 for the lowest story.
            double baseZ = z;
            // An explicit elevation replaces the running total, so the stories above build on it.
            // For top-down [Roof h=3, L2 elev=6, L1 h=3], L1 gets 3, L2 gets 6 with base 3, and
            // Roof gets 9 with base 6.
            if (s.ExplicitElevation is { } top)
            {
                z = top;
            }
            else
            {
                // Height-only story sits above the one below it.
                var h = s.Height ?? 0;
                // A story with neither height nor elevation gets a height of 0, so its top equals
                // its base.
                z += h;
            }
            // The story object itself is updated as well as the lookup tables, so
            // Stories[i].Elevation matches ElevationOf.
            s.Elevation = z;
            _elevation[s.Name] = z;
            _elevationBelow[s.Name] = baseZ;
        }

        // With duplicate story names, the later assignment wins, so the name maps to its lowest
        // occurrence in the top-down list.
        _storyIndex.Clear();
        for (var i = 0; i < Stories.Count; i++)
            _storyIndex[Stories[i].Name] = i;
    }
}
