/*
 * Turns a beam's point list and cross-section into one displayable Brep. TryBuild drops repeated
 * points and converts the section into planar profile curves in the XY plane. It offsets them for
 * the justification, scales them from millimetres to model units, and maps them onto a plane that
 * OrientPlane builds at each segment end. Each segment's start profiles are extruded along the
 * segment, with a sweep as fallback and optional planar caps, and all pieces are then joined and
 * merged. Tolerance and units come from RhinoDoc.ActiveDoc, with fixed defaults when no document
 * is open.
 */
using Rhino;
using Rhino.Geometry;
using Valdelio.Core.Geometry;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.RhinoShared;

/// <summary>
/// Builds the visual cross-section volume of a beam: the section profile extruded along each
/// segment of the member, oriented by the assignment's orientation vector, roll angle,
/// justification and offset.
/// </summary>
public static class BeamExtruder
{
    /// <summary>
    /// Attempts to build the extruded section volume for a beam (one or more segments). The
    /// pieces are joined; when more than one remains they are merged into a single Brep.
    /// </summary>
    /// <param name="ca">Beam points, orientation, roll angle, offset and justification.</param>
    /// <param name="section">The cross-section shape to extrude.</param>
    /// <param name="capEnds">Whether to add planar caps at each segment's ends.</param>
    /// <param name="brep">The resulting beam-volume Brep, or <c>null</c> when it cannot be built.</param>
    public static bool TryBuild(CurveAssignment ca, CrossSection section, bool capEnds, out Brep? brep)
    {
        brep = null;
        if (ca?.Points == null || ca.Points.Count < 2 || section == null)
        {
            return false;
        }

        // ToPoints drops consecutive coincident points, so an input of two identical points can
        // leave fewer than two, which is why the count is checked again.
        var points = ToPoints(ca.Points);
        if (points.Count < 2)
        {
            return false;
        }

        // A section type with no case in ToCurves yields an empty list and makes the build fail.
        var profile = ToCurves(section);
        if (profile.Count == 0)
        {
            return false;
        }

        var doc = RhinoDoc.ActiveDoc;
        // Without an active document the tolerance is 1e-3 and the scale is 1.0, so profile
        // dimensions are used as given.
        double tol = doc?.ModelAbsoluteTolerance ?? 1e-3;
        // Section dimensions are taken as millimetres; for a model in metres this gives 0.001, so
        // a 200 mm flange becomes 0.2.
        double scale = doc != null ? RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem) : 1.0;

        // Shift the profile so its reference point sits where the justification asks.
        BoundingBox bbox = profile[0].GetBoundingBox(true);
        // The union of every profile's box, outer and inner loops and composite parts alike, makes
        // justification use the section's overall extent.
        for (int i = 1; i < profile.Count; i++)
        {
            bbox.Union(profile[i].GetBoundingBox(true));
        }
        Vector3d justificationShift = JustificationShift(bbox, ca.Justification);

        // Transforms apply right to left: the justification shift happens first in section units,
        // then the mm-to-model scale, then the mapping from WorldXY onto the member plane.
        Transform ToWorld(Plane plane) =>
            Transform.PlaneToPlane(Plane.WorldXY, plane) * Transform.Scale(Point3d.Origin, scale) * Transform.Translation(justificationShift);

        var breps = new List<Brep>();
        // Each segment is built on its own from planes at its two ends, so a polyline beam becomes
        // one run of pieces per segment.
        for (int k = 0; k < points.Count - 1; k++)
        {
            Point3d a = points[k];
            Point3d b = points[k + 1];
            Vector3d axis = b - a;

            // The line is used only by the sweep fallback in ExtrudeSegment.
            var line = new LineCurve(a, b);

            // Extrude along the full segment vector.
            Vector3d extrusion = b - a;

            // Both end planes share the same axis and orientation, so the end profiles equal the
            // start profiles moved by the segment vector.
            var startProfiles = TransformProfiles(profile, ToWorld(OrientPlane(a, axis, ca)));

            foreach (var curve in startProfiles)
            {
                // Outer and inner loops are extruded separately, giving open surfaces for each
                // wall.
                ExtrudeSegment(curve, extrusion, line, tol, breps);
            }

            if (capEnds)
            {
                var endProfiles = TransformProfiles(profile, ToWorld(OrientPlane(b, axis, ca)));

                // All loops are passed together so that nested inner loops of hollow sections can
                // become holes in the cap face.
                var caps1 = Brep.CreatePlanarBreps(startProfiles, tol);
                var caps2 = Brep.CreatePlanarBreps(endProfiles, tol);
                if (caps1 != null) breps.AddRange(caps1);
                if (caps2 != null) breps.AddRange(caps2);
            }
        }

