/*
 * Turns deferred IFC geometry records into RhinoCommon Breps, and reads an exact volume for
 * swept-disk items. Build looks up the representation entity, walks its item lists and hands each
 * item to CollectBreps, which dispatches on the entity type to builders for extruded solids,
 * boolean results and swept disks, and recurses through source items while composing one
 * accumulated transform. Extruded solids turn a profile entity into planar outer and inner loops
 * in a placement plane, while swept disks follow 3D directrix curves. Both paths read IFC
 * arguments by position through small readers that fall back to zero, the origin or a given axis.
 * The collected parts are appended into one Brep, repaired, then scaled and shifted by the
 * record's scale and base offset.
 */
namespace Valdelio.RhinoShared;

/// <summary>
/// Builds RhinoCommon Breps from deferred IFC geometry.
/// </summary>
public static class IfcBrepBuilder
{
    /// <summary>
    /// Returns null when the record or its file is missing, when the representation id does not
    /// resolve, or when no item yields a face; otherwise one Brep holding every produced part,
    /// placed, scaled and offset as below.
    /// </summary>
    public static global::Rhino.Geometry.Brep Build(global::Valdelio.Core.Connectors.Ifc.IfcDeferredGeometry g, double tolerance)
    {
        // The null-conditional inside object.Equals covers both a null record and a record without
        // a file.
        if (object.Equals(g?.File, null))
        {
            return null;
        }
        // A zero or negative tolerance falls back to 0.001, so tolerance 0 gives tol 0.001 while
        // 0.01 is kept as is.
        double tol = ((tolerance > 0.0) ? tolerance : 0.001);
        // The representation id is looked up in the file; a null entity ends the build with null.
        global::Valdelio.Core.Connectors.Ifc.IfcEntity shape = g.File[g.RepresentationId];
        if (object.Equals(shape, null))
        {
            return null;
        }
        // The record's placement becomes one transform, passed down as the starting accumulated
        // transform, so each leaf Brep is moved into place as it is added.
        global::Rhino.Geometry.Transform xform = PlacementTransform(g.Placement);
        global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> breps = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
        // An entity whose type equals GetString82's text, compared without case, carries its item
        // list directly at argument 3; any other entity is read as holding a list of
        // representations at argument 2, each of which carries items at argument 3.
        if (shape.Type.Equals(global::Localization.StringTable.GetString82(), global::System.StringComparison.OrdinalIgnoreCase))
        {
            global::Valdelio.Core.Connectors.Ifc.IfcArg items = shape.Arg(3);
            if (!object.Equals(items, null) && items.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in items.Items)
                {
                    // Each item starts at recursion depth 0; Follow resolves the reference to its
                    // entity, and CollectBreps ignores a null result.
                    CollectBreps(g.File, g.File.Follow(item), xform, breps, tol, 0);
                }
            }
        }
        else
        {
            global::Valdelio.Core.Connectors.Ifc.IfcArg representations = shape.Arg(2);
            if (!object.Equals(representations, null) && representations.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg representation in representations.Items)
                {
                    // A representation that does not resolve, or whose argument 3 is not a list,
                    // is skipped without stopping the loop.
                    global::Valdelio.Core.Connectors.Ifc.IfcArg representationItems = g.File.Follow(representation)?.Arg(3);
                    if (object.Equals(representationItems, null) || representationItems.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
                    {
                        continue;
                    }
                    foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in representationItems.Items)
                    {
                        CollectBreps(g.File, g.File.Follow(item), xform, breps, tol, 0);
                    }
                }
            }
        }
        // No produced parts means no geometry for this record, so the caller gets null rather than
        // an empty Brep.
        if (breps.Count == 0)
        {
            return null;
        }
        // Parts are appended, not joined: each keeps its own faces and edges inside the single
        // result.
        global::Rhino.Geometry.Brep brep = new global::Rhino.Geometry.Brep();
        foreach (global::Rhino.Geometry.Brep part in breps)
        {
            if (!object.Equals(part, null))
            {
                brep.Append(part);
            }
        }
        // Parts that appended without adding faces still leave nothing to return, so this returns
        // null too.
        if (brep.Faces.Count == 0)
        {
            return null;
        }
        // An invalid result is repaired at the working tolerance, and compacted if still invalid;
        // the Brep is returned after these steps whatever IsValid then reports.
        if (!brep.IsValid)
        {
            brep.Repair(tol);
            if (!brep.IsValid)
            {
                brep.Compact();
            }
        }
        // Scaling is about the world origin and happens after placement, so it scales the placed
        // geometry; a factor within 1e-12 of 1 is skipped. With Scale 0.001 a placed corner at
        // (5000, 0, 0) ends at (5, 0, 0).
        if (global::System.Math.Abs(g.Scale - 1.0) > 1E-12)
        {
            brep.Transform(global::Rhino.Geometry.Transform.Scale(global::Rhino.Geometry.Point3d.Origin, g.Scale));
        }
        // The base offset is subtracted after scaling, so it is taken in scaled units: a scaled
        // point (105, 0, 0) with offset (100, 0, 0) ends at (5, 0, 0). A zero offset skips the
        // translation.
        global::Valdelio.Core.Geometry.Vector3 baseOffset = g.BaseOffset;
        if (baseOffset.X != 0.0 || baseOffset.Y != 0.0 || baseOffset.Z != 0.0)
        {
            brep.Translate(0.0 - baseOffset.X, 0.0 - baseOffset.Y, 0.0 - baseOffset.Z);
        }
        return brep;
    }

    /// <summary>
    /// Solid volume of an item's IFCSWEPTDISKSOLID — annulus area × centre-line
    /// length × scale³. This figure is independent of any export tessellation,
    /// unlike a tube-brep's GetVolume. Returns null when the representation
    /// isn't a single swept disk we can read exactly.
    /// </summary>
    public static double? SweptDiskVolume(global::Valdelio.Core.Connectors.Ifc.IfcDeferredGeometry g, double tolerance)
    {
        if (g?.File == null)
        {
            return null;
        }
        // Same representation lookup and tolerance fallback as Build.
        global::Valdelio.Core.Connectors.Ifc.IfcEntity entity = g.File[g.RepresentationId];
        if (entity == null)
        {
            return null;
        }
        double tol = ((tolerance > 0.0) ? tolerance : 0.001);
        // Captured by the TrySweptDisk local function, which writes the candidate here while the
        // item lists are scanned.
        global::Valdelio.Core.Connectors.Ifc.IfcEntity sweptDisk = null;
        // Both branches scan the same item lists Build walks, but only the items listed there
        // directly; items reached through a source representation are not inspected.
        if (entity.Type.Equals(global::Localization.StringTable.GetString82(), global::System.StringComparison.OrdinalIgnoreCase))
        {
            TrySweptDisk(entity.Arg(3));
        }
        else
        {
            global::Valdelio.Core.Connectors.Ifc.IfcArg representations = entity.Arg(2);
            // Unlike Build, a missing representation list ends this with null straight away.
            if (representations == null || representations.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }
            foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in representations.Items)
            {
                TrySweptDisk(g.File.Follow(item)?.Arg(3));
            }
        }
        // No candidate, or a stored candidate cleared by a further match, means no exact volume.
        if (sweptDisk == null)
        {
            return null;
        }
        // Argument 1 is the disk radius; a missing value reads as 0 through Arg and is rejected
        // with the non-positive ones.
        double radius = Arg(sweptDisk.Arg(1));
        if (radius <= 0.0)
        {
            return null;
        }
        // A missing inner radius reads as 0, and one that is negative or not smaller than the
        // outer radius is treated as 0, giving a solid disk: radius 10 with inner 12 uses inner 0.
        double innerRadius = (sweptDisk.Arg(2)?.AsNumber).GetValueOrDefault();
        if (innerRadius < 0.0 || innerRadius >= radius)
        {
            innerRadius = 0.0;
        }
        // The centre line comes from the same BuildDirectrix call BuildSweptDisk uses, with
        // arguments 3 and 4 as optional start and end parameters, so the length measured is that
        // of the pipe's rail.
        global::Rhino.Geometry.Curve directrix = BuildDirectrix(g.File, g.File.Follow(sweptDisk.Arg(0)), tol, sweptDisk.Arg(3)?.AsNumber, sweptDisk.Arg(4)?.AsNumber);
        if (directrix == null || !directrix.IsValid)
        {
            return null;
        }
        double length = directrix.GetLength();
        if (length <= 0.0)
        {
            return null;
        }
        // Annulus area times centre-line length: radius 0.05, inner 0.04 and length 2 give PI ×
        // 0.0009 × 2 ≈ 0.00565.
        double volume = global::System.Math.PI * (radius * radius - innerRadius * innerRadius) * length;
        // Volume grows with the cube of the linear scale, so Scale 0.001 multiplies it by 1e-9;
        // the placement transform and base offset are not applied here.
        double scale = g.Scale;
        return volume * scale * scale * scale;

        // Scans one item list for entities whose type equals GetString86's text, compared exactly.
        // A match is stored when nothing is stored yet; a match while one is stored clears it and
        // ends the scan of the current list.
        void TrySweptDisk(global::Valdelio.Core.Connectors.Ifc.IfcArg items)
        {
            if (object.Equals(items, null) || items.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                return;
            }
            foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in items.Items)
            {
                global::Valdelio.Core.Connectors.Ifc.IfcEntity candidate = g.File.Follow(item);
                if (!object.Equals(candidate, null) && candidate.Type == global::Localization.StringTable.GetString86())
                {
                    if (object.Equals(sweptDisk, null))
                    {
                        sweptDisk = candidate;
                        continue;
                    }
                    sweptDisk = null;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Builds one item by entity id with no placement, scale or base offset; the tolerance gets the
    /// same 0.001 fallback as Build, and the result is null when the id does not resolve or nothing
    /// produces a face.
    /// </summary>
    public static global::Rhino.Geometry.Brep BuildSingleItem(global::Valdelio.Core.Connectors.Ifc.IfcFile f, int itemId, double tol)
    {
        global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> breps = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
        CollectBreps(f, f[itemId], global::Rhino.Geometry.Transform.Identity, breps, (tol > 0.0) ? tol : 0.001, 0);
        return AppendBreps(breps);
    }

    /// <summary>
    /// Recursively walk an IFC geometry item and append any RhinoCommon
    /// Breps it produces.
    /// </summary>
    private static void CollectBreps(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, global::Rhino.Geometry.Transform acc, global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> into, double tol, int depth)
    {
        // Depth grows only where the entity of GetString87's type recurses into its source items,
        // so the limit of 50 bounds such chains, including ones that lead back to themselves.
        if (object.Equals(e, null) || depth > 50)
        {
            return;
        }
        string type = e.Type;
        // Types that match none of the branches add nothing; each builder returns a Brep in item
        // coordinates that AddTransformed moves by the accumulated transform.
        if (type == global::Localization.StringTable.GetString83())
        {
            AddTransformed(BuildExtrudedAreaSolid(f, e, tol), acc, into);
        }
        else if (type == global::Localization.StringTable.GetString84() || type == global::Localization.StringTable.GetString85())
        {
            // Two type names lead to the same boolean builder.
            AddTransformed(BuildBooleanResult(f, e, tol), acc, into);
        }
        else if (type == global::Localization.StringTable.GetString86())
        {
            AddTransformed(BuildSweptDisk(f, e, tol), acc, into);
        }
        else if (type == global::Localization.StringTable.GetString87())
        {
            // Argument 0 resolves to a source whose argument 0 is its own placement and whose
            // argument 1 resolves to an entity holding items at argument 3; argument 1 of this
            // entity is the scaled target placement.
            global::Valdelio.Core.Connectors.Ifc.IfcEntity source = f.Follow(e.Arg(0));
            if (object.Equals(source, null))
            {
                return;
            }
            global::Rhino.Geometry.Transform target = AxisScaledPlacementTransform(f, f.Follow(e.Arg(1)));
            global::Rhino.Geometry.Transform origin = AxisPlacementTransform(f, f.Follow(source.Arg(0)));
            // Applied to a point, origin acts first, then target, then the transform already
            // accumulated, so source items are set in their source placement, carried to the
            // target, and then placed inside the outer placement.
            global::Rhino.Geometry.Transform combined = acc * target * origin;
            global::Valdelio.Core.Connectors.Ifc.IfcArg items = f.Follow(source.Arg(1))?.Arg(3);
            if (!object.Equals(items, null) && items.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in items.Items)
                {
                    // Each source item recurses with the combined transform and one more level of
                    // depth.
                    CollectBreps(f, f.Follow(item), combined, into, tol, depth + 1);
                }
            }
        }
    }

    /// <summary>
    /// Transforms the Brep in place before adding it; the identity check only skips work, and a
    /// null Brep from a failed builder is dropped.
    /// </summary>
    private static void AddTransformed(global::Rhino.Geometry.Brep brep, global::Rhino.Geometry.Transform xform, global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> into)
    {
        if (object.Equals(brep, null))
        {
            return;
        }
        if (xform != global::Rhino.Geometry.Transform.Identity)
        {
            brep.Transform(xform);
        }
        into.Add(brep);
    }

    /// <summary>
    /// Argument 0 is the profile, 1 the placement, 2 the extrusion direction (Z when missing or
    /// zero) and 3 the depth; a missing profile or a depth that is missing, zero or negative gives
    /// null.
    /// </summary>
    private static global::Rhino.Geometry.Brep BuildExtrudedAreaSolid(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, double tol)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcEntity profile = f.Follow(e.Arg(0));
        global::Rhino.Geometry.Plane placementPlane = ResolveAxisPlacement(f, f.Follow(e.Arg(1)));
        global::Rhino.Geometry.Vector3d direction = Dir3(f, f.Follow(e.Arg(2)), global::Rhino.Geometry.Vector3d.ZAxis);
        double depth = Arg(e.Arg(3));
        if (object.Equals(profile, null) || depth <= 0.0)
        {
            return null;
        }
        // The direction is given in the placement's local axes and mapped into world axes here:
        // direction (0, 0, 1) with a placement whose Z axis is world Y extrudes along world Y.
        global::Rhino.Geometry.Vector3d extrusion = placementPlane.XAxis * direction.X + placementPlane.YAxis * direction.Y + placementPlane.ZAxis * direction.Z;
        // Unitize fails on a zero vector; after it, only the depth sets the length, so direction
        // (0, 0, 2) with depth 3 extrudes 3 units.
        if (!extrusion.Unitize())
        {
            return null;
        }
        extrusion *= depth;
        return BuildExtrusion(f, profile, placementPlane, extrusion, tol, 0);
    }

    /// <summary>
    /// Depth counts nesting of the profile type named by GetString88; past 4 levels the profile
    /// yields nothing.
    /// </summary>
    private static global::Rhino.Geometry.Brep BuildExtrusion(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, global::Rhino.Geometry.Plane acc, global::Rhino.Geometry.Vector3d dir, double tol, int depth)
    {
        if (object.Equals(e, null) || depth > 4)
        {
            return null;
        }
        // That profile type lists sub-profiles at argument 2; each is extruded on its own with the
        // same plane and vector, and results that are null or invalid are left out.
        if (e.Type == global::Localization.StringTable.GetString88())
        {
            global::Valdelio.Core.Connectors.Ifc.IfcArg profiles = e.Arg(2);
            if (object.Equals(profiles, null) || profiles.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }
            global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> breps = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
            foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in profiles.Items)
            {
                global::Rhino.Geometry.Brep brep = BuildExtrusion(f, f.Follow(item), acc, dir, tol, depth + 1);
                if (!object.Equals(brep, null) && brep.IsValid)
                {
                    breps.Add(brep);
                }
            }
            if (breps.Count == 0)
            {
                return null;
            }
            // One surviving part is returned as built; several are appended into one Brep, with
            // the first part as the result if the appended Brep ends with no faces.
            if (breps.Count == 1)
            {
                return breps[0];
            }
            global::Rhino.Geometry.Brep merged = new global::Rhino.Geometry.Brep();
            foreach (global::Rhino.Geometry.Brep part in breps)
            {
                merged.Append(part);
            }
            if (merged.Faces.Count > 0)
            {
                return merged;
            }
            return breps[0];
        }
        // Every other profile type is turned into an outer loop and optional inner loops; failure
        // or a missing outer loop gives null.
        if (!TryBuildProfileCurve(f, e, acc, tol, out global::Rhino.Geometry.Curve boundary, out global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> innerCurves) || object.Equals(boundary, null))
        {
            return null;
        }
        return Extrude(boundary, innerCurves, dir, tol);
    }

    /// <summary>
    /// Builds a capped prism from the outer loop and any holes, first through planar faces swept
    /// along a straight rail, and, when that yields nothing, by extruding the outer curve as a
    /// surface and capping it.
    /// </summary>
    private static global::Rhino.Geometry.Brep Extrude(global::Rhino.Geometry.Curve outer, global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> inner, global::Rhino.Geometry.Vector3d dir, double tol)
    {
        global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> loops = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve>();
        loops.Add(outer);
        if (inner != null)
        {
            loops.AddRange(inner);
        }
        // With holes, the planar tolerance is cut to a quarter of the smallest sampled gap between
        // a hole and the outer loop, keeping it well under that gap: tol 0.001 and a gap of 0.002
        // give 0.0005, while a gap of 1 keeps 0.001.
        double planarTolerance = tol;
        if (inner != null && inner.Count > 0)
        {
            double clearance = InnerWallClearance(outer, inner);
            // Infinity means no hole point could be measured, and zero a hole touching the
            // outline; both keep the working tolerance.
            if (clearance > 0.0 && clearance < double.PositiveInfinity)
            {
                planarTolerance = global::System.Math.Min(tol, clearance * 0.25);
            }
        }
        global::Rhino.Geometry.Brep[] faces = global::Rhino.Geometry.Brep.CreatePlanarBreps(loops, planarTolerance);
        if (faces != null && faces.Length != 0)
        {
            // The rail runs from the world origin along the extrusion vector, so only its
            // direction and length matter to CreateExtrusion.
            global::Rhino.Geometry.LineCurve railCurve = new global::Rhino.Geometry.LineCurve(global::Rhino.Geometry.Point3d.Origin, global::Rhino.Geometry.Point3d.Origin + dir);
            global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> extrusions = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
            // Each planar Brep returned has its first face extruded with caps; faces that fail to
            // extrude are skipped.
            foreach (global::Rhino.Geometry.Brep brep in faces)
            {
                if (brep.Faces.Count > 0)
                {
                    global::Rhino.Geometry.Brep extruded = brep.Faces[0].CreateExtrusion(railCurve, true);
                    if (!object.Equals(extruded, null))
                    {
                        extrusions.Add(extruded);
                    }
                }
            }
            // The extruded pieces are appended, not joined, into one Brep.
            if (extrusions.Count > 0)
            {
                global::Rhino.Geometry.Brep merged = new global::Rhino.Geometry.Brep();
                foreach (global::Rhino.Geometry.Brep item in extrusions)
                {
                    merged.Append(item);
                }
                return merged;
            }
        }
        // Fallback path: only the outer curve is extruded, so inner loops are not cut here; the
        // side surface is capped at its planar ends, and the uncapped Brep is returned if capping
        // gives null.
        global::Rhino.Geometry.Surface surface = global::Rhino.Geometry.Surface.CreateExtrusion(outer, dir);
        if (object.Equals(surface, null))
        {
            return null;
        }
        global::Rhino.Geometry.Brep extrusion = surface.ToBrep();
        return extrusion.CapPlanarHoles(tol) ?? extrusion;
    }

    /// <summary>
    /// Estimates the smallest distance from any inner loop to the outer loop by dividing each inner
    /// curve into 24 spans, 25 points with the ends, and measuring each point to its closest point
    /// on the outer curve. Null curves, curves that cannot be divided and failed closest-point
    /// queries are skipped, and positive infinity is returned when nothing was measured.
    /// </summary>
    private static double InnerWallClearance(global::Rhino.Geometry.Curve outer, global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> inner)
    {
        double clearance = double.PositiveInfinity;
        foreach (global::Rhino.Geometry.Curve item in inner)
        {
            if (object.Equals(item, null))
            {
                continue;
            }
            double[] parameters = item.DivideByCount(24, includeEnds: true);
            if (parameters == null)
            {
                continue;
            }
            foreach (double parameter in parameters)
            {
                global::Rhino.Geometry.Point3d point = item.PointAt(parameter);
                if (outer.ClosestPoint(point, out var t))
                {
                    double distance = point.DistanceTo(outer.PointAt(t));
                    if (distance < clearance)
                    {
                        clearance = distance;
                    }
                }
            }
        }
        return clearance;
    }

    /// <summary>
    /// Writes the outer loop to boundary and any holes to inner, laid out in the plane pl; most
    /// branches read argument 2 as a 2D position resolved against pl, and the return value reports
    /// whether an outer loop exists.
    /// </summary>
    private static bool TryBuildProfileCurve(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity profile, global::Rhino.Geometry.Plane pl, double tol, out global::Rhino.Geometry.Curve boundary, out global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> inner)
    {
        boundary = null;
        inner = null;
        if (object.Equals(profile, null))
        {
            return false;
        }
        string type = profile.Type;
        // The type named by GetString89 gives a centred rectangle: argument 3 is the extent along
        // the plane's X axis and 4 along its Y axis.
        if (type == global::Localization.StringTable.GetString89())
        {
            global::Rhino.Geometry.Plane plane = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            boundary = RectFace(plane, Arg(profile.Arg(3)), Arg(profile.Arg(4)));
            return object.Equals(boundary, null) == false;
        }
        // This type adds a wall thickness at argument 5, and the hole is the rectangle shrunk by
        // twice that thickness, made only while both inner sides stay positive: 100 × 50 with
        // thickness 10 gets an 80 × 30 hole, while thickness 30 gives 50 − 60 < 0 and no hole.
        if (type == global::Localization.StringTable.GetString90())
        {
            global::Rhino.Geometry.Plane plane = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            double width = Arg(profile.Arg(3));
            double depth = Arg(profile.Arg(4));
            double thickness = Arg(profile.Arg(5));
            boundary = RectFace(plane, width, depth);
            if (thickness > 0.0 && width - 2.0 * thickness > 0.0 && depth - 2.0 * thickness > 0.0)
            {
                inner = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> { RectFace(plane, width - 2.0 * thickness, depth - 2.0 * thickness) };
            }
            return object.Equals(boundary, null) == false;
        }
        // A circle of the radius at argument 3 around the resolved origin.
        if (type == global::Localization.StringTable.GetString92())
        {
            global::Rhino.Geometry.Plane plane = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            double radius = Arg(profile.Arg(3));
            global::Rhino.Geometry.Circle circle = new global::Rhino.Geometry.Circle(plane, radius);
            boundary = circle.ToNurbsCurve();
            return true;
        }
        // This circle type adds a wall thickness at argument 4; the hole is a concentric circle
        // made only when the remaining radius is positive, so radius 50 with wall 5 gets a hole of
        // radius 45.
        if (type == global::Localization.StringTable.GetString96())
        {
            global::Rhino.Geometry.Plane plane = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            double radius = Arg(profile.Arg(3));
            double wallThickness = Arg(profile.Arg(4));
            global::Rhino.Geometry.Circle circle = new global::Rhino.Geometry.Circle(plane, radius);
            boundary = circle.ToNurbsCurve();
            if (wallThickness > 0.0 && radius - wallThickness > 0.0)
            {
                global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> holes = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve>();
                circle = new global::Rhino.Geometry.Circle(plane, radius - wallThickness);
                holes.Add(circle.ToNurbsCurve());
                inner = holes;
            }
            return true;
        }
        // Arguments 3 to 6 go to URectFace in the order depth, flange width, web thickness, flange
        // thickness.
        if (type == global::Localization.StringTable.GetString93())
        {
            global::Rhino.Geometry.Plane plane = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            boundary = URectFace(plane, Arg(profile.Arg(3)), Arg(profile.Arg(4)), Arg(profile.Arg(5)), Arg(profile.Arg(6)));
            return object.Equals(boundary, null) == false;
        }
        // Arguments 3 to 6 go to IRectFace as overall width, overall depth, web thickness and
        // flange thickness.
        if (type == global::Localization.StringTable.GetString94())
        {
            global::Rhino.Geometry.Plane plane = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            boundary = IRectFace(plane, Arg(profile.Arg(3)), Arg(profile.Arg(4)), Arg(profile.Arg(5)), Arg(profile.Arg(6)));
            return object.Equals(boundary, null) == false;
        }
        // Argument 3 is the depth and 4 the width; a missing or non-positive width takes the
        // depth, giving equal legs, and argument 5 is the leg thickness.
        if (type == global::Localization.StringTable.GetString95())
        {
            global::Rhino.Geometry.Plane plane = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            double depth = Arg(profile.Arg(3));
            double width = Arg(profile.Arg(4));
            if (width <= 0.0)
            {
                width = depth;
            }
            boundary = LRectFace(plane, depth, width, Arg(profile.Arg(5)));
            return object.Equals(boundary, null) == false;
        }
        // This type wraps a single curve at argument 2 as the outer loop.
        if (type == global::Localization.StringTable.GetString91())
        {
            boundary = BuildProfileCurve(f, f.Follow(profile.Arg(2)), pl, tol);
            return !object.Equals(boundary, null);
        }
        // This type has its outer curve at argument 2 and a list of hole curves at argument 3;
        // holes that fail to build are dropped, and only the outer loop decides success.
        if (type == global::Localization.StringTable.GetString97())
        {
            boundary = BuildProfileCurve(f, f.Follow(profile.Arg(2)), pl, tol);
            global::Valdelio.Core.Connectors.Ifc.IfcArg voids = profile.Arg(3);
            if (!object.Equals(voids, null) && voids.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                inner = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve>();
                foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in voids.Items)
                {
                    global::Rhino.Geometry.Curve curve = BuildProfileCurve(f, f.Follow(item), pl, tol);
                    if (!object.Equals(curve, null))
                    {
                        inner.Add(curve);
                    }
                }
            }
            return !object.Equals(boundary, null);
        }
        // Any other profile type leaves both outputs null.
        return false;
    }

    /// <summary>
    /// A rectangle centred on the plane origin: width 200 and depth 100 span X from −100 to 100 and
    /// Y from −50 to 50; either size zero or negative gives null.
    /// </summary>
    private static global::Rhino.Geometry.Curve RectFace(global::Rhino.Geometry.Plane pl, double width, double depth)
    {
        if (width <= 0.0 || depth <= 0.0)
        {
            return null;
        }
        global::Rhino.Geometry.Interval x = new global::Rhino.Geometry.Interval((0.0 - width) / 2.0, width / 2.0);
        global::Rhino.Geometry.Interval y = new global::Rhino.Geometry.Interval((0.0 - depth) / 2.0, depth / 2.0);
        return new global::Rhino.Geometry.Rectangle3d(pl, x, y).ToNurbsCurve();
    }

    /// <summary>
    /// An L outline inside a width × depth box centred on the plane origin, with one leg along the
    /// bottom edge and one up the left edge, both of the given thickness, which must be smaller
    /// than each side.
    /// </summary>
    private static global::Rhino.Geometry.Curve LRectFace(global::Rhino.Geometry.Plane pl, double depth, double width, double thickness)
    {
        if (depth <= 0.0 || width <= 0.0 || thickness <= 0.0)
        {
            return null;
        }
        if (thickness >= depth || thickness >= width)
        {
            return null;
        }
        double left = (0.0 - width) / 2.0;
        // With depth 100, width 80 and thickness 10, left is −40 and bottom −50, giving corners
        // (−40, −50), (40, −50), (40, −40), (−30, −40), (−30, 50), (−40, 50).
        double bottom = (0.0 - depth) / 2.0;
        (double, double)[] corners = new (double, double)[6]
        {
            (left, bottom),
            (left + width, bottom),
            (left + width, bottom + thickness),
            (left + thickness, bottom + thickness),
            (left + thickness, bottom + depth),
            (left, bottom + depth)
        };
        global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> points = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>(corners.Length + 1);
        foreach ((double, double) tuple in corners)
        {
            points.Add(pl.PointAt(tuple.Item1, tuple.Item2));
        }
        // Repeating the first corner closes the polyline; URectFace and IRectFace close theirs the
        // same way.
        points.Add(points[0]);
        return new global::Rhino.Geometry.PolylineCurve(points);
    }

    /// <summary>
    /// A channel outline in a flangeW × depth box centred on the plane origin: the web of thickness
    /// web runs up the left side, and flanges of thickness flange run the full width at top and
    /// bottom, leaving the opening towards +X.
    /// </summary>
    private static global::Rhino.Geometry.Curve URectFace(global::Rhino.Geometry.Plane pl, double depth, double flangeW, double web, double flange)
    {
        if (depth <= 0.0 || flangeW <= 0.0 || web <= 0.0 || flange <= 0.0)
        {
            return null;
        }
        // The web must be narrower than the box and the two flanges must not fill the depth.
        if (web >= flangeW || 2.0 * flange >= depth)
        {
            return null;
        }
        double left = (0.0 - flangeW) / 2.0;
        // With depth 200, flangeW 80, web 10 and flange 15, left is −40 and bottom −100, so the
        // inner corners sit at X = −30 with Y = −85 and 85.
        double bottom = (0.0 - depth) / 2.0;
        (double, double)[] corners = new (double, double)[8]
        {
            (left, bottom),
            (left + flangeW, bottom),
            (left + flangeW, bottom + flange),
            (left + web, bottom + flange),
            (left + web, bottom + depth - flange),
            (left + flangeW, bottom + depth - flange),
            (left + flangeW, bottom + depth),
            (left, bottom + depth)
        };
        global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> points = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>(corners.Length + 1);
        foreach ((double, double) tuple in corners)
        {
            points.Add(pl.PointAt(tuple.Item1, tuple.Item2));
        }
        points.Add(points[0]);
        return new global::Rhino.Geometry.PolylineCurve(points);
    }

    private static global::Rhino.Geometry.Curve IRectFace(global::Rhino.Geometry.Plane pl, double width, double depth, double web, double flange)
    {
        if (width <= 0.0 || depth <= 0.0 || web <= 0.0 || flange <= 0.0)
        {
            return null;
        }
        double halfWidth = width / 2.0;
        double halfDepth = depth / 2.0;
        double halfWeb = web / 2.0;
        // Inner is the Y of each flange's inner face: width 100, depth 200, web 8 and flange 12
        // give inner 88 and half web 4, so the web spans X from −4 to 4 between Y −88 and 88.
        double inner = halfDepth - flange;
        (double, double)[] corners = new (double, double)[12]
        {
            (halfWidth, halfDepth),
            (halfWidth, inner),
            (halfWeb, inner),
            (halfWeb, 0.0 - inner),
            (halfWidth, 0.0 - inner),
            (halfWidth, 0.0 - halfDepth),
            (0.0 - halfWidth, 0.0 - halfDepth),
            (0.0 - halfWidth, 0.0 - inner),
            (0.0 - halfWeb, 0.0 - inner),
            (0.0 - halfWeb, inner),
            (0.0 - halfWidth, inner),
            (0.0 - halfWidth, halfDepth)
        };
        global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> points = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>(corners.Length + 1);
        foreach ((double, double) tuple in corners)
        {
            points.Add(pl.PointAt(tuple.Item1, tuple.Item2));
        }
        points.Add(points[0]);
        return new global::Rhino.Geometry.PolylineCurve(points);
    }

    /// <summary>
    /// Resolves a 2D placement relative to a parent plane; a missing placement returns the parent
    /// itself.
    /// </summary>
    private static global::Rhino.Geometry.Plane ResolvePlane(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Rhino.Geometry.Plane parent, global::Valdelio.Core.Connectors.Ifc.IfcEntity pos)
    {
        if (object.Equals(pos, null))
        {
            return parent;
        }
        // The location at argument 0 and the direction at argument 1 are both read in the parent's
        // own coordinates; a missing or zero direction means the parent's X axis.
        global::Rhino.Geometry.Point2d location = Location2(f.Follow(pos.Arg(0)));
        global::Rhino.Geometry.Vector3d axis = Dir2(f, f.Follow(pos.Arg(1)), new global::Rhino.Geometry.Vector3d(1.0, 0.0, 0.0));
        global::Rhino.Geometry.Point3d origin = parent.PointAt(location.X, location.Y);
        global::Rhino.Geometry.Vector3d xAxis = parent.XAxis * axis.X + parent.YAxis * axis.Y;
        if (!xAxis.Unitize())
        {
            xAxis = parent.XAxis;
        }
        // Y is the parent normal crossed with the new X, so the result stays in the parent's plane
        // and keeps its normal. Location (10, 0) with direction (0, 1) gives origin
        // parent.PointAt(10, 0), X along parent Y, and Y along minus parent X.
        global::Rhino.Geometry.Vector3d yAxis = global::Rhino.Geometry.Vector3d.CrossProduct(parent.ZAxis, xAxis);
        return new global::Rhino.Geometry.Plane(origin, xAxis, yAxis);
    }

    /// <summary>
    /// Builds a tube along the directrix at argument 0 with the radius at argument 1, hollowed when
    /// the optional inner radius at argument 2 lies strictly between 0 and the radius; arguments 3
    /// and 4 are optional start and end parameters for the directrix.
    /// </summary>
    private static global::Rhino.Geometry.Brep BuildSweptDisk(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, double tol)
    {
        double radius = Arg(e.Arg(1));
        if (radius <= 0.0)
        {
            return null;
        }
        double? innerRadius = e.Arg(2)?.AsNumber;
        double? startParameter = e.Arg(3)?.AsNumber;
        double? endParameter = e.Arg(4)?.AsNumber;
        // The pipe tolerance is the smaller of the working tolerance and a tenth of the radius, so
        // tol 0.001 with radius 0.005 gives 0.0005.
        double pipeTolerance = global::System.Math.Min(tol, radius * 0.1);
        if (pipeTolerance <= 0.0)
        {
            pipeTolerance = radius * 0.1;
        }
        global::Rhino.Geometry.Curve directrix = BuildDirectrix(f, f.Follow(e.Arg(0)), tol, startParameter, endParameter);
        // A directrix that failed, is invalid, or is no longer than the pipe tolerance yields no
        // tube.
        if (object.Equals(directrix, null) || !directrix.IsValid || directrix.GetLength() <= pipeTolerance)
        {
            return null;
        }
        // The pipe has flat end caps, and only the first Brep CreatePipe returns is used.
        global::Rhino.Geometry.Brep[] pipes = global::Rhino.Geometry.Brep.CreatePipe(directrix, radius, false, global::Rhino.Geometry.PipeCapMode.Flat, false, pipeTolerance, pipeTolerance);
        global::Rhino.Geometry.Brep pipe = ((pipes != null && pipes.Length != 0) ? pipes[0] : null);
        if (object.Equals(pipe, null))
        {
            return null;
        }
        // The hollow is cut by subtracting a second pipe of the inner radius along the same rail;
        // if that pipe or the difference fails, the solid pipe is returned.
        if (innerRadius.HasValue)
        {
            double inner = innerRadius.GetValueOrDefault();
            if (inner > 0.0 && inner < radius)
            {
                global::Rhino.Geometry.Brep[] innerPipes = global::Rhino.Geometry.Brep.CreatePipe(directrix, inner, false, global::Rhino.Geometry.PipeCapMode.Flat, false, pipeTolerance, pipeTolerance);
                if (innerPipes != null && innerPipes.Length != 0 && !object.Equals(innerPipes[0], null))
                {
                    global::Rhino.Geometry.Brep[] hollow = global::Rhino.Geometry.Brep.CreateBooleanDifference(pipe, innerPipes[0], pipeTolerance);
                    if (hollow != null && hollow.Length != 0 && !object.Equals(hollow[0], null))
                    {
                        return hollow[0];
                    }
                }
            }
        }
        return pipe;
    }

    /// <summary>
    /// Builds a 3D centre-line curve by type. uMin and uMax are read only by the two basis-curve
    /// types below, which need both to bound the curve; every unlisted type gives null.
    /// </summary>
    private static global::Rhino.Geometry.Curve BuildDirectrix(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity directrix, double tol, double? uMin, double? uMax)
    {
        if (object.Equals(directrix, null))
        {
            return null;
        }
        string type = directrix.Type;
        if (type == global::Localization.StringTable.GetString98())
        {
            // Trimmed curves read their own trims and ignore uMin and uMax.
            return BuildTrimmedCurve(f, directrix, tol);
        }
        if (type == global::Localization.StringTable.GetString99())
        {
            return BuildCompositeDirectrix(f, directrix, tol);
        }
        // A polyline of 3D points; at least two points are needed and the curve is left open,
        // unlike profile polylines, which BuildPolylineCurve closes.
        if (type == global::Localization.StringTable.GetString100())
        {
            global::Valdelio.Core.Connectors.Ifc.IfcArg pointList = directrix.Arg(0);
            if (object.Equals(pointList, null) || pointList.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List || pointList.Items.Count < 2)
            {
                return null;
            }
            global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> points = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>(pointList.Items.Count);
            foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in pointList.Items)
            {
                points.Add(Point3(f.Follow(item)));
            }
            return new global::Rhino.Geometry.PolylineCurve(points);
        }
        // A line is bounded by the two parameters along its scaled direction: origin (0, 0, 0),
        // direction (1, 0, 0), magnitude 2 and parameters 0 to 5 give a segment from (0, 0, 0) to
        // (10, 0, 0).
        if (type == global::Localization.StringTable.GetString101())
        {
            if (uMin.HasValue && uMax.HasValue)
            {
                double start = uMin.GetValueOrDefault();
                double end = uMax.GetValueOrDefault();
                (global::Rhino.Geometry.Point3d origin, global::Rhino.Geometry.Vector3d direction) = LineOriginAndDirection(f, directrix);
                return new global::Rhino.Geometry.LineCurve(origin + direction * start, origin + direction * end);
            }
            return null;
        }
        // This circle type uses the placement at argument 0 and radius at argument 1, and the two
        // parameters become the arc's angle interval in radians; an invalid arc gives null.
        if (type == global::Localization.StringTable.GetString102())
        {
            if (uMin.HasValue && uMax.HasValue)
            {
                double start = uMin.GetValueOrDefault();
                double end = uMax.GetValueOrDefault();
                global::Rhino.Geometry.Plane plane = ResolveAxisPlacement(f, f.Follow(directrix.Arg(0)));
                double radius = Arg(directrix.Arg(1));
                global::Rhino.Geometry.Arc arc = new global::Rhino.Geometry.Arc(new global::Rhino.Geometry.Circle(plane, radius), new global::Rhino.Geometry.Interval(start, end));
                if (!arc.IsValid)
                {
                    return null;
                }
                return new global::Rhino.Geometry.ArcCurve(arc);
            }
            return null;
        }
        return null;
    }

    /// <summary>
    /// Argument 0 is the basis curve, 1 and 2 the trim selects, and 3 the sense flag read by Bool;
    /// a false sense reverses the curve.
    /// </summary>
    private static global::Rhino.Geometry.Curve BuildTrimmedCurve(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity trimmed, double tol)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcEntity basis = f.Follow(trimmed.Arg(0));
        if (object.Equals(basis, null))
        {
            return null;
        }
        bool keepOrder = Bool(trimmed.Arg(3));
        if (basis.Type == global::Localization.StringTable.GetString101())
        {
            (global::Rhino.Geometry.Point3d origin, global::Rhino.Geometry.Vector3d direction) = LineOriginAndDirection(f, basis);
            // Each trim becomes a point on the line, from a parameter or a referenced point; ends
            // no farther apart than tol give null.
            global::Rhino.Geometry.Point3d start = LineTrimPoint(f, trimmed.Arg(1), origin, direction);
            global::Rhino.Geometry.Point3d end = LineTrimPoint(f, trimmed.Arg(2), origin, direction);
            if (start.DistanceTo(end) <= tol)
            {
                return null;
            }
            if (!keepOrder)
            {
                return new global::Rhino.Geometry.LineCurve(end, start);
            }
            return new global::Rhino.Geometry.LineCurve(start, end);
        }
        if (basis.Type == global::Localization.StringTable.GetString102())
        {
            global::Rhino.Geometry.Plane plane = ResolveAxisPlacement(f, f.Follow(basis.Arg(0)));
            double radius = Arg(basis.Arg(1));
            if (radius <= 0.0)
            {
                return null;
            }
            // Trims become angles in the circle's plane; angles equal within 1e-9 give null.
            if (TryAngleArg(f, trimmed.Arg(1), plane, radius, out var t) && TryAngleArg(f, trimmed.Arg(2), plane, radius, out var t2))
            {
                if (global::System.Math.Abs(t2 - t) < 1E-09)
                {
                    return null;
                }
                // A false sense swaps the angles, and an end below the start gains a full turn so
                // the arc runs counter-clockwise from a0: a0 = 4.712 and a1 = 1.571 become 4.712
                // to 7.854, a half circle through angle 0.
                double a0 = keepOrder ? t : t2;
                double a1 = keepOrder ? t2 : t;
                if (a1 < a0)
                {
                    a1 += 2.0 * global::System.Math.PI;
                }
                global::Rhino.Geometry.Arc arc = new global::Rhino.Geometry.Arc(new global::Rhino.Geometry.Circle(plane, radius), new global::Rhino.Geometry.Interval(a0, a1));
                if (arc.IsValid)
                {
                    return new global::Rhino.Geometry.ArcCurve(arc);
                }
            }
        }
        // Any other basis, unreadable trims or an invalid arc fall back to the basis built
        // untrimmed with no parameters, which for the line and circle types returns null.
        return BuildDirectrix(f, basis, tol, null, null);
    }

    private static global::Rhino.Geometry.Curve BuildCompositeDirectrix(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity cc, double tol)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg segments = cc.Arg(0);
        if (object.Equals(segments, null) || segments.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return null;
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> curves = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve>();
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in segments.Items)
        {
            global::Valdelio.Core.Connectors.Ifc.IfcEntity segment = f.Follow(item);
            // Each segment's argument 2 is built untrimmed as a directrix; segments that fail are
            // skipped.
            global::Rhino.Geometry.Curve curve = BuildDirectrix(f, f.Follow(segment?.Arg(2)), tol, null, null);
            if (!object.Equals(curve, null))
            {
                curves.Add(curve);
            }
        }
        if (curves.Count == 0)
        {
            return null;
        }
        if (curves.Count == 1)
        {
            return curves[0];
        }
        // Joining uses at least 1e-4 even for smaller tolerances; if joining gives nothing the
        // first segment is returned, and if it gives several curves only the first is kept.
        global::Rhino.Geometry.Curve[] joined = global::Rhino.Geometry.Curve.JoinCurves(curves, global::System.Math.Max(tol, 0.0001));
        if (joined == null || joined.Length == 0)
        {
            return curves[0];
        }
        return joined[0];
    }

    /// <summary>
    /// Returns the line's origin and its direction multiplied by the vector magnitude, without
    /// unitising: direction (0, 0, 2) with magnitude 3 gives (0, 0, 6).
    /// </summary>
    private static (global::Rhino.Geometry.Point3d, global::Rhino.Geometry.Vector3d) LineOriginAndDirection(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity line)
    {
        global::Rhino.Geometry.Point3d origin = Point3(f.Follow(line.Arg(0)));
        global::Valdelio.Core.Connectors.Ifc.IfcEntity vector = f.Follow(line.Arg(1));
        global::Rhino.Geometry.Vector3d direction = Dir3(f, f.Follow(vector?.Arg(0)), global::Rhino.Geometry.Vector3d.XAxis);
        // A missing vector entity uses magnitude 1 with the X-axis default, and a missing or zero
        // magnitude is also read as 1.
        double magnitude = !object.Equals(vector, null) ? Arg(vector.Arg(1)) : 1.0;
        if (magnitude == 0.0)
        {
            magnitude = 1.0;
        }
        return (origin, direction * magnitude);
    }

    /// <summary>
    /// Scans the trim select list in order: a number is a parameter along the scaled direction and
    /// a reference is taken as the point itself, whichever comes first wins, and nothing usable
    /// gives the line origin.
    /// </summary>
    private static global::Rhino.Geometry.Point3d LineTrimPoint(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcArg arg, global::Rhino.Geometry.Point3d origin, global::Rhino.Geometry.Vector3d direction)
    {
        if (!object.Equals(arg, null) && arg.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in arg.Items)
            {
                if (item.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.Number)
                {
                    return origin + direction * item.Number;
                }
                if (item.IsRef)
                {
                    return Point3(f.Follow(item));
                }
            }
        }
        return origin;
    }

    /// <summary>
    /// Turns a trim select into an angle on the circle: a number is used directly as radians, while
    /// a referenced point is projected onto the plane and its angle is atan2 of its plane
    /// coordinates, so plane coordinates (0, 5) give PI/2. The radius is not read, and a list with
    /// neither kind of item gives false.
    /// </summary>
    private static bool TryAngleArg(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcArg arg, global::Rhino.Geometry.Plane basis, double radius, out double t)
    {
        t = 0.0;
        if (object.Equals(arg, null) || arg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return false;
        }
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in arg.Items)
        {
            if (item.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.Number)
            {
                t = item.Number;
                return true;
            }
            if (!item.IsRef)
            {
                continue;
            }
            global::Rhino.Geometry.Point3d point = Point3(f.Follow(item));
            basis.ClosestParameter(point, out var s, out var t2);
            t = global::System.Math.Atan2(t2, s);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds a planar profile curve in the plane pl by type; the polyline type maps 2D points into
    /// the plane and is closed by BuildPolylineCurve, and every unlisted type gives null.
    /// </summary>
    private static global::Rhino.Geometry.Curve BuildProfileCurve(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity curve, global::Rhino.Geometry.Plane pl, double tol)
    {
        if (object.Equals(curve, null))
        {
            return null;
        }
        string type = curve.Type;
        if (type == global::Localization.StringTable.GetString103())
        {
            return BuildIndexedPolyCurve(f, curve, pl, tol);
        }
        if (type == global::Localization.StringTable.GetString99())
        {
            return BuildCompositeCurve(f, curve, pl, tol);
        }
        if (type == global::Localization.StringTable.GetString98())
        {
            // Trimmed curves in profiles go through BuildTrimmedArc, which builds only circle
            // bases.
            return BuildTrimmedArc(f, curve, pl);
        }
        if (type != global::Localization.StringTable.GetString100())
        {
            return null;
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> points = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>();
        global::Valdelio.Core.Connectors.Ifc.IfcArg pointList = curve.Arg(0);
        if (object.Equals(pointList, null) || pointList.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return null;
        }
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in pointList.Items)
        {
            global::Rhino.Geometry.Point2d location = Location2(f.Follow(item));
            points.Add(pl.PointAt(location.X, location.Y));
        }
        return BuildPolylineCurve(points);
    }

    private static global::Rhino.Geometry.Curve BuildIndexedPolyCurve(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity poly, global::Rhino.Geometry.Plane acc, double tol)
    {
        // Argument 0 resolves to a point list whose argument 0 holds coordinate tuples; only the
        // first two numbers of each are read, missing ones as 0, and mapped into the plane.
        global::Valdelio.Core.Connectors.Ifc.IfcArg coordinates = f.Follow(poly.Arg(0))?.Arg(0);
        if (object.Equals(coordinates, null) || coordinates.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return null;
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> points = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>(coordinates.Items.Count);
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg coordinate in coordinates.Items)
        {
            double x = ((coordinate.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List && coordinate.Items.Count > 0) ? coordinate.Items[0].AsNumber.GetValueOrDefault() : 0.0);
            double y = ((coordinate.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List && coordinate.Items.Count > 1) ? coordinate.Items[1].AsNumber.GetValueOrDefault() : 0.0);
            points.Add(acc.PointAt(x, y));
        }
        global::Valdelio.Core.Connectors.Ifc.IfcArg segments = poly.Arg(1);
        // Without a segment list the curve is the closed polyline through all points in order.
        if (object.Equals(segments, null) || segments.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List || segments.Items.Count == 0)
        {
            return BuildPolylineCurve(points);
        }
        global::Rhino.Geometry.PolyCurve polyCurve = new global::Rhino.Geometry.PolyCurve();
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg segment in segments.Items)
        {
            // Segment indices are 1-based into the point list; lists with fewer than two indices
            // are skipped. A three-index list typed as an arc becomes an arc through start, middle
            // and end, or a straight start-to-end line when the three points give no valid arc, as
            // when they are collinear.
            global::Valdelio.Core.Connectors.Ifc.IfcArg indices = (segment.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List) ? segment : null;
            if (object.Equals(indices, null) || indices.Items.Count < 2)
            {
                continue;
            }
            if (indices.Items.Count == 3 && IsArcSegment(segment))
            {
                global::Rhino.Geometry.Point3d start = SegmentVertex(points, indices.Items[0]);
                global::Rhino.Geometry.Point3d middle = SegmentVertex(points, indices.Items[1]);
                global::Rhino.Geometry.Point3d end = SegmentVertex(points, indices.Items[2]);
                global::Rhino.Geometry.Arc arc = new global::Rhino.Geometry.Arc(start, middle, end);
                if (arc.IsValid)
                {
                    polyCurve.Append(new global::Rhino.Geometry.ArcCurve(arc));
                }
                else
                {
                    polyCurve.Append(new global::Rhino.Geometry.LineCurve(start, end));
                }
            }
            else
            {
                for (int i = 0; i + 1 < indices.Items.Count; i++)
                {
                    polyCurve.Append(new global::Rhino.Geometry.LineCurve(SegmentVertex(points, indices.Items[i]), SegmentVertex(points, indices.Items[i + 1])));
                }
            }
        }
        // No appended segment falls back to the closed polyline; otherwise an open result is
        // closed with a straight line from its end to its start.
        if (polyCurve.SegmentCount == 0)
        {
            return BuildPolylineCurve(points);
        }
        if (!polyCurve.IsClosed)
        {
            polyCurve.Append(new global::Rhino.Geometry.LineCurve(polyCurve.PointAtEnd, polyCurve.PointAtStart));
        }
        return polyCurve;
    }

    /// <summary>
    /// An arc needs a list of exactly three items whose type name equals GetString114's text.
    /// </summary>
    private static bool IsArcSegment(global::Valdelio.Core.Connectors.Ifc.IfcArg segment)
    {
        if (segment.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return segment.Items.Count == 3 && segment.TypeName == global::Localization.StringTable.GetString114();
        }
        return false;
    }

    /// <summary>
    /// Index 1 maps to the first vertex; a missing or non-numeric index reads as 0 and, like any
    /// index out of range, yields the world origin rather than a point in the plane.
    /// </summary>
    private static global::Rhino.Geometry.Point3d SegmentVertex(global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> verts, global::Valdelio.Core.Connectors.Ifc.IfcArg a)
    {
        int index = (int)a.AsNumber.GetValueOrDefault() - 1;
        if (index >= 0 && index < verts.Count)
        {
            return verts[index];
        }
        return global::Rhino.Geometry.Point3d.Origin;
    }

    /// <summary>
    /// Each segment's argument 2 is built as a profile curve in the same plane; failed segments are
    /// dropped, and the join at tol returns the first joined curve, or the first segment if joining
    /// gives nothing.
    /// </summary>
    private static global::Rhino.Geometry.Curve BuildCompositeCurve(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity cc, global::Rhino.Geometry.Plane acc, double tol)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg segments = cc.Arg(0);
        if (object.Equals(segments, null) || segments.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return null;
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> curves = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve>();
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in segments.Items)
        {
            global::Valdelio.Core.Connectors.Ifc.IfcEntity segment = f.Follow(item);
            global::Valdelio.Core.Connectors.Ifc.IfcEntity parentCurve = f.Follow(segment?.Arg(2));
            global::Rhino.Geometry.Curve curve = BuildProfileCurve(f, parentCurve, acc, tol);
            if (!object.Equals(curve, null))
            {
                curves.Add(curve);
            }
        }
        if (curves.Count == 0)
        {
            return null;
        }
        global::Rhino.Geometry.Curve[] joined = global::Rhino.Geometry.Curve.JoinCurves(curves, tol);
        if (joined == null || joined.Length == 0)
        {
            return curves[0];
        }
        return joined[0];
    }

    /// <summary>
    /// Only a circle basis is built; its placement is resolved as a 2D placement in the parent
    /// plane, the trim angles come from TryAngle2, and a false sense swaps them with the same
    /// full-turn wrap as BuildTrimmedCurve. A line basis, unreadable trims or an invalid arc,
    /// including equal angles that leave a zero-length interval, give null.
    /// </summary>
    private static global::Rhino.Geometry.Curve BuildTrimmedArc(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity trimmed, global::Rhino.Geometry.Plane parent)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcEntity basis = f.Follow(trimmed.Arg(0));
        if (object.Equals(basis, null))
        {
            return null;
        }
        if (basis.Type == global::Localization.StringTable.GetString102())
        {
            global::Rhino.Geometry.Plane placementPlane = ResolvePlane(f, parent, f.Follow(basis.Arg(0)));
            double radius = Arg(basis.Arg(1));
            if (TryAngle2(f, trimmed.Arg(1), placementPlane, radius, out var t) && TryAngle2(f, trimmed.Arg(2), placementPlane, radius, out var t2))
            {
                bool keepOrder = Bool(trimmed.Arg(3));
                double a0 = keepOrder ? t : t2;
                double a1 = keepOrder ? t2 : t;
                if (a1 < a0)
                {
                    a1 += 2.0 * global::System.Math.PI;
                }
                global::Rhino.Geometry.Arc arc = new global::Rhino.Geometry.Arc(new global::Rhino.Geometry.Circle(placementPlane, radius), new global::Rhino.Geometry.Interval(a0, a1));
                if (arc.IsValid)
                {
                    return new global::Rhino.Geometry.ArcCurve(arc);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Like TryAngleArg, but a referenced point is a 2D location. Placing it with PointAt and
    /// reading it back with ClosestParameter on the same plane returns its own coordinates, so the
    /// angle is atan2 of the stored 2D values: (3, 3) gives PI/4.
    /// </summary>
    private static bool TryAngle2(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcArg arg, global::Rhino.Geometry.Plane basis, double radius, out double t)
    {
        t = 0.0;
        if (object.Equals(arg, null) || arg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return false;
        }
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in arg.Items)
        {
            if (item.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.Number)
            {
                t = item.Number;
                return true;
            }
            if (!item.IsRef)
            {
                continue;
            }
            global::Rhino.Geometry.Point2d location = Location2(f.Follow(item));
            global::Rhino.Geometry.Point3d point = basis.PointAt(location.X, location.Y);
            basis.ClosestParameter(point, out var s, out var t2);
            t = global::System.Math.Atan2(t2, s);
            return true;
        }
        return false;
    }

    private static global::Rhino.Geometry.Brep BuildBooleanResult(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity operation, double tol)
    {
        // The operator text at argument 0 defaults to GetString104's text; operands at 1 and 2 are
        // built with the identity transform, and the caller's accumulated transform is applied to
        // the returned result.
        string operatorName = operation.Arg(0)?.AsText ?? global::Localization.StringTable.GetString104();
        global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> firstBreps = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
        // The first operand goes back through CollectBreps, so nested boolean results are built
        // first, with their depth count restarting at 0; inward-facing solids are then flipped
        // outward.
        CollectBreps(f, f.Follow(operation.Arg(1)), global::Rhino.Geometry.Transform.Identity, firstBreps, tol, 0);
        global::Rhino.Geometry.Brep first = AppendBreps(firstBreps);
        if (object.Equals(first, null))
        {
            return null;
        }
        FlipIfInverted(first);
        global::Valdelio.Core.Connectors.Ifc.IfcEntity secondOperand = f.Follow(operation.Arg(2));
        // When the operator text contains neither GetString105's nor GetString106's text and the
        // second operand is a half-space type, the first body is cut by that plane directly rather
        // than by a boolean.
        if (operatorName.IndexOf(global::Localization.StringTable.GetString105(), global::System.StringComparison.OrdinalIgnoreCase) < 0 && operatorName.IndexOf(global::Localization.StringTable.GetString106(), global::System.StringComparison.OrdinalIgnoreCase) < 0 && !object.Equals(secondOperand, null) && IsHalfSpace(secondOperand.Type))
        {
            return TrimHalfSpace(f, secondOperand, first, tol);
        }
        // Otherwise the second operand is a finite box sized from the first body's bounding box,
        // or ordinary geometry for other types; if it cannot be built, the first body is returned
        // unchanged.
        global::Rhino.Geometry.Brep second = BuildHalfSpace(f, secondOperand, first.GetBoundingBox(accurate: true), tol);
        if (object.Equals(second, null))
        {
            return first;
        }
        FlipIfInverted(second);
        global::Rhino.Geometry.Brep[] results;
        // The operator text picks union when it contains GetString105's text, intersection for
        // GetString106's, and difference otherwise, each matched without case.
        if (operatorName.IndexOf(global::Localization.StringTable.GetString105(), global::System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            results = global::Rhino.Geometry.Brep.CreateBooleanUnion(new global::Rhino.Geometry.Brep[2] { first, second }, tol);
        }
        else if (operatorName.IndexOf(global::Localization.StringTable.GetString106(), global::System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            results = global::Rhino.Geometry.Brep.CreateBooleanIntersection(first, second, tol);
        }
        else
        {
            results = global::Rhino.Geometry.Brep.CreateBooleanDifference(first, second, tol);
        }
        // A boolean that returns nothing, or only face-less pieces, leaves the first body as the
        // result.
        return AppendBreps((results != null && results.Length != 0) ? new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>(results) : null) ?? first;
    }

    /// <summary>
    /// Only a closed solid whose faces point inward is flipped, in place; open Breps are left as
    /// they are.
    /// </summary>
    private static void FlipIfInverted(global::Rhino.Geometry.Brep b)
    {
        if (!object.Equals(b, null) && b.IsSolid && b.SolidOrientation == global::Rhino.Geometry.BrepSolidOrientation.Inward)
        {
            b.Flip();
        }
    }

    /// <summary>
    /// The same three type names are checked again in BuildHalfSpace.
    /// </summary>
    private static bool IsHalfSpace(string type)
    {
        return type == global::Localization.StringTable.GetString107() || type == global::Localization.StringTable.GetString108() || type == global::Localization.StringTable.GetString109();
    }

    /// <summary>
    /// Cuts the body with the half-space's boundary plane, read from the placement at argument 0 of
    /// the entity at argument 0; a false flag at argument 1 flips the plane so Trim keeps the other
    /// side. Each piece is capped across its cut, keeping the uncapped piece when capping fails,
    /// and the body is returned unchanged when Trim gives nothing.
    /// </summary>
    private static global::Rhino.Geometry.Brep TrimHalfSpace(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity hs, global::Rhino.Geometry.Brep body, double tol)
    {
        FlipIfInverted(body);
        global::Rhino.Geometry.Plane pl = ResolveAxisPlacement(f, f.Follow(f.Follow(hs.Arg(0))?.Arg(0)));
        if (!Bool(hs.Arg(1)))
        {
            pl.Flip();
        }
        global::Rhino.Geometry.Brep[] pieces = body.Trim(pl, tol);
        if (pieces == null || pieces.Length == 0)
        {
            return body;
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> capped = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>(pieces.Length);
        foreach (global::Rhino.Geometry.Brep brep in pieces)
        {
            capped.Add(brep.CapPlanarHoles(tol) ?? brep);
        }
        return AppendBreps(capped) ?? body;
    }

    private static global::Rhino.Geometry.Brep BuildHalfSpace(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity operand, global::Rhino.Geometry.BoundingBox bb, double tol)
    {
        if (object.Equals(operand, null))
        {
            return null;
        }
        string type = operand.Type;
        if (type == global::Localization.StringTable.GetString107() || type == global::Localization.StringTable.GetString108() || type == global::Localization.StringTable.GetString109())
        {
            return HalfSpace(f, operand, bb);
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> breps = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
        CollectBreps(f, operand, global::Rhino.Geometry.Transform.Identity, breps, tol, 0);
        return AppendBreps(breps);
    }

    /// <summary>
    /// Builds a finite box on one side of the boundary plane, large enough to cover the body; a
    /// false flag at argument 1 puts it on the plane's negative Z side.
    /// </summary>
    private static global::Rhino.Geometry.Brep HalfSpace(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity hs, global::Rhino.Geometry.BoundingBox bb)
    {
        global::Rhino.Geometry.Plane plane = ResolveAxisPlacement(f, f.Follow(f.Follow(hs.Arg(0))?.Arg(0)));
        bool flipped = !Bool(hs.Arg(1));
        global::Rhino.Geometry.Point3d center = (bb.IsValid ? bb.Center : global::Rhino.Geometry.Point3d.Origin);
        // Half-size is (bounding-box diagonal + distance from plane origin to box centre + 1) × 2:
        // a diagonal of 10 with the plane origin 3 from the centre gives 28, spanning −28 to 28 in
        // plane X and Y and 0 to 28 in plane Z, or −28 to 0 when flipped.
        double size = ((bb.IsValid ? bb.Diagonal.Length : 1.0) + plane.Origin.DistanceTo(center) + 1.0) * 2.0;
        global::Rhino.Geometry.Interval zInterval = (flipped ? new global::Rhino.Geometry.Interval(0.0 - size, 0.0) : new global::Rhino.Geometry.Interval(0.0, size));
        return new global::Rhino.Geometry.Box(plane, new global::Rhino.Geometry.Interval(0.0 - size, size), new global::Rhino.Geometry.Interval(0.0 - size, size), zInterval).ToBrep();
    }

    /// <summary>
    /// Appends all non-null Breps into one; a null list, or parts that add no faces, give null.
    /// </summary>
    private static global::Rhino.Geometry.Brep AppendBreps(global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> breps)
    {
        if (breps == null)
        {
            return null;
        }
        global::Rhino.Geometry.Brep appended = new global::Rhino.Geometry.Brep();
        foreach (global::Rhino.Geometry.Brep item in breps)
        {
            if (object.Equals(item, null))
            {
                continue;
            }
            appended.Append(item);
        }
        if (appended.Faces.Count <= 0)
        {
            return null;
        }
        return appended;
    }

    /// <summary>
    /// Resolves a 3D placement: origin at argument 0, Z axis at 1 and reference X axis at 2,
    /// defaulting to world Z and X; a missing placement is WorldXY.
    /// </summary>
    private static global::Rhino.Geometry.Plane ResolveAxisPlacement(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity pos)
    {
        if (object.Equals(pos, null))
        {
            return global::Rhino.Geometry.Plane.WorldXY;
        }
        global::Rhino.Geometry.Point3d origin = Point3(f.Follow(pos.Arg(0)));
        global::Rhino.Geometry.Vector3d zAxis = Dir3(f, f.Follow(pos.Arg(1)), global::Rhino.Geometry.Vector3d.ZAxis);
        global::Rhino.Geometry.Vector3d xAxis = Dir3(f, f.Follow(pos.Arg(2)), global::Rhino.Geometry.Vector3d.XAxis);
        // The reference X has its component along Z removed to set the axes at right angles: Z (0,
        // 0, 1) with X (1, 0, 1) leaves X (1, 0, 0). An X parallel to Z leaves zero, and Perp
        // supplies an axis instead.
        xAxis -= zAxis * (xAxis * zAxis);
        if (!xAxis.Unitize())
        {
            xAxis = Perp(zAxis);
        }
        global::Rhino.Geometry.Vector3d yAxis = global::Rhino.Geometry.Vector3d.CrossProduct(zAxis, xAxis);
        return new global::Rhino.Geometry.Plane(origin, xAxis, yAxis);
    }

    /// <summary>
    /// Maps WorldXY onto the placement plane, carrying local coordinates into the placement.
    /// </summary>
    private static global::Rhino.Geometry.Transform AxisPlacementTransform(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity pos)
    {
        return global::Rhino.Geometry.Transform.PlaneToPlane(global::Rhino.Geometry.Plane.WorldXY, ResolveAxisPlacement(f, pos));
    }

    /// <summary>
    /// Reads a scaled 3D operator: X axis at argument 0, origin at 2, uniform scale at 3 (1 when
    /// missing) and Z axis at 4; argument 1 is not read, Y being derived from Z and X. A missing
    /// operator is the identity.
    /// </summary>
    private static global::Rhino.Geometry.Transform AxisScaledPlacementTransform(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity pos)
    {
        if (object.Equals(pos, null))
        {
            return global::Rhino.Geometry.Transform.Identity;
        }
        global::Rhino.Geometry.Point3d origin = Point3(f.Follow(pos.Arg(2)));
        global::Rhino.Geometry.Vector3d xAxis = Dir3(f, f.Follow(pos.Arg(0)), global::Rhino.Geometry.Vector3d.XAxis);
        global::Rhino.Geometry.Vector3d zAxis = Dir3(f, f.Follow(pos.Arg(4)), global::Rhino.Geometry.Vector3d.ZAxis);
        xAxis -= zAxis * (xAxis * zAxis);
        if (!xAxis.Unitize())
        {
            xAxis = Perp(zAxis);
        }
        global::Rhino.Geometry.Vector3d yAxis = global::Rhino.Geometry.Vector3d.CrossProduct(zAxis, xAxis);
        double scale = (pos.Arg(3)?.AsNumber).GetValueOrDefault(1.0);
        global::Rhino.Geometry.Transform transform = global::Rhino.Geometry.Transform.PlaneToPlane(global::Rhino.Geometry.Plane.WorldXY, new global::Rhino.Geometry.Plane(origin, xAxis, yAxis));
        // The scale acts first, about the world origin, then the plane mapping: with world axes,
        // origin (10, 0, 0) and scale 2, local (1, 0, 0) goes to (2, 0, 0) then (12, 0, 0). A
        // scale within 1e-12 of 1 is left out.
        if (!(global::System.Math.Abs(scale - 1.0) > 1E-12))
        {
            return transform;
        }
        return transform * global::Rhino.Geometry.Transform.Scale(global::Rhino.Geometry.Point3d.Origin, scale);
    }

    /// <summary>
    /// Fills the rotation columns with the placement's X, Y and Z axes and the translation column
    /// with its origin, keeping the identity's bottom row: X (0, 1, 0), Y (−1, 0, 0), Z (0, 0, 1)
    /// and origin (5, 0, 0) send local (1, 0, 0) to (5, 1, 0).
    /// </summary>
    private static global::Rhino.Geometry.Transform PlacementTransform(global::Valdelio.Core.Connectors.Ifc.IfcPlacement p)
    {
        global::Rhino.Geometry.Transform transform = global::Rhino.Geometry.Transform.Identity;
        transform.M00 = p.X.X;
        transform.M10 = p.X.Y;
        transform.M20 = p.X.Z;
        transform.M01 = p.Y.X;
        transform.M11 = p.Y.Y;
        transform.M21 = p.Y.Z;
        transform.M02 = p.Z.X;
        transform.M12 = p.Z.Y;
        transform.M22 = p.Z.Z;
        transform.M03 = p.Origin.X;
        transform.M13 = p.Origin.Y;
        transform.M23 = p.Origin.Z;
        return transform;
    }

    /// <summary>
    /// Reads a numeric argument; null or non-numeric gives def, 0 unless given, which is why
    /// callers reject non-positive sizes as missing.
    /// </summary>
    private static double Arg(global::Valdelio.Core.Connectors.Ifc.IfcArg a, double def = 0.0)
    {
        return (a?.AsNumber).GetValueOrDefault(def);
    }

    /// <summary>
    /// True only when the text equals GetString110's or GetString111's text without regard to case;
    /// null or any other text is false.
    /// </summary>
    private static bool Bool(global::Valdelio.Core.Connectors.Ifc.IfcArg a)
    {
        if (!string.Equals(a?.AsText, global::Localization.StringTable.GetString110(), global::System.StringComparison.OrdinalIgnoreCase))
        {
            return string.Equals(a?.AsText, global::Localization.StringTable.GetString111(), global::System.StringComparison.OrdinalIgnoreCase);
        }
        return true;
    }

    /// <summary>
    /// Reads up to three coordinates from the list at argument 0; missing ones are 0, so (3, 4)
    /// becomes (3, 4, 0), and a null entity or non-list argument gives the world origin.
    /// </summary>
    private static global::Rhino.Geometry.Point3d Point3(global::Valdelio.Core.Connectors.Ifc.IfcEntity e)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = e?.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return global::Rhino.Geometry.Point3d.Origin;
        }
        return new global::Rhino.Geometry.Point3d(((ifcArg.Items.Count > 0) ? ifcArg.Items[0].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 1) ? ifcArg.Items[1].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 2) ? ifcArg.Items[2].AsNumber : null) ?? 0.0);
    }

    /// <summary>
    /// The 2D counterpart of Point3, giving the origin on the same failures.
    /// </summary>
    private static global::Rhino.Geometry.Point2d Location2(global::Valdelio.Core.Connectors.Ifc.IfcEntity e)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = e?.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return global::Rhino.Geometry.Point2d.Origin;
        }
        return new global::Rhino.Geometry.Point2d(((ifcArg.Items.Count > 0) ? ifcArg.Items[0].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 1) ? ifcArg.Items[1].AsNumber : null) ?? 0.0);
    }

    /// <summary>
    /// Returns the direction ratios as read, not unitised; missing components are 0, and an entity
    /// that is null, has no list or reads as the zero vector gives the fallback.
    /// </summary>
    private static global::Rhino.Geometry.Vector3d Dir3(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, global::Rhino.Geometry.Vector3d fallback)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = e?.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return fallback;
        }
        global::Rhino.Geometry.Vector3d result = new global::Rhino.Geometry.Vector3d(((ifcArg.Items.Count > 0) ? ifcArg.Items[0].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 1) ? ifcArg.Items[1].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 2) ? ifcArg.Items[2].AsNumber : null) ?? 0.0);
        if (!result.IsZero)
        {
            return result;
        }
        return fallback;
    }

    /// <summary>
    /// Same as Dir3 with Z forced to 0, so only the first two ratios count.
    /// </summary>
    private static global::Rhino.Geometry.Vector3d Dir2(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, global::Rhino.Geometry.Vector3d fallback)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = e?.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return fallback;
        }
        global::Rhino.Geometry.Vector3d result = new global::Rhino.Geometry.Vector3d(((ifcArg.Items.Count > 0) ? ifcArg.Items[0].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 1) ? ifcArg.Items[1].AsNumber : null) ?? 0.0, 0.0);
        if (!result.IsZero)
        {
            return result;
        }
        return fallback;
    }

    /// <summary>
    /// Returns a unit vector at right angles to v by crossing it with X, or with Y when v lies
    /// close to the X axis: v = (0, 0, 1) gives (0, 1, 0).
    /// </summary>
    private static global::Rhino.Geometry.Vector3d Perp(global::Rhino.Geometry.Vector3d v)
    {
        global::Rhino.Geometry.Vector3d reference = ((System.Math.Abs(v.X) < 0.9) ? global::Rhino.Geometry.Vector3d.XAxis : global::Rhino.Geometry.Vector3d.YAxis);
        global::Rhino.Geometry.Vector3d result = global::Rhino.Geometry.Vector3d.CrossProduct(v, reference);
        result.Unitize();
        return result;
    }

    /// <summary>
    /// Closes the point list by appending its first point when the ends differ by more than 1e-9,
    /// which changes the caller's list. Fewer than two points, or a list still under three points
    /// after closing, gives null: a triangle of three points becomes four, while two identical
    /// points stay two and are rejected.
    /// </summary>
    private static global::Rhino.Geometry.Curve BuildPolylineCurve(global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> pts)
    {
        if (pts == null || pts.Count < 2)
        {
            return null;
        }
        if (pts[0].DistanceTo(pts[pts.Count - 1]) > 1E-09)
        {
            pts.Add(pts[0]);
        }
        if (pts.Count < 3)
        {
            return null;
        }
        return new global::Rhino.Geometry.PolylineCurve(pts);
    }
}
