using System;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Valdelio.Revit;

/// <summary>Reads a <see cref="Field"/> of a Revit element as text; lengths in mm, areas in mm², slopes in degrees.</summary>
internal static class ElementInfo
{
    // The level an element stands on is a differently named parameter per category.
    private static readonly string[] LevelParameters = { "Level", "Reference Level", "Base Level", "Base Constraint" };

    public static string? Value(Document doc, Element? e, GeometrySource src, Field f)
    {
        if (f == Field.Source) return src.ToString();
        if (e == null) return null;

        // An element with neither an analytical curve nor a location curve has no axis; Length and
        // Slope then fall back to a parameter lookup.
        Autodesk.Revit.DB.Curve? axis = e is AnalyticalMember am ? am.GetCurve() : (e.Location as LocationCurve)?.Curve;
        switch (f)
        {
            case Field.Category:
                return e.Category?.Name;
            case Field.Level:
                // Returns the first non-empty value in list order.
                return LevelParameters.Select(n => Text(e.LookupParameter(n), 1)).FirstOrDefault(v => !string.IsNullOrEmpty(v));
            case Field.Length when axis != null:
                return Number(axis.Length * RevitToRhino.FeetToMm);
            case Field.Slope when axis != null:
                XYZ d = axis.GetEndPoint(1).Subtract(axis.GetEndPoint(0));
                // Angle above horizontal from the endpoints, 0 to 90. Example: rise 1 over run 1
                // gives 45.
                return Number(Math.Atan2(Math.Abs(d.Z), Math.Sqrt(d.X * d.X + d.Y * d.Y)) * 180 / Math.PI);
        }

        // The field's name is the parameter name. Double values are converted from feet or ft²,
        // and a Slope parameter from radians.
        double scale = f switch
        {
            Field.Length or Field.Width or Field.Depth or Field.Height or Field.Thickness => RevitToRhino.FeetToMm,
            Field.Area => RevitToRhino.FeetToMm * RevitToRhino.FeetToMm,
            Field.Slope => 180 / Math.PI,
            _ => 1,
        };
        return Text(e.LookupParameter(f.ToString()), scale);
    }

    private static string? Text(Parameter? p, double scale) =>
        p == null || !p.HasValue ? null
        : p.StorageType == StorageType.Double ? Number(p.AsDouble() * scale)
        : p.AsString() ?? p.AsValueString();

    /// <summary>
    /// Three decimals, always with '.' as the separator.
    /// </summary>
    private static string Number(double v) => Math.Round(v, 3).ToString(CultureInfo.InvariantCulture);
}
