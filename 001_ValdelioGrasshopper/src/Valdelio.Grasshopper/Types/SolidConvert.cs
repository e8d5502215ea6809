using Valdelio.Core.Connectors.Ifc;
using Valdelio.Core.Geometry;
using Valdelio.RhinoShared;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Types;

/// <summary>
/// Geometry conversion between Valdelio's pure solid forms and their Rhino counterparts.
/// <see cref="BrepGeometry"/> payloads are deserialized here; everything else is delegated to
/// <see cref="SolidGeometryConvert"/>.
/// </summary>
public static class SolidConvert
{
    /// <summary>
    /// Convert any <see cref="SolidGeometry"/> to a Rhino <see cref="GeometryBase"/>. Routes
    /// <see cref="BrepGeometry"/> through <see cref="DeserializeBrep(BrepGeometry)"/>; everything else
    /// delegates to the Rhino-side <see cref="SolidGeometryConvert"/>.
    /// </summary>
    public static GeometryBase? ToRhino(SolidGeometry geometry)
    {
        return ToRhino(geometry, null);
    }

    /// <summary>
    /// Tolerance-aware overload. <paramref name="modelTolerance"/> is forwarded to
    /// <see cref="SolidGeometryConvert.ToRhino(SolidGeometry, double?)"/>; <c>null</c> uses its default.
    /// </summary>
    public static GeometryBase? ToRhino(SolidGeometry geometry, double? modelTolerance)
    {
        // Brep payloads must be intercepted before delegation because they are stored as GH_IO
        // chunks. They are rebuilt as written, so modelTolerance has no effect on them.
        if (geometry is BrepGeometry brepGeometry)
        {
            return DeserializeBrep(brepGeometry);
        }

        return SolidGeometryConvert.ToRhino(geometry, modelTolerance);
    }

    /// <summary>
    /// Returns a closure that performs the same conversion as <see cref="ToRhino(SolidGeometry, double?)"/> with the
    /// supplied model tolerance. A non-positive tolerance falls back to the default.
    /// </summary>
    public static Func<SolidGeometry, GeometryBase?> WithTolerance(double modelTolerance)
    {
        // NaN also fails the > 0.0 test. For example, WithTolerance(0.0) or WithTolerance(-1.0)
        // behaves exactly like ToRhino(g) with no tolerance. The value is fixed when the closure
        // is created.
        double? effective = modelTolerance > 0.0 ? modelTolerance : null;
        return g => ToRhino(g, effective);
    }

    /// <summary>
    /// Warm the Rhino conversion cache for the non-Brep entries in <paramref name="geometries"/>.
    /// Brep entries are skipped.
    /// </summary>
    public static void WarmCache(IEnumerable<SolidGeometry> geometries)
    {
        WarmCache(geometries, null);
    }

    /// <summary>
    /// Tolerance-aware overload of <see cref="WarmCache(IEnumerable{SolidGeometry})"/>.
    /// </summary>
    public static void WarmCache(IEnumerable<SolidGeometry> geometries, double? modelTolerance)
    {
        // Breps are excluded because ToRhino never routes them through SolidGeometryConvert, so
        // caching them would never be used. The Where filter is deferred and only runs when the
        // callee enumerates it.
        SolidGeometryConvert.WarmCache(
            geometries.Where(g => g is not BrepGeometry),
            modelTolerance);
    }

    /// <summary>
    /// Convert a <see cref="MeshGeometry"/> to a Rhino <see cref="Mesh"/>.
    /// </summary>
    public static Mesh? ToRhinoMesh(MeshGeometry mg)
    {
        return SolidGeometryConvert.ToRhinoMesh(mg);
    }

    /// <summary>
    /// Convert a <see cref="PolyhedralBrepGeometry"/> to a Rhino <see cref="Brep"/>.
    /// </summary>
    public static Brep? ToRhinoBrep(PolyhedralBrepGeometry pg)
    {
        return SolidGeometryConvert.ToRhinoBrep(pg);
    }

    /// <summary>
    /// Fusion tolerance for an <see cref="IfcDeferredGeometry"/> import, as computed by <see cref="SolidGeometryConvert"/>.
    /// </summary>
    public static double IfcTolerance(IfcDeferredGeometry dg)
    {
        return SolidGeometryConvert.IfcTolerance(dg);
    }

    /// <summary>
    /// Serialize a Rhino <see cref="Brep"/> to the compact GH_IO chunk form that <see cref="BrepGeometry"/> carries.
    /// Inverse of <see cref="DeserializeBrep(BrepGeometry)"/>.
    /// </summary>
    public static byte[] SerializeBrep(Brep brep)
    {
        // The chunk name must match the one in DeserializeBrep. Changing it in only one place
        // makes stored payloads unreadable.
        GH_LooseChunk chunk = new("ValdelioBrepIO");
        _ = new GH_Brep(brep).Write(chunk);
        return chunk.Serialize_Binary();
    }

    /// <summary>
    /// Wrap a Rhino <see cref="Brep"/> in <see cref="BrepGeometry"/> using the
    /// <see cref="BrepGeometry.GrasshopperExtension"/> extension.
    /// </summary>
    public static BrepGeometry ToBrepGeometry(Brep brep)
    {
        return new BrepGeometry(SerializeBrep(brep), BrepGeometry.GrasshopperExtension);
    }

    /// <summary>
    /// Deserialize a <see cref="BrepGeometry"/> payload back to a Rhino <see cref="Brep"/>. Returns null on payload
    /// corruption or empty data; callers handle the null branch.
    /// </summary>
    public static Brep? DeserializeBrep(BrepGeometry bg)
    {
        // Null or empty data returns null without attempting to deserialize it.
        if (bg == null || bg.Data == null || bg.Data.Length == 0)
        {
            return null;
        }

        try
        {
            GH_LooseChunk chunk = new("ValdelioBrepIO");
            chunk.Deserialize_Binary(bg.Data);
            GH_Brep goo = new();
            // A read that reports success but yields no Brep still ends in null.
            if (goo.Read(chunk) && goo.Value != null)
            {
                return goo.Value;
            }
        }
        catch
        {
            // Payload corruption: caller falls back to a null Rhino reference.
        }

        return null;
    }
}