        // Reached when every extrusion and sweep failed and no caps were built.
        if (breps.Count == 0)
        {
            return false;
        }

        // Join the pieces; merge whatever remains into one Brep.
        Brep[] joined = Brep.JoinBreps(breps.ToArray(), tol);
        // When joining returns null or nothing, the unjoined pieces are used instead.
        Brep[] result = joined is { Length: > 0 } ? joined : breps.ToArray();
        // A single piece is returned as is; when merging returns null, only the first piece is
        // kept.
        brep = result.Length == 1 ? result[0] : Brep.MergeBreps(result, tol) ?? result[0];
        return brep != null;
    }

    /// <summary>
    /// Appends the surface for one profile loop to the shared list; when both the extrusion and the
    /// sweep fail, nothing is added.
    /// </summary>
    private static void ExtrudeSegment(Curve profile, Vector3d extrusion, LineCurve line, double tol, List<Brep> breps)
    {
        var surface = Surface.CreateExtrusion(profile, extrusion);
        Brep? brep = surface?.ToBrep();
        // An invalid extrusion is treated as a failure and falls through to the sweep.
        if (brep != null && brep.IsValid)
        {
            breps.Add(brep);
            return;
        }

        // Fallback when the extrusion fails: sweep along the segment line.
        var swept = Brep.CreateFromSweep(line, profile, closed: false, tol);
        if (swept != null)
        {
            breps.AddRange(swept);
        }
    }

    /// <summary>
    /// Converts to Rhino points, skipping any point within 1e-9 of the last kept one:
    /// (0,0,0),(0,0,0),(5,0,0) gives two points, while non-adjacent repeats stay.
    /// </summary>
    private static List<Point3d> ToPoints(IReadOnlyList<Vector3> points)
    {
        var result = new List<Point3d>(points.Count);
        foreach (var p in points)
        {
            var pt = new Point3d(p.X, p.Y, p.Z);
            if (result.Count == 0 || result[^1].DistanceTo(pt) > 1e-9)
            {
                result.Add(pt);
            }
        }
        return result;
    }

    /// <summary>
    /// Builds a frame whose normal is the member axis and whose Y axis is the orientation vector
    /// projected perpendicular to it, so profile Y points "up".
    /// </summary>
    private static Plane OrientPlane(Point3d origin, Vector3d axis, CurveAssignment ca)
    {
        Vector3d ax = axis;
        // A zero-length axis falls back to world Z.
        if (!ax.Unitize())
        {
            ax = Vector3d.ZAxis;
        }

        Vector3d refUp = new Vector3d(ca.Orientation.X, ca.Orientation.Y, ca.Orientation.Z);
        // A zero orientation vector falls back to world Z.
        if (!refUp.Unitize())
        {
            refUp = Vector3d.ZAxis;
        }

        // Component of reference up perpendicular to the member axis.
        Vector3d by = refUp - refUp * ax * ax;
        // Projection fails when the orientation is parallel to the axis; for a vertical member
        // with Z up, the fallback gives Z×X = Y.
        if (!by.Unitize())
        {
            by = Vector3d.CrossProduct(ax, Vector3d.XAxis);
            // For an axis along world X, the X cross product is zero, so Y is used, which gives
            // ±Z.
            if (!by.Unitize())
            {
                by = Vector3d.CrossProduct(ax, Vector3d.YAxis);
            }
            by.Unitize();
        }

        // by×ax completes a right-handed frame whose normal (bx×by) is ax again.
        Vector3d bx = Vector3d.CrossProduct(by, ax);
        bx.Unitize();

        var plane = new Plane(origin, bx, by);

        // The roll turns the whole frame about the axis before the offset, so the offset follows
        // the rolled axes.
        if (Math.Abs(ca.RotationDegrees) > 1e-9)
        {
            // Roll about the member axis.
            plane.Rotate(RhinoMath.ToRadians(ca.RotationDegrees), ax, origin);
        }

        // The offset is added in the plane's X and Y directions without the millimetre scale.
        plane.Origin = plane.Origin + plane.XAxis * ca.Offset.X + plane.YAxis * ca.Offset.Y;
        return plane;
    }

    /// <summary>
    /// Returns the translation that moves the justification's reference point of a box centred on
    /// the origin onto the origin. For a 200×400 box, TopLeft gives dx=-100 and dy=200, so the
    /// result is (100,-200). Values without a case leave the shift at zero.
    /// </summary>
    private static Vector3d JustificationShift(BoundingBox bbox, BeamJustification justification)
    {
        double halfX = (bbox.Max.X - bbox.Min.X) * 0.5;
        double halfY = (bbox.Max.Y - bbox.Min.Y) * 0.5;
        double dx = 0.0;
        double dy = 0.0;

        switch (justification)
        {
            case BeamJustification.TopLeft:
                dx = -halfX;
                dy = halfY;
                break;

            case BeamJustification.TopCenter:
                dy = halfY;
                break;

            case BeamJustification.TopRight:
                dx = halfX;
                dy = halfY;
                break;

            case BeamJustification.MiddleLeft:
                dx = -halfX;
                break;

            case BeamJustification.MiddleRight:
                dx = halfX;
                break;

            case BeamJustification.BottomLeft:
                dx = -halfX;
                dy = -halfY;
                break;

            case BeamJustification.BottomCenter:
                dy = -halfY;
                break;

            case BeamJustification.BottomRight:
                dx = halfX;
                dy = -halfY;
                break;
        }

        // Negating moves the chosen reference point onto the member line instead of away from it.
        return new Vector3d(-dx, -dy, 0.0);
    }

    /// <summary>
    /// Copies each curve so the shared profile list stays untransformed for later segments and end
    /// caps.
    /// </summary>
    private static List<Curve> TransformProfiles(IReadOnlyList<Curve> profile, Rhino.Geometry.Transform transform)
    {
        var result = new List<Curve>(profile.Count);
        foreach (var curve in profile)
        {
            var transformed = curve.DuplicateCurve();
            transformed.Transform(transform);
            result.Add(transformed);
        }
        return result;
    }

    /// <summary>
    /// Builds the profile loops in local XY, with section Y mapped to profile X and section Z to
    /// profile Y.
    /// </summary>
    private static List<Curve> ToCurves(CrossSection section)
    {
        var result = new List<Curve>();

        switch (section)
        {
            case CompositeSection composite:
                foreach (var part in composite.Parts)
                {
                    // Each part is rotated about the origin and then moved by its offsets; the
                    // recursive call returns fresh curves, so transforming them in place is
                    // harmless. Nested composites recurse again.
                    var placement = Rhino.Geometry.Transform.Translation(new Rhino.Geometry.Vector3d(part.OffsetY, part.OffsetZ, 0.0)) * Rhino.Geometry.Transform.Rotation(RhinoMath.ToRadians(part.RotationDegrees), Rhino.Geometry.Vector3d.ZAxis, Point3d.Origin);
                    foreach (var curve in ToCurves(part.Section))
                    {
                        curve.Transform(placement);
                        result.Add(curve);
                    }
                }
                break;

            case SolidRectangleSection rectangle:
                result.Add(Rectangle(rectangle.Width, rectangle.Height));
                break;

            // For 100×200 with web 5 and flange 10, the inner loop is 90×180.
            case HollowRectangleSection tube:
                result.Add(Rectangle(tube.Width, tube.Height));
                result.Add(Rectangle(tube.Width - 2.0 * tube.WebThickness, tube.Height - 2.0 * tube.FlangeThickness));
                break;

            case ISection i:
                result.Add(I(i.Height, i.TopWidth, i.BottomWidth, i.WebThickness, i.TopFlangeThickness,
                             i.BottomFlangeThickness));
                break;

            case SolidCircleSection circle:
                result.Add(Circle(circle.Diameter));
                break;

            case HollowCircleSection tube:
                result.Add(Circle(tube.Diameter));
                // The inner loop's diameter is reduced by twice the wall thickness.
                result.Add(Circle(tube.Diameter - 2.0 * tube.Thickness));
                break;

            case AngleSection angle:
                result.Add(L(angle.LegY, angle.LegZ, angle.Thickness));
                break;

            case TSection t:
                result.Add(T(t.Height, t.Width, t.WebThickness, t.FlangeThickness));
                break;

            case ChannelSection c:
                result.Add(C(c.Height, c.Width, c.WebThickness, c.FlangeThickness));
                break;
        }

        return result;
    }

    /// <summary>
    /// A closed polyline centred on the origin; the first point is repeated to close it.
    /// </summary>
    private static Curve Rectangle(double w, double h)
    {
        double hw = w * 0.5;
        double hh = h * 0.5;
        return new Polyline(new[]
        {
            new Point3d(-hw, -hh, 0.0),
            new Point3d( hw, -hh, 0.0),
            new Point3d( hw,  hh, 0.0),
            new Point3d(-hw,  hh, 0.0),
            new Point3d(-hw, -hh, 0.0),
        }).ToPolylineCurve();
    }

    /// <summary>
    /// A full circle of radius d/2 on WorldXY.
    /// </summary>
    private static Curve Circle(double d)
    {
        return new Circle(Plane.WorldXY, d * 0.5).ToNurbsCurve();
    }

    /// <summary>
    /// Traced from the top-left corner with height along Y, so top and bottom flanges can differ in
    /// width; height 300 with a 12 mm top flange puts the flange underside at 138.
    /// </summary>
    private static Curve I(double height, double topWidth, double bottomWidth, double webThickness,
                           double topFlangeThickness, double bottomFlangeThickness)
    {
        double y0 = height * 0.5;
        double z0 = topWidth * 0.5;
        double z1 = bottomWidth * 0.5;
        double hw = webThickness * 0.5;
        double itop = y0 - topFlangeThickness;
        double ibot = -y0 + bottomFlangeThickness;
        return new Polyline(new[]
        {
            new Point3d(-z0, y0,  0.0),
            new Point3d(z0,  y0,  0.0),
            new Point3d(z0,  itop, 0.0),
            new Point3d(hw,  itop, 0.0),
            new Point3d(hw,  ibot, 0.0),
            new Point3d(z1,  ibot, 0.0),
            new Point3d(z1,  -y0,  0.0),
            new Point3d(-z1, -y0,  0.0),
            new Point3d(-z1, ibot, 0.0),
            new Point3d(-hw, ibot, 0.0),
            new Point3d(-hw, itop, 0.0),
            new Point3d(-z0, itop, 0.0),
            new Point3d(-z0, y0,  0.0),
        }).ToPolylineCurve();
    }

    /// <summary>
    /// The box is centred on the origin, the vertical leg runs up the left side and the horizontal
    /// leg along the bottom, with the heel at (-b,-a).
    /// </summary>
    private static Curve L(double legY, double legZ, double thickness)
    {
        double a = legY * 0.5;
        double b = legZ * 0.5;
        double t = thickness;
        return new Polyline(new[]
        {
            new Point3d(-b, a, 0.0),
            new Point3d(-b + t, a, 0.0),
            new Point3d(-b + t, -a + t, 0.0),
            new Point3d(b, -a + t, 0.0),
            new Point3d(b, -a, 0.0),
            new Point3d(-b, -a, 0.0),
            new Point3d(-b, a, 0.0),
        }).ToPolylineCurve();
    }

    /// <summary>
    /// The flange spans the top of the box, and the web, centred on X, runs down to -h.
    /// </summary>
    private static Curve T(double height, double width, double webThickness, double flangeThickness)
    {
        double h = height * 0.5;
        double w = width * 0.5;
        double tw = webThickness * 0.5;
        double inner = h - flangeThickness;
        return new Polyline(new[]
        {
            new Point3d(-w, h, 0.0),
            new Point3d(w,  h, 0.0),
            new Point3d(w,  inner, 0.0),
            new Point3d(tw, inner, 0.0),
            new Point3d(tw, -h, 0.0),
            new Point3d(-tw, -h, 0.0),
            new Point3d(-tw, inner, 0.0),
            new Point3d(-w, inner, 0.0),
            new Point3d(-w, h, 0.0),
        }).ToPolylineCurve();
    }

    /// <summary>
    /// The web lies on the left at -w and the flanges open toward +X.
    /// </summary>
    private static Curve C(double height, double width, double webThickness, double flangeThickness)
    {
        double h = height * 0.5;
        double w = width * 0.5;
        return new Polyline(new[]
        {
            new Point3d(-w, -h, 0.0),
            new Point3d(w,  -h, 0.0),
            new Point3d(w,  -h + flangeThickness, 0.0),
            new Point3d(-w + webThickness, -h + flangeThickness, 0.0),
            new Point3d(-w + webThickness,  h - flangeThickness, 0.0),
            new Point3d(w,  h - flangeThickness, 0.0),
            new Point3d(w,  h, 0.0),
            new Point3d(-w, h, 0.0),
            new Point3d(-w, -h, 0.0),
        }).ToPolylineCurve();
    }
}
