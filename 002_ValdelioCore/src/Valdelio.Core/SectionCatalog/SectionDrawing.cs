/*
 * Turns a catalog cross section into drawable geometry and a list of labelled dimensions for a
 * detail view. Build is the only way to get an instance: it records the designation and standard
 * name, then dispatches on the section's runtime type to one Apply overload. Each shape overload
 * builds polygon loops centred on the origin along with its dimension list. It hands the loops and
 * the overall width and height to the shared Apply, which sets Kind, Width, Height and Loops.
 * Circles skip loops and set Diameter and InnerDiameter instead, and unmatched or null sections
 * end with Kind None and empty geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Sections
{
    /// <summary>
    /// Builds the shape + auto-dimensions for a real <see cref="CrossSection"/>
    /// for the section detail view. Outline points are (horizontal, vertical).
    /// </summary>
    public sealed class SectionDrawing
    {
        public SectionShapeKind Kind { get; private set; }
        public string Designation { get; private set; } = Tr.Helpers.Na;
        public string StandardName { get; private set; } = Tr.Helpers.Na;
        public double Width { get; private set; }   // ASCII_Z
        public double Height { get; private set; }  // ASCII_Y
        public double Diameter { get; private set; }
        public double InnerDiameter { get; private set; }
        /// <summary>
        /// Holds the outer loop first, then any hole. It stays empty for circles and for Kind None.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<(double y, double z)>> Loops { get; private set; } = new List<IReadOnlyList<(double, double)>>();
        public IReadOnlyList<SectionDimension> Dimensions { get; private set; } = new List<SectionDimension>();

        /// <summary>False for generic outlines and for sections without a shape.</summary>
        public bool Dimensioned => Kind != SectionShapeKind.Outline && Kind != SectionShapeKind.None;

        /// <summary>True for circular sections.</summary>
        public bool IsCircular => Kind == SectionShapeKind.CircleHollow || Kind == SectionShapeKind.CircleSolid;

        /// <summary>
        /// Private so that instances come only from Build, which fills every property in one pass.
        /// </summary>
        private SectionDrawing() { }

        public static SectionDrawing Build(CrossSection? s)
        {
            // A null section still yields a drawing: both names fall back to Tr.Helpers.Na and the
            // switch reaches default.
            var d = new SectionDrawing { Designation = s?.Designation ?? Tr.Helpers.Na, StandardName = s?.StandardName ?? Tr.Helpers.Na };
            switch (s)
            {
                case ISection b: d.Apply(b); break;
                case HollowRectangleSection r: d.Apply(r); break;
                case SolidRectangleSection sr: d.Apply(sr); break;
                // Hollow circle has an inner hole → CircleHollow.
                case HollowCircleSection hc: d.Apply(hc.Diameter, hc.Diameter - 2 * hc.Thickness, hc.Thickness); break;
                // Solid circle: inner diameter 0 → CircleSolid.
                case SolidCircleSection sc: d.Apply(sc.Diameter, 0, 0); break;
                case AngleSection a: d.Apply(a); break;
                case TSection t: d.Apply(t); break;
                case ChannelSection c: d.Apply(c); break;
                // Other sections: only when there's a real enclosing outline.
                case GenericSection g when g.Outline.Count >= 3: d.Apply(g); break;
                // Also reached by a GenericSection with fewer than three outline points, so Loops
                // and Dimensions keep their empty defaults.
                default: d.Kind = SectionShapeKind.None; break;
            }
            return d;
        }

        private void Apply(ISection s)
        {
            double H = s.Height, top = s.TopWidth, bot = s.BottomWidth, wt = s.WebThickness, tft = s.TopFlangeThickness, bft = s.BottomFlangeThickness;
            // The overall drawing width is the wider flange: with top 200 and bottom 150, maxW is
            // 100 and the width passed on is 200.
            double maxW = Math.Max(top, bot) / 2.0;
            // I-shape polygon vertices (ASCII_Z, ASCII_Y): bottom-left → bottom-right (up the right
            // side and web to the top), then top-right → top-left (down the left side and web back
            // to the bottom).
            var outline = new List<(double y, double z)>
            {
                (-bot / 2.0, -H / 2.0), (bot / 2.0, -H / 2.0), (bot / 2.0, -H / 2.0 + bft),
                (wt / 2.0, -H / 2.0 + bft), (wt / 2.0, H / 2.0 - tft), (top / 2.0, H / 2.0 - tft),
                (top / 2.0, H / 2.0), (-top / 2.0, H / 2.0), (-top / 2.0, H / 2.0 - tft),
                (-wt / 2.0, H / 2.0 - tft), (-wt / 2.0, -H / 2.0 + bft), (-bot / 2.0, -H / 2.0 + bft)
            };
            Apply(SectionShapeKind.IBeam, 2 * maxW, H, outline);
            // Only the top flange width and thickness are labelled, so a bottom flange that
            // differs is drawn but not dimensioned.
            Dimensions = new SectionDimension[]
            {
                new(Tr.Helpers.Height, H, SectionDimPlacement.Height),
                new(Tr.Helpers.Width, top, SectionDimPlacement.Width),
                new(Tr.Helpers.FlangeThickness, tft, SectionDimPlacement.FlangeThickness),
                new(Tr.Helpers.WebThickness, wt, SectionDimPlacement.WebThickness)
            };
        }

        private void Apply(HollowRectangleSection r)
        {
            double W = r.Width, H = r.Height, wt = r.WebThickness, ft = r.FlangeThickness;
            var outer = Rect(W, H);
            // The inner loop shrinks by one wall on each side: W 100, H 60, wt 5 and ft 8 give a
            // 90 by 44 hole.
            var inner = Rect(W - 2 * wt, H - 2 * ft);
            Apply(SectionShapeKind.RectHollow, W, H, outer, inner);
            var dims = new List<SectionDimension>
            {
                new(Tr.Helpers.SizeY, H, SectionDimPlacement.Height),
                new(Tr.Helpers.SizeZ, W, SectionDimPlacement.Width),
            };
            // Thicknesses within 1e-6 of each other collapse into one wall-thickness label.
            // Otherwise the web and flange are labelled separately.
            if (NearEqual(wt, ft))
            {
                dims.Add(new(Tr.Helpers.WallThickness, wt, SectionDimPlacement.WallThickness));
            }
            else
            {
                dims.Add(new(Tr.Helpers.WebThickness, wt, SectionDimPlacement.WebThickness));
                dims.Add(new(Tr.Helpers.FlangeThickness, ft, SectionDimPlacement.FlangeThickness));
            }
            Dimensions = dims;
        }

        private void Apply(SolidRectangleSection r)
        {
            Apply(SectionShapeKind.RectSolid, r.Width, r.Height, Rect(r.Width, r.Height));
            Dimensions = new SectionDimension[]
            {
                new(Tr.Helpers.SizeY, r.Height, SectionDimPlacement.Height),
                new(Tr.Helpers.SizeZ, r.Width, SectionDimPlacement.Width),
            };
        }

        /// <summary>
        /// Apply a circular section described only by its outer diameter and optional inner
        /// diameter + thickness (used by both hollow and solid circle sections).
        /// </summary>
        private void Apply(double Dout, double Din, double thickness)
        {
            // Kind depends on thickness, not on the inner diameter. A hollow circle with D 100 and
            // t 5 gives Din 90 and CircleHollow, while the solid case passes zeros and gets
            // CircleSolid.
            Kind = thickness > 0 ? SectionShapeKind.CircleHollow : SectionShapeKind.CircleSolid;
            Diameter = Dout;
            InnerDiameter = Din;
            Width = Dout;
            Height = Dout;
            // Circles are drawn from Diameter and InnerDiameter, so no polygon loops are built.
            // Width and Height both equal the outer diameter.
            Loops = new List<IReadOnlyList<(double y, double z)>>();
            var dims = new List<SectionDimension> { new(Tr.Helpers.Diameter, Dout, SectionDimPlacement.Diameter) };
            if (thickness > 0) dims.Add(new(Tr.Helpers.WallThickness, thickness, SectionDimPlacement.WallThickness));
            Dimensions = dims;
        }

        private void Apply(AngleSection a)
        {
            double Lv = a.LegY, Lh = a.LegZ, t = a.Thickness;
            // The L is built with its corner at the origin and then shifted by half of each leg to
            // centre its bounding box: with Lh 100 and Lv 80, (0, 0) becomes (-50, -40).
            var outline = Centered(new List<(double y, double z)>
            {
                (0, 0), (Lh, 0), (Lh, t), (t, t), (t, Lv), (0, Lv)
            }, Lh, Lv);
            Apply(SectionShapeKind.Angle, Lh, Lv, outline);
            Dimensions = new SectionDimension[]
            {
                new(Tr.Helpers.LegVertical, Lv, SectionDimPlacement.LegVertical),
                new(Tr.Helpers.SizeZ, Lh, SectionDimPlacement.LegHorizontal),
                new(Tr.Helpers.WallThickness, t, SectionDimPlacement.WallThickness)
            };
        }

        private void Apply(TSection t)
        {
            // The web edges sit at Wd/2 ± wt/2 before centring, so after Centered they lie at
            // ±wt/2 about the vertical axis.
            double H = t.Height, Wd = t.Width, wt = t.WebThickness, tf = t.FlangeThickness;
            // Conventional tee: web hangs below the flange; flange at top.
            var outline = Centered(new List<(double y, double z)>
            {
                (0, H), (Wd, H), (Wd, H - tf), (Wd / 2 + wt / 2, H - tf),
                (Wd / 2 + wt / 2, 0), (Wd / 2 - wt / 2, 0),
                (Wd / 2 - wt / 2, H - tf), (0, H - tf)
            }, Wd, H);
            Apply(SectionShapeKind.Tee, Wd, H, outline);
            Dimensions = new SectionDimension[]
            {
                new(Tr.Helpers.Height, H, SectionDimPlacement.Height),
                new(Tr.Helpers.Width, Wd, SectionDimPlacement.Width),
                new(Tr.Helpers.FlangeThickness, tf, SectionDimPlacement.FlangeThickness),
                new(Tr.Helpers.WebThickness, wt, SectionDimPlacement.WebThickness),
            };
        }

        private void Apply(ChannelSection c)
        {
            double H = c.Height, Wd = c.Width, wt = c.WebThickness, tf = c.FlangeThickness;
            // The web runs along the left edge from 0 to wt and both flanges extend to the right.
            // The loop is then centred on its bounding box, as for the angle.
            var outline = Centered(new List<(double y, double z)>
            {
                (0, 0), (Wd, 0), (Wd, tf), (wt, tf), (wt, H - tf), (Wd, H - tf), (Wd, H), (0, H)
            }, Wd, H);
            Apply(SectionShapeKind.Channel, Wd, H, outline);
            Dimensions = new SectionDimension[]
            {
                new(Tr.Helpers.Height, H, SectionDimPlacement.Height),
                new(Tr.Helpers.Width, Wd, SectionDimPlacement.Width),
                new(Tr.Helpers.FlangeThickness, tf, SectionDimPlacement.FlangeThickness),
                new(Tr.Helpers.WebThickness, wt, SectionDimPlacement.WebThickness),
            };
        }

        private void Apply(GenericSection g)
        {
            // Min and Max below throw on an empty list; Build only calls this overload with at
            // least three points.
            var pts = g.Outline.Select(p => (p.Y, p.Z)).ToList();
            double minY = pts.Min(p => p.Y), maxY = pts.Max(p => p.Y), minZ = pts.Min(p => p.Z), maxZ = pts.Max(p => p.Z);
            // Center the outline on its bbox center. The real Y/Z extents stay on Width/Height.
            double cy = 0.5 * (minY + maxY), cz = 0.5 * (minZ + maxZ);
            var outline = pts.Select(p => (p.Y - cy, p.Z - cz)).ToList();
            // Width is the Y extent and Height the Z extent: Y running from 10 to 30 gives a Width
            // of 20 and a centre of 20.
            Apply(SectionShapeKind.Outline, maxY - minY, maxZ - minZ, outline);
            // Outlines get no auto-dimensions, which matches Dimensioned being false for Outline.
            Dimensions = new List<SectionDimension>();
        }

        private void Apply(SectionShapeKind kind, double width, double height, params List<(double y, double z)>[] loops)
        {
            Kind = kind;
            Width = width;
            Height = height;
            // Each loop is copied into a new list, so later changes to the caller's lists do not
            // reach Loops. The loop order is kept, with the outer loop first.
            Loops = loops.Select(l => (IReadOnlyList<(double, double)>)l.Select(p => (p.y, p.z)).ToList()).ToList();
        }

        private static List<(double y, double z)> Rect(double W, double H) =>
            new()
            {
                (-W / 2, -H / 2), (W / 2, -H / 2), (W / 2, H / 2), (-W / 2, H / 2)
            };

        /// <summary>
        /// Subtracts half the given width and height, which centres the bounding box only when the
        /// points span 0..W and 0..H, as the angle, tee and channel outlines do.
        /// </summary>
        private static List<(double y, double z)> Centered(List<(double y, double z)> pts, double W, double H) =>
            pts.Select(p => (p.y - W / 2, p.z - H / 2)).ToList();

        /// <summary>
        /// Uses an absolute tolerance, independent of units or magnitude.
        /// </summary>
        private static bool NearEqual(double a, double b) => Math.Abs(a - b) < 1e-6;
    }
}
