namespace Valdelio.RhinoShared;

/// <summary>
/// Builds RhinoCommon Breps from deferred IFC geometry.
/// </summary>
public static class IfcBrepBuilder
{
    public static global::Rhino.Geometry.Brep Build(global::Valdelio.Core.Connectors.Ifc.IfcDeferredGeometry g, double tolerance)
    {
        if (object.Equals(g?.File, null))
        {
            return null;
        }
        double num = ((tolerance > 0.0) ? tolerance : 0.001);
        global::Valdelio.Core.Connectors.Ifc.IfcEntity ifcEntity = g.File[g.RepresentationId];
        if (object.Equals(ifcEntity, null))
        {
            return null;
        }
        global::Rhino.Geometry.Transform xform = PlacementTransform(g.Placement);
        global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
        if (ifcEntity.Type.Equals(global::Localization.StringTable.GetString82(), global::System.StringComparison.OrdinalIgnoreCase))
        {
            global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = ifcEntity.Arg(3);
            if (!object.Equals(ifcArg, null) && ifcArg.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg current2 in ifcArg.Items)
                {
                    CollectBreps(g.File, g.File.Follow(current2), xform, list, num, 0);
                }
            }
        }
        else
        {
            global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg2 = ifcEntity.Arg(2);
            if (!object.Equals(ifcArg2, null) && ifcArg2.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg current in ifcArg2.Items)
                {
                    global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg3 = g.File.Follow(current)?.Arg(3);
                    if (object.Equals(ifcArg3, null) || ifcArg3.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
                    {
                        continue;
                    }
                    foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in ifcArg3.Items)
                    {
                        CollectBreps(g.File, g.File.Follow(item), xform, list, num, 0);
                    }
                }
            }
        }
        if (list.Count == 0)
        {
            return null;
        }
        global::Rhino.Geometry.Brep brep = new global::Rhino.Geometry.Brep();
        foreach (global::Rhino.Geometry.Brep item2 in list)
        {
            if (!object.Equals(item2, null))
            {
                brep.Append(item2);
            }
        }
        if (brep.Faces.Count == 0)
        {
            return null;
        }
        if (!brep.IsValid)
        {
            brep.Repair(num);
            if (!brep.IsValid)
            {
                brep.Compact();
            }
        }
        if (global::System.Math.Abs(g.Scale - 1.0) > 1E-12)
        {
            brep.Transform(global::Rhino.Geometry.Transform.Scale(global::Rhino.Geometry.Point3d.Origin, g.Scale));
        }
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
        global::Valdelio.Core.Connectors.Ifc.IfcEntity entity = g.File[g.RepresentationId];
        if (entity == null)
        {
            return null;
        }
        double tol = ((tolerance > 0.0) ? tolerance : 0.001);
        global::Valdelio.Core.Connectors.Ifc.IfcEntity sweptDisk = null;
        if (entity.Type.Equals(global::Localization.StringTable.GetString82(), global::System.StringComparison.OrdinalIgnoreCase))
        {
            TrySweptDisk(entity.Arg(3));
        }
        else
        {
            global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = entity.Arg(2);
            if (ifcArg == null || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }
            foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in ifcArg.Items)
            {
                TrySweptDisk(g.File.Follow(item)?.Arg(3));
            }
        }
        if (sweptDisk == null)
        {
            return null;
        }
        double num = Arg(sweptDisk.Arg(1));
        if (num <= 0.0)
        {
            return null;
        }
        double valueOrDefault = (sweptDisk.Arg(2)?.AsNumber).GetValueOrDefault();
        if (valueOrDefault < 0.0 || valueOrDefault >= num)
        {
            valueOrDefault = 0.0;
        }
        global::Rhino.Geometry.Curve curve = BuildDirectrix(g.File, g.File.Follow(sweptDisk.Arg(0)), tol, sweptDisk.Arg(3)?.AsNumber, sweptDisk.Arg(4)?.AsNumber);
        if (curve == null || !curve.IsValid)
        {
            return null;
        }
        double length = curve.GetLength();
        if (length <= 0.0)
        {
            return null;
        }
        double num2 = global::System.Math.PI * (num * num - valueOrDefault * valueOrDefault) * length;
        double scale = g.Scale;
        return num2 * scale * scale * scale;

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

    public static global::Rhino.Geometry.Brep BuildSingleItem(global::Valdelio.Core.Connectors.Ifc.IfcFile f, int itemId, double tol)
    {
        global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
        CollectBreps(f, f[itemId], global::Rhino.Geometry.Transform.Identity, list, (tol > 0.0) ? tol : 0.001, 0);
        return JoinBreps(list);
    }

    /// <summary>
    /// Recursively walk an IFC geometry item and append any RhinoCommon
    /// Breps it produces.
    /// </summary>
    private static void CollectBreps(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, global::Rhino.Geometry.Transform acc, global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> into, double p, int d)
    {
        if (object.Equals(e, null) || d > 50)
        {
            return;
        }
        string type = e.Type;
        if (type == global::Localization.StringTable.GetString83())
        {
            AddTransformed(BuildExtrudedAreaSolid(f, e, p), acc, into);
        }
        else if (type == global::Localization.StringTable.GetString84() || type == global::Localization.StringTable.GetString85())
        {
            AddTransformed(BuildBooleanResult(f, e, p), acc, into);
        }
        else if (type == global::Localization.StringTable.GetString86())
        {
            AddTransformed(BuildSweptDisk(f, e, p), acc, into);
        }
        else if (type == global::Localization.StringTable.GetString87())
        {
            global::Valdelio.Core.Connectors.Ifc.IfcEntity source = f.Follow(e.Arg(0));
            if (object.Equals(source, null))
            {
                return;
            }
            global::Rhino.Geometry.Transform target = AxisScaledPlacementTransform(f, f.Follow(e.Arg(1)));
            global::Rhino.Geometry.Transform origin = AxisPlacementTransform(f, f.Follow(source.Arg(0)));
            global::Rhino.Geometry.Transform combined = acc * target * origin;
            global::Valdelio.Core.Connectors.Ifc.IfcArg items = f.Follow(source.Arg(1))?.Arg(3);
            if (!object.Equals(items, null) && items.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in items.Items)
                {
                    CollectBreps(f, f.Follow(item), combined, into, p, d + 1);
                }
            }
        }
    }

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

    private static global::Rhino.Geometry.Brep BuildExtrudedAreaSolid(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, double p)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcEntity entity = f.Follow(e.Arg(0));
        global::Rhino.Geometry.Plane placementPlane = ResolveAxisPlacement(f, f.Follow(e.Arg(1)));
        global::Rhino.Geometry.Vector3d direction = Dir3(f, f.Follow(e.Arg(2)), global::Rhino.Geometry.Vector3d.ZAxis);
        double valueOrDefault = Arg(e.Arg(3));
        if (object.Equals(entity, null) || valueOrDefault <= 0.0)
        {
            return null;
        }
        global::Rhino.Geometry.Vector3d vector = placementPlane.XAxis * direction.X + placementPlane.YAxis * direction.Y + placementPlane.ZAxis * direction.Z;
        if (!vector.Unitize())
        {
            return null;
        }
        vector *= valueOrDefault;
        return BuildExtrusion(f, entity, placementPlane, vector, p, 0);
    }

    private static global::Rhino.Geometry.Brep BuildExtrusion(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, global::Rhino.Geometry.Plane acc, global::Rhino.Geometry.Vector3d dir, double p, int d)
    {
        if (object.Equals(e, null) || d > 4)
        {
            return null;
        }
        if (e.Type == global::Localization.StringTable.GetString88())
        {
            global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = e.Arg(2);
            if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                return null;
            }
            global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
            foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in ifcArg.Items)
            {
                global::Rhino.Geometry.Brep brep = BuildExtrusion(f, f.Follow(item), acc, dir, p, d + 1);
                if (!object.Equals(brep, null) && brep.IsValid)
                {
                    list.Add(brep);
                }
            }
            if (list.Count == 0)
            {
                return null;
            }
            if (list.Count == 1)
            {
                return list[0];
            }
            global::Rhino.Geometry.Brep brep2 = new global::Rhino.Geometry.Brep();
            foreach (global::Rhino.Geometry.Brep item2 in list)
            {
                brep2.Append(item2);
            }
            if (brep2.Faces.Count > 0)
            {
                return brep2;
            }
            return list[0];
        }
        if (!TryBuildProfileCurve(f, e, acc, p, out global::Rhino.Geometry.Curve boundary, out global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> innerCurves) || object.Equals(boundary, null))
        {
            return null;
        }
        return Extrude(boundary, innerCurves, dir, p);
    }

    private static global::Rhino.Geometry.Brep Extrude(global::Rhino.Geometry.Curve outer, global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> inner, global::Rhino.Geometry.Vector3d dir, double tol)
    {
        global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve>();
        list.Add(outer);
        if (inner != null)
        {
            list.AddRange(inner);
        }
        double num = tol;
        if (inner != null && inner.Count > 0)
        {
            double num2 = InnerWallClearance(outer, inner);
            if (num2 > 0.0 && num2 < double.PositiveInfinity)
            {
                num = global::System.Math.Min(tol, num2 * 0.25);
            }
        }
        global::Rhino.Geometry.Brep[] array = global::Rhino.Geometry.Brep.CreatePlanarBreps(list, num);
        if (array != null && array.Length != 0)
        {
            global::Rhino.Geometry.LineCurve railCurve = new global::Rhino.Geometry.LineCurve(global::Rhino.Geometry.Point3d.Origin, global::Rhino.Geometry.Point3d.Origin + dir);
            global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> list2 = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
            foreach (global::Rhino.Geometry.Brep brep in array)
            {
                if (brep.Faces.Count > 0)
                {
                    global::Rhino.Geometry.Brep brep2 = brep.Faces[0].CreateExtrusion(railCurve, true);
                    if (!object.Equals(brep2, null))
                    {
                        list2.Add(brep2);
                    }
                }
            }
            if (list2.Count > 0)
            {
                global::Rhino.Geometry.Brep brep3 = new global::Rhino.Geometry.Brep();
                foreach (global::Rhino.Geometry.Brep item in list2)
                {
                    brep3.Append(item);
                }
                return brep3;
            }
        }
        global::Rhino.Geometry.Surface surface = global::Rhino.Geometry.Surface.CreateExtrusion(outer, dir);
        if (object.Equals(surface, null))
        {
            return null;
        }
        global::Rhino.Geometry.Brep brep4 = surface.ToBrep();
        return brep4.CapPlanarHoles(tol) ?? brep4;
    }

    private static double InnerWallClearance(global::Rhino.Geometry.Curve outer, global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> inner)
    {
        double num = double.PositiveInfinity;
        foreach (global::Rhino.Geometry.Curve item in inner)
        {
            if (object.Equals(item, null))
            {
                continue;
            }
            double[] array = item.DivideByCount(24, includeEnds: true);
            if (array == null)
            {
                continue;
            }
            foreach (double num2 in array)
            {
                global::Rhino.Geometry.Point3d point3d = item.PointAt(num2);
                if (outer.ClosestPoint(point3d, out var t))
                {
                    double num3 = point3d.DistanceTo(outer.PointAt(t));
                    if (num3 < num)
                    {
                        num = num3;
                    }
                }
            }
        }
        return num;
    }

    private static bool TryBuildProfileCurve(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity profile, global::Rhino.Geometry.Plane pl, double tol, out global::Rhino.Geometry.Curve boundary, out global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> inner)
    {
        boundary = null;
        inner = null;
        if (object.Equals(profile, null))
        {
            return false;
        }
        string type = profile.Type;
        if (type == global::Localization.StringTable.GetString89())
        {
            global::Rhino.Geometry.Plane pln3 = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            boundary = RectFace(pln3, Arg(profile.Arg(3)), Arg(profile.Arg(4)));
            return object.Equals(boundary, null) == false;
        }
        if (type == global::Localization.StringTable.GetString90())
        {
            global::Rhino.Geometry.Plane pln4 = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            double width2 = Arg(profile.Arg(3));
            double depth2 = Arg(profile.Arg(4));
            double thickness = Arg(profile.Arg(5));
            boundary = RectFace(pln4, width2, depth2);
            if (thickness > 0.0 && width2 - 2.0 * thickness > 0.0 && depth2 - 2.0 * thickness > 0.0)
            {
                inner = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> { RectFace(pln4, width2 - 2.0 * thickness, depth2 - 2.0 * thickness) };
            }
            return object.Equals(boundary, null) == false;
        }
        if (type == global::Localization.StringTable.GetString92())
        {
            global::Rhino.Geometry.Plane plane2 = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            double radius = Arg(profile.Arg(3));
            global::Rhino.Geometry.Circle circle2 = new global::Rhino.Geometry.Circle(plane2, radius);
            boundary = circle2.ToNurbsCurve();
            return true;
        }
        if (type == global::Localization.StringTable.GetString96())
        {
            global::Rhino.Geometry.Plane plane = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            double num = Arg(profile.Arg(3));
            double wallThickness = Arg(profile.Arg(4));
            global::Rhino.Geometry.Circle circle = new global::Rhino.Geometry.Circle(plane, num);
            boundary = circle.ToNurbsCurve();
            if (wallThickness > 0.0 && num - wallThickness > 0.0)
            {
                global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve>();
                circle = new global::Rhino.Geometry.Circle(plane, num - wallThickness);
                list.Add(circle.ToNurbsCurve());
                inner = list;
            }
            return true;
        }
        if (type == global::Localization.StringTable.GetString93())
        {
            global::Rhino.Geometry.Plane plnU = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            boundary = URectFace(plnU, Arg(profile.Arg(3)), Arg(profile.Arg(4)), Arg(profile.Arg(5)), Arg(profile.Arg(6)));
            return object.Equals(boundary, null) == false;
        }
        if (type == global::Localization.StringTable.GetString94())
        {
            global::Rhino.Geometry.Plane plnI = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            boundary = IRectFace(plnI, Arg(profile.Arg(3)), Arg(profile.Arg(4)), Arg(profile.Arg(5)), Arg(profile.Arg(6)));
            return object.Equals(boundary, null) == false;
        }
        if (type == global::Localization.StringTable.GetString95())
        {
            global::Rhino.Geometry.Plane pln2 = ResolvePlane(f, pl, f.Follow(profile.Arg(2)));
            double d = Arg(profile.Arg(3));
            double num2 = Arg(profile.Arg(4));
            if (num2 <= 0.0)
            {
                num2 = d;
            }
            boundary = LRectFace(pln2, d, num2, Arg(profile.Arg(5)));
            return object.Equals(boundary, null) == false;
        }
        if (type == global::Localization.StringTable.GetString91())
        {
            boundary = BuildProfileCurve(f, f.Follow(profile.Arg(2)), pl, tol);
            return !object.Equals(boundary, null);
        }
        if (type == global::Localization.StringTable.GetString97())
        {
            boundary = BuildProfileCurve(f, f.Follow(profile.Arg(2)), pl, tol);
            global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = profile.Arg(3);
            if (!object.Equals(ifcArg, null) && ifcArg.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
            {
                inner = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve>();
                foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in ifcArg.Items)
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
        return false;
    }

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
        double num = (0.0 - width) / 2.0;
        double num2 = (0.0 - depth) / 2.0;
        (double, double)[] array = new (double, double)[6]
        {
            (num, num2),
            (num + width, num2),
            (num + width, num2 + thickness),
            (num + thickness, num2 + thickness),
            (num + thickness, num2 + depth),
            (num, num2 + depth)
        };
        global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>(array.Length + 1);
        foreach ((double, double) tuple in array)
        {
            list.Add(pl.PointAt(tuple.Item1, tuple.Item2));
        }
        list.Add(list[0]);
        return new global::Rhino.Geometry.PolylineCurve(list);
    }

    private static global::Rhino.Geometry.Curve URectFace(global::Rhino.Geometry.Plane pl, double depth, double flangeW, double web, double flange)
    {
        if (depth <= 0.0 || flangeW <= 0.0 || web <= 0.0 || flange <= 0.0)
        {
            return null;
        }
        if (web >= flangeW || 2.0 * flange >= depth)
        {
            return null;
        }
        double num = (0.0 - flangeW) / 2.0;
        double num2 = (0.0 - depth) / 2.0;
        (double, double)[] array = new (double, double)[8]
        {
            (num, num2),
            (num + flangeW, num2),
            (num + flangeW, num2 + flange),
            (num + web, num2 + flange),
            (num + web, num2 + depth - flange),
            (num + flangeW, num2 + depth - flange),
            (num + flangeW, num2 + depth),
            (num, num2 + depth)
        };
        global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>(array.Length + 1);
        foreach ((double, double) tuple in array)
        {
            list.Add(pl.PointAt(tuple.Item1, tuple.Item2));
        }
        list.Add(list[0]);
        return new global::Rhino.Geometry.PolylineCurve(list);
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
        double inner = halfDepth - flange;
        (double, double)[] array = new (double, double)[12]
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
        global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>(array.Length + 1);
        foreach ((double, double) tuple in array)
        {
            list.Add(pl.PointAt(tuple.Item1, tuple.Item2));
        }
        list.Add(list[0]);
        return new global::Rhino.Geometry.PolylineCurve(list);
    }

    private static global::Rhino.Geometry.Plane ResolvePlane(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Rhino.Geometry.Plane parent, global::Valdelio.Core.Connectors.Ifc.IfcEntity pos)
    {
        if (object.Equals(pos, null))
        {
            return parent;
        }
        global::Rhino.Geometry.Point2d location = Location2(f.Follow(pos.Arg(0)));
        global::Rhino.Geometry.Vector3d axis = Dir2(f, f.Follow(pos.Arg(1)), new global::Rhino.Geometry.Vector3d(1.0, 0.0, 0.0));
        global::Rhino.Geometry.Point3d point3d = parent.PointAt(location.X, location.Y);
        global::Rhino.Geometry.Vector3d vector = parent.XAxis * axis.X + parent.YAxis * axis.Y;
        if (!vector.Unitize())
        {
            vector = parent.XAxis;
        }
        global::Rhino.Geometry.Vector3d axis2 = global::Rhino.Geometry.Vector3d.CrossProduct(parent.ZAxis, vector);
        return new global::Rhino.Geometry.Plane(point3d, vector, axis2);
    }

    private static global::Rhino.Geometry.Brep BuildSweptDisk(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, double p)
    {
        double valueOrDefault = Arg(e.Arg(1));
        if (valueOrDefault <= 0.0)
        {
            return null;
        }
        double? num = e.Arg(2)?.AsNumber;
        double? num2 = e.Arg(3)?.AsNumber;
        double? num3 = e.Arg(4)?.AsNumber;
        double num4 = global::System.Math.Min(p, valueOrDefault * 0.1);
        if (num4 <= 0.0)
        {
            num4 = valueOrDefault * 0.1;
        }
        global::Rhino.Geometry.Curve curve = BuildDirectrix(f, f.Follow(e.Arg(0)), p, num2, num3);
        if (object.Equals(curve, null) || !curve.IsValid || curve.GetLength() <= num4)
        {
            return null;
        }
        global::Rhino.Geometry.Brep[] array = global::Rhino.Geometry.Brep.CreatePipe(curve, valueOrDefault, false, global::Rhino.Geometry.PipeCapMode.Flat, false, num4, num4);
        global::Rhino.Geometry.Brep brep = ((array != null && array.Length != 0) ? array[0] : null);
        if (object.Equals(brep, null))
        {
            return null;
        }
        if (num.HasValue)
        {
            double valueOrDefault2 = num.GetValueOrDefault();
            if (valueOrDefault2 > 0.0 && valueOrDefault2 < valueOrDefault)
            {
                global::Rhino.Geometry.Brep[] array2 = global::Rhino.Geometry.Brep.CreatePipe(curve, valueOrDefault2, false, global::Rhino.Geometry.PipeCapMode.Flat, false, num4, num4);
                if (array2 != null && array2.Length != 0 && !object.Equals(array2[0], null))
                {
                    global::Rhino.Geometry.Brep[] array3 = global::Rhino.Geometry.Brep.CreateBooleanDifference(brep, array2[0], num4);
                    if (array3 != null && array3.Length != 0 && !object.Equals(array3[0], null))
                    {
                        return array3[0];
                    }
                }
            }
        }
        return brep;
    }

    private static global::Rhino.Geometry.Curve BuildDirectrix(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity d, double tol, double? uMin, double? uMax)
    {
        if (object.Equals(d, null))
        {
            return null;
        }
        string text = d.Type;
        if (text == global::Localization.StringTable.GetString98())
        {
            return BuildTrimmedCurve(f, d, tol);
        }
        if (text == global::Localization.StringTable.GetString99())
        {
            return BuildCompositeDirectrix(f, d, tol);
        }
        if (text == global::Localization.StringTable.GetString100())
        {
            global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = d.Arg(0);
            if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List || ifcArg.Items.Count < 2)
            {
                return null;
            }
            global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>(ifcArg.Items.Count);
            foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in ifcArg.Items)
            {
                list.Add(Point3(f.Follow(item)));
            }
            return new global::Rhino.Geometry.PolylineCurve(list);
        }
        if (text == global::Localization.StringTable.GetString101())
        {
            if (uMin.HasValue && uMax.HasValue)
            {
                double start = uMin.GetValueOrDefault();
                double end = uMax.GetValueOrDefault();
                (global::Rhino.Geometry.Point3d origin, global::Rhino.Geometry.Vector3d direction) = LineOriginAndDirection(f, d);
                return new global::Rhino.Geometry.LineCurve(origin + direction * start, origin + direction * end);
            }
            return null;
        }
        if (text == global::Localization.StringTable.GetString102())
        {
            if (uMin.HasValue && uMax.HasValue)
            {
                double start = uMin.GetValueOrDefault();
                double end = uMax.GetValueOrDefault();
                global::Rhino.Geometry.Plane plane = ResolveAxisPlacement(f, f.Follow(d.Arg(0)));
                double radius = Arg(d.Arg(1));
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

    private static global::Rhino.Geometry.Curve BuildTrimmedCurve(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity trimmed, double tol)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcEntity ifcEntity = f.Follow(trimmed.Arg(0));
        if (object.Equals(ifcEntity, null))
        {
            return null;
        }
        bool keepOrder = Bool(trimmed.Arg(3));
        if (ifcEntity.Type == global::Localization.StringTable.GetString101())
        {
            (global::Rhino.Geometry.Point3d origin, global::Rhino.Geometry.Vector3d direction) = LineOriginAndDirection(f, ifcEntity);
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
        if (ifcEntity.Type == global::Localization.StringTable.GetString102())
        {
            global::Rhino.Geometry.Plane plane = ResolveAxisPlacement(f, f.Follow(ifcEntity.Arg(0)));
            double radius = Arg(ifcEntity.Arg(1));
            if (radius <= 0.0)
            {
                return null;
            }
            if (TryAngleArg(f, trimmed.Arg(1), plane, radius, out var t) && TryAngleArg(f, trimmed.Arg(2), plane, radius, out var t2))
            {
                if (global::System.Math.Abs(t2 - t) < 1E-09)
                {
                    return null;
                }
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
        return BuildDirectrix(f, ifcEntity, tol, null, null);
    }

    private static global::Rhino.Geometry.Curve BuildCompositeDirectrix(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity cc, double tol)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = cc.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return null;
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve>();
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in ifcArg.Items)
        {
            global::Valdelio.Core.Connectors.Ifc.IfcEntity segment = f.Follow(item);
            global::Rhino.Geometry.Curve curve = BuildDirectrix(f, f.Follow(segment?.Arg(2)), tol, null, null);
            if (!object.Equals(curve, null))
            {
                list.Add(curve);
            }
        }
        if (list.Count == 0)
        {
            return null;
        }
        if (list.Count == 1)
        {
            return list[0];
        }
        global::Rhino.Geometry.Curve[] array = global::Rhino.Geometry.Curve.JoinCurves(list, global::System.Math.Max(tol, 0.0001));
        if (array == null || array.Length == 0)
        {
            return list[0];
        }
        return array[0];
    }

    private static (global::Rhino.Geometry.Point3d, global::Rhino.Geometry.Vector3d) LineOriginAndDirection(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity line)
    {
        global::Rhino.Geometry.Point3d origin = Point3(f.Follow(line.Arg(0)));
        global::Valdelio.Core.Connectors.Ifc.IfcEntity vector = f.Follow(line.Arg(1));
        global::Rhino.Geometry.Vector3d direction = Dir3(f, f.Follow(vector?.Arg(0)), global::Rhino.Geometry.Vector3d.XAxis);
        double magnitude = !object.Equals(vector, null) ? Arg(vector.Arg(1)) : 1.0;
        if (magnitude == 0.0)
        {
            magnitude = 1.0;
        }
        return (origin, direction * magnitude);
    }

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
            global::Rhino.Geometry.Point3d point3d = Point3(f.Follow(item));
            basis.ClosestParameter(point3d, out var s, out var t2);
            t = global::System.Math.Atan2(t2, s);
            return true;
        }
        return false;
    }

    private static global::Rhino.Geometry.Curve BuildProfileCurve(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity en, global::Rhino.Geometry.Plane pl, double tol)
    {
        if (object.Equals(en, null))
        {
            return null;
        }
        string type = en.Type;
        if (type == global::Localization.StringTable.GetString103())
        {
            return BuildIndexedPolyCurve(f, en, pl, tol);
        }
        if (type == global::Localization.StringTable.GetString99())
        {
            return BuildCompositeCurve(f, en, pl, tol);
        }
        if (type == global::Localization.StringTable.GetString98())
        {
            return BuildTrimmedArc(f, en, pl);
        }
        if (type != global::Localization.StringTable.GetString100())
        {
            return null;
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>();
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = en.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return null;
        }
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item2 in ifcArg.Items)
        {
            global::Rhino.Geometry.Point2d point2 = Location2(f.Follow(item2));
            list.Add(pl.PointAt(point2.X, point2.Y));
        }
        return BuildPolylineCurve(list);
    }

    private static global::Rhino.Geometry.Curve BuildIndexedPolyCurve(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity poly, global::Rhino.Geometry.Plane acc, double tol)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = f.Follow(poly.Arg(0))?.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return null;
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d>(ifcArg.Items.Count);
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item2 in ifcArg.Items)
        {
            double num = ((item2.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List && item2.Items.Count > 0) ? item2.Items[0].AsNumber.GetValueOrDefault() : 0.0);
            double num2 = ((item2.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List && item2.Items.Count > 1) ? item2.Items[1].AsNumber.GetValueOrDefault() : 0.0);
            list.Add(acc.PointAt(num, num2));
        }
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg2 = poly.Arg(1);
        if (object.Equals(ifcArg2, null) || ifcArg2.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List || ifcArg2.Items.Count == 0)
        {
            return BuildPolylineCurve(list);
        }
        global::Rhino.Geometry.PolyCurve polyCurve = new global::Rhino.Geometry.PolyCurve();
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in ifcArg2.Items)
        {
            global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg3 = (item.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List) ? item : null;
            if (object.Equals(ifcArg3, null) || ifcArg3.Items.Count < 2)
            {
                continue;
            }
            if (ifcArg3.Items.Count == 3 && IsArcSegment(item))
            {
                global::Rhino.Geometry.Point3d p = SegmentVertex(list, ifcArg3.Items[0]);
                global::Rhino.Geometry.Point3d p2 = SegmentVertex(list, ifcArg3.Items[1]);
                global::Rhino.Geometry.Point3d p3 = SegmentVertex(list, ifcArg3.Items[2]);
                global::Rhino.Geometry.Arc arc = new global::Rhino.Geometry.Arc(p, p2, p3);
                if (arc.IsValid)
                {
                    polyCurve.Append(new global::Rhino.Geometry.ArcCurve(arc));
                }
                else
                {
                    polyCurve.Append(new global::Rhino.Geometry.LineCurve(p, p3));
                }
            }
            else
            {
                for (int i = 0; i + 1 < ifcArg3.Items.Count; i++)
                {
                    polyCurve.Append(new global::Rhino.Geometry.LineCurve(SegmentVertex(list, ifcArg3.Items[i]), SegmentVertex(list, ifcArg3.Items[i + 1])));
                }
            }
        }
        if (polyCurve.SegmentCount == 0)
        {
            return BuildPolylineCurve(list);
        }
        if (!polyCurve.IsClosed)
        {
            polyCurve.Append(new global::Rhino.Geometry.LineCurve(polyCurve.PointAtEnd, polyCurve.PointAtStart));
        }
        return polyCurve;
    }

    private static bool IsArcSegment(global::Valdelio.Core.Connectors.Ifc.IfcArg segment)
    {
        if (segment.Kind == global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return segment.Items.Count == 3;
        }
        return false;
    }

    private static global::Rhino.Geometry.Point3d SegmentVertex(global::System.Collections.Generic.List<global::Rhino.Geometry.Point3d> verts, global::Valdelio.Core.Connectors.Ifc.IfcArg a)
    {
        int num = (int)a.AsNumber.GetValueOrDefault() - 1;
        if (num >= 0 && num < verts.Count)
        {
            return verts[num];
        }
        return global::Rhino.Geometry.Point3d.Origin;
    }

    private static global::Rhino.Geometry.Curve BuildCompositeCurve(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity cc, global::Rhino.Geometry.Plane acc, double tol)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = cc.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return null;
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Curve> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Curve>();
        foreach (global::Valdelio.Core.Connectors.Ifc.IfcArg item in ifcArg.Items)
        {
            global::Valdelio.Core.Connectors.Ifc.IfcEntity ifcEntity = f.Follow(item);
            global::Valdelio.Core.Connectors.Ifc.IfcEntity ifcEntity2 = f.Follow(ifcEntity?.Arg(2));
            global::Rhino.Geometry.Curve curve = BuildProfileCurve(f, ifcEntity2, acc, tol);
            if (!object.Equals(curve, null))
            {
                list.Add(curve);
            }
        }
        if (list.Count == 0)
        {
            return null;
        }
        global::Rhino.Geometry.Curve[] array = global::Rhino.Geometry.Curve.JoinCurves(list, tol);
        if (array == null || array.Length == 0)
        {
            return list[0];
        }
        return array[0];
    }

    private static global::Rhino.Geometry.Curve BuildTrimmedArc(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity trimmed, global::Rhino.Geometry.Plane parent)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcEntity ifcEntity = f.Follow(trimmed.Arg(0));
        if (object.Equals(ifcEntity, null))
        {
            return null;
        }
        if (ifcEntity.Type == global::Localization.StringTable.GetString102())
        {
            global::Rhino.Geometry.Plane placementPlane = ResolvePlane(f, parent, f.Follow(ifcEntity.Arg(0)));
            double num = Arg(ifcEntity.Arg(1));
            if (TryAngle2(f, trimmed.Arg(1), placementPlane, num, out var t) && TryAngle2(f, trimmed.Arg(2), placementPlane, num, out var t2))
            {
                bool flag = Bool(trimmed.Arg(3));
                double a0 = flag ? t : t2;
                double a1 = flag ? t2 : t;
                if (a1 < a0)
                {
                    a1 += 2.0 * global::System.Math.PI;
                }
                global::Rhino.Geometry.Arc arc2 = new global::Rhino.Geometry.Arc(new global::Rhino.Geometry.Circle(placementPlane, num), new global::Rhino.Geometry.Interval(a0, a1));
                if (arc2.IsValid)
                {
                    return new global::Rhino.Geometry.ArcCurve(arc2);
                }
            }
        }
        return null;
    }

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
            global::Rhino.Geometry.Point2d point2 = Location2(f.Follow(item));
            global::Rhino.Geometry.Point3d point3d = basis.PointAt(point2.X, point2.Y);
            basis.ClosestParameter(point3d, out var s, out var t2);
            t = global::System.Math.Atan2(t2, s);
            return true;
        }
        return false;
    }

    private static global::Rhino.Geometry.Brep BuildBooleanResult(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity brep, double tol)
    {
        string text = brep.Arg(0)?.AsText ?? global::Localization.StringTable.GetString104();
        global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
        CollectBreps(f, f.Follow(brep.Arg(1)), global::Rhino.Geometry.Transform.Identity, list, tol, 0);
        global::Rhino.Geometry.Brep brep2 = JoinBreps(list);
        if (object.Equals(brep2, null))
        {
            return null;
        }
        FlipIfInverted(brep2);
        global::Valdelio.Core.Connectors.Ifc.IfcEntity ifcEntity = f.Follow(brep.Arg(2));
        if (text.IndexOf(global::Localization.StringTable.GetString105(), global::System.StringComparison.OrdinalIgnoreCase) < 0 && text.IndexOf(global::Localization.StringTable.GetString106(), global::System.StringComparison.OrdinalIgnoreCase) < 0 && !object.Equals(ifcEntity, null) && IsHalfSpace(ifcEntity.Type))
        {
            return TrimHalfSpace(f, ifcEntity, brep2, tol);
        }
        global::Rhino.Geometry.Brep brep3 = BuildHalfSpace(f, ifcEntity, brep2.GetBoundingBox(accurate: true), tol);
        if (object.Equals(brep3, null))
        {
            return brep2;
        }
        FlipIfInverted(brep3);
        global::Rhino.Geometry.Brep[] array;
        if (text.IndexOf(global::Localization.StringTable.GetString105(), global::System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            array = global::Rhino.Geometry.Brep.CreateBooleanUnion(new global::Rhino.Geometry.Brep[2] { brep2, brep3 }, tol);
        }
        else if (text.IndexOf(global::Localization.StringTable.GetString106(), global::System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            array = global::Rhino.Geometry.Brep.CreateBooleanIntersection(brep2, brep3, tol);
        }
        else
        {
            array = global::Rhino.Geometry.Brep.CreateBooleanDifference(brep2, brep3, tol);
        }
        return JoinBreps((array != null && array.Length != 0) ? new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>(array) : null) ?? brep2;
    }

    private static void FlipIfInverted(global::Rhino.Geometry.Brep b)
    {
        if (!object.Equals(b, null) && b.IsSolid && b.SolidOrientation == global::Rhino.Geometry.BrepSolidOrientation.Inward)
        {
            b.Flip();
        }
    }

    private static bool IsHalfSpace(string type)
    {
        return type == global::Localization.StringTable.GetString107() || type == global::Localization.StringTable.GetString108() || type == global::Localization.StringTable.GetString109();
    }

    private static global::Rhino.Geometry.Brep TrimHalfSpace(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity hs, global::Rhino.Geometry.Brep body, double tol)
    {
        FlipIfInverted(body);
        global::Rhino.Geometry.Plane pl = ResolveAxisPlacement(f, f.Follow(f.Follow(hs.Arg(0))?.Arg(0)));
        if (!Bool(hs.Arg(1)))
        {
            pl.Flip();
        }
        global::Rhino.Geometry.Brep[] array = body.Trim(pl, tol);
        if (array == null || array.Length == 0)
        {
            return body;
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>(array.Length);
        foreach (global::Rhino.Geometry.Brep brep in array)
        {
            list.Add(brep.CapPlanarHoles(tol) ?? brep);
        }
        return JoinBreps(list) ?? body;
    }

    private static global::Rhino.Geometry.Brep BuildHalfSpace(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity d, global::Rhino.Geometry.BoundingBox bb, double tol)
    {
        if (object.Equals(d, null))
        {
            return null;
        }
        string type = d.Type;
        if (type == global::Localization.StringTable.GetString107() || type == global::Localization.StringTable.GetString108() || type == global::Localization.StringTable.GetString109())
        {
            return HalfSpace(f, d, bb);
        }
        global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> list = new global::System.Collections.Generic.List<global::Rhino.Geometry.Brep>();
        CollectBreps(f, d, global::Rhino.Geometry.Transform.Identity, list, tol, 0);
        return JoinBreps(list);
    }

    private static global::Rhino.Geometry.Brep HalfSpace(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity hs, global::Rhino.Geometry.BoundingBox bb)
    {
        global::Rhino.Geometry.Plane plane = ResolveAxisPlacement(f, f.Follow(f.Follow(hs.Arg(0))?.Arg(0)));
        bool flag = !Bool(hs.Arg(1));
        global::Rhino.Geometry.Point3d point3d = (bb.IsValid ? bb.Center : global::Rhino.Geometry.Point3d.Origin);
        double num = ((bb.IsValid ? bb.Diagonal.Length : 1.0) + plane.Origin.DistanceTo(point3d) + 1.0) * 2.0;
        global::Rhino.Geometry.Interval zInterval = (flag ? new global::Rhino.Geometry.Interval(0.0 - num, 0.0) : new global::Rhino.Geometry.Interval(0.0, num));
        return new global::Rhino.Geometry.Box(plane, new global::Rhino.Geometry.Interval(0.0 - num, num), new global::Rhino.Geometry.Interval(0.0 - num, num), zInterval).ToBrep();
    }

    private static global::Rhino.Geometry.Brep JoinBreps(global::System.Collections.Generic.List<global::Rhino.Geometry.Brep> b)
    {
        if (b == null)
        {
            return null;
        }
        global::Rhino.Geometry.Brep brep = new global::Rhino.Geometry.Brep();
        foreach (global::Rhino.Geometry.Brep item in b)
        {
            if (object.Equals(item, null))
            {
                continue;
            }
            brep.Append(item);
        }
        if (brep.Faces.Count <= 0)
        {
            return null;
        }
        return brep;
    }

    private static global::Rhino.Geometry.Plane ResolveAxisPlacement(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity pos)
    {
        if (object.Equals(pos, null))
        {
            return global::Rhino.Geometry.Plane.WorldXY;
        }
        global::Rhino.Geometry.Point3d point3d = Point3(f.Follow(pos.Arg(0)));
        global::Rhino.Geometry.Vector3d vector3d = Dir3(f, f.Follow(pos.Arg(1)), global::Rhino.Geometry.Vector3d.ZAxis);
        global::Rhino.Geometry.Vector3d vector3d2 = Dir3(f, f.Follow(pos.Arg(2)), global::Rhino.Geometry.Vector3d.XAxis);
        vector3d2 -= vector3d * (vector3d2 * vector3d);
        if (!vector3d2.Unitize())
        {
            vector3d2 = Perp(vector3d);
        }
        global::Rhino.Geometry.Vector3d axis = global::Rhino.Geometry.Vector3d.CrossProduct(vector3d, vector3d2);
        return new global::Rhino.Geometry.Plane(point3d, vector3d2, axis);
    }

    private static global::Rhino.Geometry.Transform AxisPlacementTransform(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity pos)
    {
        return global::Rhino.Geometry.Transform.PlaneToPlane(global::Rhino.Geometry.Plane.WorldXY, ResolveAxisPlacement(f, pos));
    }

    private static global::Rhino.Geometry.Transform AxisScaledPlacementTransform(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity pos)
    {
        if (object.Equals(pos, null))
        {
            return global::Rhino.Geometry.Transform.Identity;
        }
        global::Rhino.Geometry.Point3d point3d = Point3(f.Follow(pos.Arg(2)));
        global::Rhino.Geometry.Vector3d vector3d = Dir3(f, f.Follow(pos.Arg(0)), global::Rhino.Geometry.Vector3d.XAxis);
        global::Rhino.Geometry.Vector3d vector3d2 = Dir3(f, f.Follow(pos.Arg(4)), global::Rhino.Geometry.Vector3d.ZAxis);
        vector3d -= vector3d2 * (vector3d * vector3d2);
        if (!vector3d.Unitize())
        {
            vector3d = Perp(vector3d2);
        }
        global::Rhino.Geometry.Vector3d vector3d3 = global::Rhino.Geometry.Vector3d.CrossProduct(vector3d2, vector3d);
        double valueOrDefault = (pos.Arg(3)?.AsNumber).GetValueOrDefault(1.0);
        global::Rhino.Geometry.Transform transform = global::Rhino.Geometry.Transform.PlaneToPlane(global::Rhino.Geometry.Plane.WorldXY, new global::Rhino.Geometry.Plane(point3d, vector3d, vector3d3));
        if (!(global::System.Math.Abs(valueOrDefault - 1.0) > 1E-12))
        {
            return transform;
        }
        return transform * global::Rhino.Geometry.Transform.Scale(global::Rhino.Geometry.Point3d.Origin, valueOrDefault);
    }

    private static global::Rhino.Geometry.Transform PlacementTransform(global::Valdelio.Core.Connectors.Ifc.IfcPlacement p)
    {
        global::Rhino.Geometry.Transform identity = global::Rhino.Geometry.Transform.Identity;
        identity.M00 = p.X.X;
        identity.M10 = p.X.Y;
        identity.M20 = p.X.Z;
        identity.M01 = p.Y.X;
        identity.M11 = p.Y.Y;
        identity.M21 = p.Y.Z;
        identity.M02 = p.Z.X;
        identity.M12 = p.Z.Y;
        identity.M22 = p.Z.Z;
        identity.M03 = p.Origin.X;
        identity.M13 = p.Origin.Y;
        identity.M23 = p.Origin.Z;
        return identity;
    }

    private static double Arg(global::Valdelio.Core.Connectors.Ifc.IfcArg a, double def = 0.0)
    {
        return (a?.AsNumber).GetValueOrDefault(def);
    }

    private static bool Bool(global::Valdelio.Core.Connectors.Ifc.IfcArg a)
    {
        if (!string.Equals(a?.AsText, global::Localization.StringTable.GetString110(), global::System.StringComparison.OrdinalIgnoreCase))
        {
            return string.Equals(a?.AsText, global::Localization.StringTable.GetString111(), global::System.StringComparison.OrdinalIgnoreCase);
        }
        return true;
    }

    private static global::Rhino.Geometry.Point3d Point3(global::Valdelio.Core.Connectors.Ifc.IfcEntity e)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = e?.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return global::Rhino.Geometry.Point3d.Origin;
        }
        return new global::Rhino.Geometry.Point3d(((ifcArg.Items.Count > 0) ? ifcArg.Items[0].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 1) ? ifcArg.Items[1].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 2) ? ifcArg.Items[2].AsNumber : null) ?? 0.0);
    }

    private static global::Rhino.Geometry.Point2d Location2(global::Valdelio.Core.Connectors.Ifc.IfcEntity e)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = e?.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return global::Rhino.Geometry.Point2d.Origin;
        }
        return new global::Rhino.Geometry.Point2d(((ifcArg.Items.Count > 0) ? ifcArg.Items[0].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 1) ? ifcArg.Items[1].AsNumber : null) ?? 0.0);
    }

    private static global::Rhino.Geometry.Vector3d Dir3(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, global::Rhino.Geometry.Vector3d d)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = e?.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return d;
        }
        global::Rhino.Geometry.Vector3d result = new global::Rhino.Geometry.Vector3d(((ifcArg.Items.Count > 0) ? ifcArg.Items[0].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 1) ? ifcArg.Items[1].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 2) ? ifcArg.Items[2].AsNumber : null) ?? 0.0);
        if (!result.IsZero)
        {
            return result;
        }
        return d;
    }

    private static global::Rhino.Geometry.Vector3d Dir2(global::Valdelio.Core.Connectors.Ifc.IfcFile f, global::Valdelio.Core.Connectors.Ifc.IfcEntity e, global::Rhino.Geometry.Vector3d d)
    {
        global::Valdelio.Core.Connectors.Ifc.IfcArg ifcArg = e?.Arg(0);
        if (object.Equals(ifcArg, null) || ifcArg.Kind != global::Valdelio.Core.Connectors.Ifc.IfcArg.K.List)
        {
            return d;
        }
        global::Rhino.Geometry.Vector3d result = new global::Rhino.Geometry.Vector3d(((ifcArg.Items.Count > 0) ? ifcArg.Items[0].AsNumber : null) ?? 0.0, ((ifcArg.Items.Count > 1) ? ifcArg.Items[1].AsNumber : null) ?? 0.0, 0.0);
        if (!result.IsZero)
        {
            return result;
        }
        return d;
    }

    private static global::Rhino.Geometry.Vector3d Perp(global::Rhino.Geometry.Vector3d v)
    {
        global::Rhino.Geometry.Vector3d vector3d = ((System.Math.Abs(v.X) < 0.9) ? global::Rhino.Geometry.Vector3d.XAxis : global::Rhino.Geometry.Vector3d.YAxis);
        global::Rhino.Geometry.Vector3d result = global::Rhino.Geometry.Vector3d.CrossProduct(v, vector3d);
        result.Unitize();
        return result;
    }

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
