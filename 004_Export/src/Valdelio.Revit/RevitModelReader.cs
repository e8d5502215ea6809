/*
 * Gathers Revit elements and turns each into a Rhino geometry item tagged with the source that
 * produced it. Read runs up to three passes in a fixed order (analytical members, then
 * centerlines, then solids), each only if its source is listed in options.Sources, and
 * concatenates their results. The centerline and solid passes walk options.Categories through
 * Collect. TrySolid builds solid geometry by meshing all of an element's solids through
 * RevitToRhino; when there is exactly one solid it prefers a brep and keeps the mesh as a
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Rhino.Geometry;
using Curve = Rhino.Geometry.Curve;
using Mesh = Rhino.Geometry.Mesh;

namespace Valdelio.Revit;

/// <summary>Collects the selected Revit elements and converts each one into Rhino geometry.</summary>
internal static class RevitModelReader
{
    // Categories that represent length-based members. When "Element Centerlines" is chosen
    // for these, their location line is used; otherwise their solid brep is exported.
    private static readonly HashSet<ExportCategory> LinearCategories = new()
    {
        ExportCategory.Pipes, ExportCategory.Conduits, ExportCategory.Ducts,
        ExportCategory.StructuralFraming, ExportCategory.Structure,
    };

    /// <summary>
    /// Geometry is a curve for analytical and centerline items, and a Brep or Mesh for solid items;
    /// FallbackMesh is set only by TrySolid.
    /// </summary>
    public struct Item
    {
        public GeometryBase? Geometry;    // Curve or Brep
        public Mesh? FallbackMesh;        // used when the brep conversion fails
        public GeometrySource Source;
        public Element? Element;
    }

    /// <summary>
    /// For linear categories the same element can appear twice, once as a centerline and once as a
    /// solid, when both sources are selected.
    /// </summary>
    public static List<Item> Read(Document doc, ExportOptions options)
    {
        var items = new List<Item>();
        if (options.Sources.Contains(GeometrySource.Analytical)) items.AddRange(Analytical(doc));
        if (options.Sources.Contains(GeometrySource.Centerline)) items.AddRange(Centerlines(doc, options));
        if (options.Sources.Contains(GeometrySource.Solid))      items.AddRange(Solids(doc, options));
        return items;
    }

    // ----- sources ------------------------------------------------------------------------

    private static IEnumerable<Item> Analytical(Document doc)
    {
        // This pass ignores options.Categories and takes every AnalyticalMember in the document;
        // members whose curve converts to null are dropped without a record.
        foreach (AnalyticalMember am in new FilteredElementCollector(doc).OfClass(typeof(AnalyticalMember)).Cast<AnalyticalMember>())
        {
            var c = RevitToRhino.Curve(am.GetCurve());
            if (c != null) yield return new Item { Geometry = c, Source = GeometrySource.Analytical, Element = am };
        }
    }

    private static IEnumerable<Item> Centerlines(Document doc, ExportOptions options)
    {
        // When both Centerline and Solid are ticked, centerline rows for non-linear
        // categories are skipped (they'd duplicate the solid geometry) – only the solid is exported.
        bool solidPass = options.Sources.Contains(GeometrySource.Solid);
        foreach (ExportCategory cat in options.Categories)
        {
            bool linear = LinearCategories.Contains(cat);
            foreach (Element e in Collect(doc, cat))
            {
                if (linear)
                {
                    // Members placed by a point, such as columns, have no LocationCurve, so they
                    // get a vertical axis from ColumnCenterline instead.
                    Curve? c = e.Location is LocationCurve lc && lc.Curve != null
                        ? RevitToRhino.Curve(lc.Curve)
                        : ColumnCenterline(e);
                    if (c != null) yield return new Item { Geometry = c, Source = GeometrySource.Centerline, Element = e };
                }
                else if (!solidPass && TrySolid(e, out var item))
                {
                    // This item comes from TrySolid, so it keeps Source = Solid even though it was
                    // produced by the centerline pass.
                    yield return item;
                }
            }
        }
    }

    private static IEnumerable<Item> Solids(Document doc, ExportOptions options)
    {
        foreach (ExportCategory cat in options.Categories)
            foreach (Element e in Collect(doc, cat))
                if (TrySolid(e, out var item)) yield return item;
    }

    /// <summary>
    /// Returns false when the element has no solids with volume or when triangulation yields no
    /// faces. With several solids only the merged mesh is used, because a brep is attempted only
    /// for a single solid.
    /// </summary>
    private static bool TrySolid(Element e, out Item item)
    {
        item = default;
        // The solids are materialised into a list because they are counted and indexed below, and
        // GetSolids is a lazy iterator.
        var solids = new List<Solid>(GetSolids(e));
        Mesh? mesh = RevitToRhino.SolidsToMesh(solids);
        if (mesh == null) return false;

        GeometryBase geometry = mesh;
        if (solids.Count == 1)
        {
            Brep? brep = RevitToRhino.SolidToBrep(solids[0]);
            if (brep != null) geometry = brep;        // exact planar brep preferred; mesh kept as fallback
        }
        item = new Item { Geometry = geometry, FallbackMesh = mesh, Source = GeometrySource.Solid, Element = e };
        return true;
    }

    // ----- helpers ------------------------------------------------------------------------

    private static IEnumerable<Element> Collect(Document doc, ExportCategory cat) =>
        new FilteredElementCollector(doc).OfCategory(RevitCategories.ToBuiltIn(cat)).WhereElementIsNotElementType();

    /// <summary>Fallback axis for point-hosted members (columns): vertical line through the location.</summary>
    private static Curve? ColumnCenterline(Element e)
    {
        // A null view gives the model bounding box; its Z range sets the line ends. Example: Z
        // from 0 to 10 ft gives a line from 0 to 3048 mm.
        var bb = e.get_BoundingBox(null);
        if (bb == null) return null;
        double x, y;
        if (e.Location is LocationPoint lp) { x = lp.Point.X; y = lp.Point.Y; }
        else { x = (bb.Min.X + bb.Max.X) / 2.0; y = (bb.Min.Y + bb.Max.Y) / 2.0; }
        return new LineCurve(
            new Point3d(x * RevitToRhino.FeetToMm, y * RevitToRhino.FeetToMm, bb.Min.Z * RevitToRhino.FeetToMm),
            new Point3d(x * RevitToRhino.FeetToMm, y * RevitToRhino.FeetToMm, bb.Max.Z * RevitToRhino.FeetToMm));
    }

    /// <summary>
    /// Fine detail, with hidden objects excluded. Solids are unpacked from the top level and from
    /// one level of GeometryInstance. The 1e-9 volume test drops zero-volume solids, which carry no
    /// usable body.
    /// </summary>
    private static IEnumerable<Solid> GetSolids(Element e)
    {
        var options = new Options { ComputeReferences = false, IncludeNonVisibleObjects = false, DetailLevel = ViewDetailLevel.Fine };
        GeometryElement? geom = e.get_Geometry(options);
        if (geom == null) yield break;
        foreach (GeometryObject go in geom)
        {
            if (go is Solid s && s.Volume > 1e-9) { yield return s; continue; }
            if (go is GeometryInstance inst)
                foreach (GeometryObject go2 in inst.GetInstanceGeometry())
                    if (go2 is Solid s2 && s2.Volume > 1e-9) yield return s2;
        }
    }
}
