/*
 * Converts loads to and from one line of semicolon-separated text. The first field is a kind tag,
 * the second the load case name, and kind-specific fields follow. Vectors are written as three
 * comma-separated numbers and doubles in round-trip invariant-culture form, so values read back
 * unchanged. Optional trailing fields are left out on write when they hold a default, and the
 * parsers fall back when such a field is missing or unreadable. TryParse dispatches on the tag to
 * one parser per kind, each returning false when its required fields are absent or do not parse.
 */
using System;
using System.Globalization;
using Valdelio.Core.Geometry;

namespace Valdelio.Core.Loads
{
    public static class LoadSerialization
    {
        public static string Serialize(Load? load)
        {
            switch (load)
            {
                case LineLoad line:
                    // A uniform line load writes four fields; a non-uniform one adds the end force
                    // and the start and end positions, seven fields in all.
                    var serialized = $"line;{line.CaseName};{line.Axes};{Serialize(line.ForcePerLengthStart)}";
                    if (!line.IsUniform)
                    {
                        serialized += $";{Serialize(line.ForcePerLengthEnd)};{Serialize(line.StartPosition)};{Serialize(line.EndPosition)}";
                    }
                    return serialized;

                // This guarded case must come before the unguarded one for the same type; a
                // direction within 1e-9 of (0,0,-1) is left out of the text.
                case AddedMassLoad mass when IsDefaultDirection(mass.Direction):
                    return $"mass;{mass.CaseName};{Serialize(mass.Value)}";
                case AddedMassLoad mass:
                    return $"mass;{mass.CaseName};{Serialize(mass.Value)};{Serialize(mass.Direction)}";

                case AreaPressureLoad pressure:
                    return $"pressure;{pressure.CaseName};{Serialize(pressure.Pressure)}";
                case AreaVectorLoad vector:
                    return $"areavector;{vector.CaseName};{Serialize(vector.ForcePerArea)}";
                case LoadPatch patch:
                    return $"patch;{patch.CaseName};{Serialize(patch.ForcePerArea)};{patch.Distribution}";
                // A gradient of exactly zero is not written; TryParseThermal reads a missing
                // gradient back as 0.0.
                case ThermalLoad thermal when thermal.Gradient != 0.0:
                    return $"thermal;{thermal.CaseName};{Serialize(thermal.TemperatureChange)};{Serialize(thermal.Gradient)}";
                case ThermalLoad thermal:
                    return $"thermal;{thermal.CaseName};{Serialize(thermal.TemperatureChange)}";
                default:
                    // Other load types fall back to their Summary() text, and null yields an empty
                    // string.
                    return load?.Summary() ?? string.Empty;
            }
        }

        public static bool TryParse(string text, out Load? load)
        {
            load = null;
            if (string.IsNullOrWhiteSpace(text)) return false;
            // Fields after the tag are not trimmed here; number parsing tolerates surrounding
            // spaces itself.
            var parts = text.Trim().Split(';');
            // Tag matching ignores case and surrounding spaces, so " LINE;..." is accepted.
            switch (parts[0].Trim().ToLowerInvariant())
            {
                case "line": return TryParseLine(parts, out load);
                case "mass": return TryParseMass(parts, out load);
                case "pressure": return TryParsePressure(parts, out load);
                case "areavector": return TryParseAreaVector(parts, out load);
                case "thermal": return TryParseThermal(parts, out load);
                case "patch": return TryParsePatch(parts, out load);
                default: return false;
            }
        }

        private static bool TryParseLine(string[] parts, out Load? load)
        {
            load = null;
            if (parts.Length < 4 || !TryParseVector(parts[3], out var start)) return false;
            var loadCase = LoadCaseNaming.FromName(parts[1]);
            // Any axes text other than "Local", compared case-insensitively, becomes Global.
            var axes = ParseAxes(parts[2]);
            // All three extra fields must parse for a varying load; otherwise the load is built as
            // uniform from the start vector and the extra fields are ignored.
            if (parts.Length >= 7 && TryParseVector(parts[4], out var end) && TryParseDouble(parts[5], out var from) && TryParseDouble(parts[6], out var to))
            {
                load = new LineLoad(loadCase, start, end, from, to, axes);
                return true;
            }
            load = new LineLoad(loadCase, start, axes);
            return true;
        }

