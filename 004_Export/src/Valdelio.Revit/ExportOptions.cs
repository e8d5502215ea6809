using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Valdelio.Revit;

/// <summary>Where an exported object's geometry comes from.</summary>
public enum GeometrySource
{
    Analytical,  // analytical members' curves
    Centerline,  // "Element Centerlines": location lines of linear elements
    Solid,       // the elements' solids
}

/// <summary>Revit categories that can be exported.</summary>
public enum ExportCategory
{
    Walls,
    Floors,
    Structure,             // structural columns: point-located, centreline through their bounding box
    StructuralFraming,
    StructuralFoundation,
    Pipes,
    Ducts,
    Conduits,
}

/// <summary>Element data that names a layer level or is written as a user string.</summary>
public enum Field
{
    Category, Source, Family, Type, Level, Mark, Comments,
    Length, Width, Depth, Height, Thickness, Area, Slope,
}

internal static class RevitCategories
{
    public static BuiltInCategory ToBuiltIn(ExportCategory category) => category switch
    {
        ExportCategory.Walls => BuiltInCategory.OST_Walls,
        ExportCategory.Floors => BuiltInCategory.OST_Floors,
        ExportCategory.Structure => BuiltInCategory.OST_StructuralColumns,
        ExportCategory.StructuralFraming => BuiltInCategory.OST_StructuralFraming,
        ExportCategory.StructuralFoundation => BuiltInCategory.OST_StructuralFoundation,
        ExportCategory.Pipes => BuiltInCategory.OST_PipeCurves,
        ExportCategory.Ducts => BuiltInCategory.OST_DuctCurves,
        ExportCategory.Conduits => BuiltInCategory.OST_Conduit,
        _ => throw new ArgumentOutOfRangeException(nameof(category)),
    };
}

/// <summary>What to export and how to lay it out in the .3dm.</summary>
public sealed class ExportOptions
{
    public HashSet<GeometrySource> Sources { get; set; } = new() { GeometrySource.Solid };

    public List<ExportCategory> Categories { get; set; } = Enum.GetValues(typeof(ExportCategory)).Cast<ExportCategory>().ToList();

    /// <summary>Layer levels below the model's root layer, outermost first.</summary>
    public List<Field> Hierarchy { get; set; } = new() { Field.Category, Field.Type };

    /// <summary>Per source, the fields written as user strings.</summary>
    public Dictionary<GeometrySource, List<Field>> Attributes { get; set; } = new()
    {
        [GeometrySource.Analytical] = new() { Field.Mark, Field.Length },
        [GeometrySource.Centerline] = new() { Field.Category, Field.Family, Field.Type, Field.Level, Field.Mark, Field.Length, Field.Slope },
        [GeometrySource.Solid] = new() { Field.Category, Field.Family, Field.Type, Field.Level, Field.Mark },
    };

    public bool RandomLayerColors { get; set; }
}
