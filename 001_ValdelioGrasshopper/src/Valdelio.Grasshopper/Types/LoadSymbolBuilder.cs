using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Types;

// A load graphic made from a direction and a magnitude alone: a force
// becomes an arrow with one head, a moment an arrow with two heads,
// drawn on from the force's tip.
public static class LoadSymbolBuilder
{
    public static List<Brep> Build(Point3d node, Vector3d force, Vector3d moment, double scale, double width)
    {
        var result = new List<Brep>();
        // A non-positive scale or width yields an empty list rather than degenerate solids.
        if (scale <= 0 || width <= 0)
            return result;

        // With no force above 1e-9 the moment arrow starts at the node itself; otherwise it starts
        // where the force arrow ends.
        var tip = node;
        if (force.Length > 1e-9)
        {
            var pushed = force;
            pushed.Unitize();
            var length = force.Length * scale;
            var arrow = BuildArrow(node, pushed, length, width, 1);
            if (arrow != null)
                result.Add(arrow);
            // Moved even if the force arrow failed to build, so the moment still starts where the
            // force would end.
            tip = node + pushed * length;
        }
        if (moment.Length > 1e-9)
        {
            var turned = moment;
            turned.Unitize();
            var arrow = BuildArrow(tip, turned, moment.Length * scale, width, 2);
            if (arrow != null)
                result.Add(arrow);
        }
        return result;
    }

    // A shaft from the origin along the direction, with the given number of
    // cone heads stacked back from its tip, joined into one brep where the
    // union allows it.
    static Brep BuildArrow(Point3d origin, Vector3d direction, double length, double width, int heads)
    {
        if (length <= 1e-9 || width <= 1e-9 || !direction.Unitize())
            return null;

        var shaftRadius = width * 0.4;
        // Capped at the arrow length, e.g. width 1 and length 1.5 give a 1.5 head rather than 2.5;
        // the spacing of half a head makes the two heads of a moment overlap.
        var headLength = Math.Min(width * 2.5, length);
        var headSpacing = headLength * 0.5;
        var parts = new List<Brep>();
        var tip = origin + direction * length;

        var shaft = new Cylinder(new Circle(new Plane(origin, direction), shaftRadius), length).ToBrep(true, true);
        if (shaft != null)
            parts.Add(shaft);

        for (var i = 0; i < heads; i++)
        {
            // The cone's apex sits on the plane origin and it opens back along the shaft, so head
            // i has its point at the tip moved back i half-head lengths.
            var head = new Cone(new Plane(tip - direction * (headSpacing * i), -direction), headLength, width).ToBrep(true);
            if (head != null)
                parts.Add(head);
        }

        if (parts.Count == 0)
            return null;

        var tolerance = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;
        var union = Brep.CreateBooleanUnion(parts, tolerance);
        // A union that fails or falls into several pieces is replaced by a plain merge, and if
        // that fails by the first part alone.
        if (union != null && union.Length == 1)
            return union[0];
        return Brep.MergeBreps(parts, tolerance) ?? parts[0];
    }
}