        private static bool TryParseMass(string[] parts, out Load? load)
        {
            load = null;
            if (parts.Length < 3 || !TryParseDouble(parts[2], out var value)) return false;
            // A missing or unreadable direction passes null to the constructor.
            Vector3? direction = parts.Length >= 4 && TryParseVector(parts[3], out var parsed) ? parsed : null;
            // Distribution is not part of the text, so parsed masses always get Auto.
            load = new AddedMassLoad(LoadCaseNaming.FromName(parts[1]), value, MassDistribution.Auto, direction);
            return true;
        }

        private static bool TryParsePressure(string[] parts, out Load? load)
        {
            load = null;
            if (parts.Length < 3 || !TryParseDouble(parts[2], out var pressure)) return false;
            load = new AreaPressureLoad(LoadCaseNaming.FromName(parts[1]), pressure);
            return true;
        }

        private static bool TryParseAreaVector(string[] parts, out Load? load)
        {
            load = null;
            if (parts.Length < 3 || !TryParseVector(parts[2], out var value)) return false;
            load = new AreaVectorLoad(LoadCaseNaming.FromName(parts[1]), value);
            return true;
        }

        private static bool TryParseThermal(string[] parts, out Load? load)
        {
            load = null;
            if (parts.Length < 3 || !TryParseDouble(parts[2], out var temperature)) return false;
            var gradient = parts.Length >= 4 && TryParseDouble(parts[3], out var parsedGradient) ? parsedGradient : 0.0;
            load = new ThermalLoad(LoadCaseNaming.FromName(parts[1]), temperature, gradient);
            return true;
        }

        private static bool TryParsePatch(string[] parts, out Load? load)
        {
            load = null;
            if (parts.Length < 3 || !TryParseVector(parts[2], out var value)) return false;
            // An absent or unrecognised distribution name, matched case-insensitively, falls back
            // to Uniform.
            var distribution = parts.Length >= 4 && Enum.TryParse<LoadPatchDistribution>(parts[3].Trim(), true, out var parsed)
                ? parsed
                : LoadPatchDistribution.Uniform;
            load = new LoadPatch(LoadCaseNaming.FromName(parts[1]), value, distribution);
            return true;
        }

        private static string Serialize(Vector3 value) => $"{Serialize(value.X)},{Serialize(value.Y)},{Serialize(value.Z)}";
        /// <summary>
        /// "R" gives round-trip text, e.g. 0.1 writes as "0.1" and reads back as the same double;
        /// the invariant culture keeps "." as the decimal mark, leaving commas free to separate
        /// vector components.
        /// </summary>
        private static string Serialize(double value) => value.ToString("R", CultureInfo.InvariantCulture);
        /// <summary>
        /// NumberStyles.Any also accepts surrounding whitespace, signs and exponents.
        /// </summary>
        private static bool TryParseDouble(string text, out double value) => double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        private static bool TryParseVector(string text, out Vector3 value)
        {
            value = default;
            var parts = text.Split(',');
            // Exactly three components are required, so "1,2" and "1,2,3,4" both fail.
            if (parts.Length != 3) return false;
            if (TryParseDouble(parts[0], out var x) && TryParseDouble(parts[1], out var y) && TryParseDouble(parts[2], out var z)) { value = new Vector3(x, y, z); return true; }
            return false;
        }
        private static LoadAxes ParseAxes(string text) => string.Equals(text?.Trim(), LoadAxes.Local.ToString(), StringComparison.OrdinalIgnoreCase) ? LoadAxes.Local : LoadAxes.Global;
        /// <summary>
        /// A tolerance of 1e-9 per axis lets a direction that equals (0,0,-1) up to rounding still
        /// count as the default.
        /// </summary>
        private static bool IsDefaultDirection(Vector3 value) => Math.Abs(value.X) < 1e-9 && Math.Abs(value.Y) < 1e-9 && Math.Abs(value.Z + 1.0) < 1e-9;
    }
}
