/*
 * Concrete section shapes built on CrossSection. Each constructor stores its dimensions and
 * computes Area, Iy, Iz and J once through the protected setters. WithDesignation rebuilds a
 * section from the stored dimensions, so the properties are recomputed rather than copied.
 * StandardName joins dimensions formatted by F into a catalog-style name. ValueSection,
 * AngleSection, TSection, GenericSection and ChannelSection do not override the extreme fibres, so
 * they fall back to the base estimate from inertia and area.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Sections
{
    /// <summary>
    /// Holds section properties supplied directly, not derived from dimensions; the values are
    /// stored exactly as given.
    /// </summary>
    public sealed class ValueSection : CrossSection
    {
        public ValueSection(string designation, double area, double iy, double iz, double j) : base(designation)
        {
            Area = area;
            Iy = iy;
            Iz = iz;
            J = j;
        }

        /// <summary>
        /// The name depends only on Area, so two value sections with equal area but different
        /// inertias share it. An area of 12.5 gives "VAL 12.5".
        /// </summary>
        public override string StandardName => "VAL " + F(Area);

        public override CrossSection WithDesignation(string designation)
        {
            return new ValueSection(designation, Area, Iy, Iz, J);
        }
    }

    /// <summary>
    /// An I-shape whose flanges may differ: a top flange, a bottom flange and a web between them,
    /// all centred on one vertical line.
    /// </summary>
    public sealed class ISection : CrossSection
    {
        private readonly double _height;
        private readonly double _topWidth;
        private readonly double _bottomWidth;
        private readonly double _webThickness;
        private readonly double _topFlangeThickness;
        private readonly double _bottomFlangeThickness;
        private readonly double _centroidFromBottom;

        public ISection(string designation, double height, double topWidth, double bottomWidth, double webThickness,
            double topFlangeThickness, double bottomFlangeThickness) : base(designation)
        {
            _height = height;
            _topWidth = topWidth;
            _bottomWidth = bottomWidth;
            _webThickness = webThickness;
            _topFlangeThickness = topFlangeThickness;
            _bottomFlangeThickness = bottomFlangeThickness;

            // The web fills the height left between the flanges, so the three rectangles do not
            // overlap.
            double webHeight = height - topFlangeThickness - bottomFlangeThickness;
            double topArea = topWidth * topFlangeThickness;
            double bottomArea = bottomWidth * bottomFlangeThickness;
            double webArea = webHeight * webThickness;
            Area = topArea + bottomArea + webArea;

            double topCentre = height - topFlangeThickness / 2;
            double bottomCentre = bottomFlangeThickness / 2;
            double webCentre = bottomFlangeThickness + webHeight / 2;
            // This is the centroid height above the bottom face, taken as the area-weighted mean
            // of the three part centres. Example: height 10, flanges 6 by 1, web 1 thick. Areas 6,
            // 6 and 8 sit at 9.5, 0.5 and 5, giving 100 / 20 = 5.
            double yc = (topArea * topCentre + bottomArea * bottomCentre + webArea * webCentre) / Area;
            _centroidFromBottom = yc;

            // Each rectangle adds its own moment b·h³/12 plus its area times the squared distance
            // from its centre to yc (the parallel-axis rule).
            Iy = topWidth * Cube(topFlangeThickness) / 12 + topArea * Square(topCentre - yc)
               + bottomWidth * Cube(bottomFlangeThickness) / 12 + bottomArea * Square(bottomCentre - yc)
               + webThickness * Cube(webHeight) / 12 + webArea * Square(webCentre - yc);
            // About the vertical axis all three parts share one centre line, so only their own
            // moments t·b³/12 are summed, with no distance terms.
            Iz = topFlangeThickness * Cube(topWidth) / 12 + bottomFlangeThickness * Cube(bottomWidth) / 12
               + webHeight * Cube(webThickness) / 12;
            // The torsion constant is the sum of b·t³/3 over the three thin rectangles.
            J = (topWidth * Cube(topFlangeThickness) + bottomWidth * Cube(bottomFlangeThickness)
               + webHeight * Cube(webThickness)) / 3;
        }

        /// <summary>
        /// Symmetric I-shape: both flanges get the same width and thickness.
        /// </summary>
        public ISection(string designation, double height, double width, double webThickness, double flangeThickness)
            : this(designation, height, width, width, webThickness, flangeThickness, flangeThickness)
        {
        }

        public double Height => _height;

        public double TopWidth => _topWidth;

        public double BottomWidth => _bottomWidth;

        public double WebThickness => _webThickness;

        public double TopFlangeThickness => _topFlangeThickness;

        public double BottomFlangeThickness => _bottomFlangeThickness;

        /// <summary>
        /// This is the distance from the centroid to the farther of the top and bottom faces. In
        /// the example above both distances are 5. A heavier bottom flange lowers yc and makes the
        /// top face govern.
        /// </summary>
        public override double ExtremeFibreY => Math.Max(_centroidFromBottom, Height - _centroidFromBottom);

        /// <summary>
        /// Half of the wider flange, since both flanges are centred on the web.
        /// </summary>
        public override double ExtremeFibreZ => Math.Max(TopWidth, BottomWidth) / 2;

        /// <summary>
        /// F drops trailing zeros. Height 200, widths 100, web 5.6 and flanges 8.5 give
        /// "I200X100X100X5.6X8.5X8.5".
        /// </summary>
        public override string StandardName => "I" + F(Height) + "X" + F(TopWidth) + "X" + F(BottomWidth)
            + "X" + F(WebThickness) + "X" + F(TopFlangeThickness) + "X" + F(BottomFlangeThickness);

        public override CrossSection WithDesignation(string designation)
        {
            return new ISection(designation, Height, TopWidth, BottomWidth, WebThickness, TopFlangeThickness, BottomFlangeThickness);
        }

        private static double Cube(double a) => a * a * a;

        private static double Square(double a) => a * a;
    }

    /// <summary>
    /// Base for shapes with an outer height and width. The centroid of these symmetric rectangles
    /// is at mid-height and mid-width, so each extreme fibre is half a dimension.
    /// </summary>
    public abstract class RectangularSection : CrossSection
    {
        private readonly double _height;
        private readonly double _width;

        protected RectangularSection(string designation, double height, double width) : base(designation)
        {
            _height = height;
            _width = width;
        }

        public double Height => _height;

        public double Width => _width;

        public override double ExtremeFibreY => Height / 2;

        public override double ExtremeFibreZ => Width / 2;
    }

    public sealed class HollowRectangleSection : RectangularSection
    {
        private readonly double _webThickness;
        private readonly double _flangeThickness;

        public HollowRectangleSection(string designation, double height, double width, double webThickness,
            double flangeThickness) : base(designation, height, width)
        {
            _webThickness = webThickness;
            _flangeThickness = flangeThickness;

            // The hole is the outer box less two flange thicknesses in height and two web
            // thicknesses in width. Area and both moments are the outer rectangle minus the hole.
            double innerHeight = height - 2 * flangeThickness;
            double innerWidth = width - 2 * webThickness;
            Area = height * width - innerHeight * innerWidth;
            Iy = (width * Cube(height) - innerWidth * Cube(innerHeight)) / 12;
            Iz = (height * Cube(width) - innerHeight * Cube(innerWidth)) / 12;

            // Bredt's thin-walled torsion formula using the mid-wall contour.
            double centre = 0.5 * (webThickness + flangeThickness);
            // The mean of web and flange thickness serves as a single wall thickness t, and the
            // mid-wall contour is (h − t) by (w − t). Example: 100 by 100 with walls of 10 gives
            // area 8100, perimeter 360 and J = 4·8100²·10 / 360 = 7,290,000.
            double area = (height - centre) * (width - centre);
            double perimeter = 2 * (height - centre + (width - centre));
            // J is 0 when the wall thickness or the contour perimeter is not positive, which
            // avoids a division by zero.
            J = perimeter > 0 && centre > 0 ? 4 * area * area * centre / perimeter : 0;
        }

        public double WebThickness => _webThickness;

        public double FlangeThickness => _flangeThickness;

        /// <summary>
        /// Square versus rectangle is decided on the formatted strings. Sides equal to five
        /// decimals, such as 100 and 100.000001, count as square and get the HSQ prefix.
        /// </summary>
        public override string StandardName => F(Height) == F(Width)
            ? "HSQ" + F(Height) + "X" + F(Width) + "X" + F(WebThickness) + "X" + F(FlangeThickness)
            : "HREC" + F(Height) + "X" + F(Width) + "X" + F(WebThickness) + "X" + F(FlangeThickness);

        public override CrossSection WithDesignation(string designation)
        {
            return new HollowRectangleSection(designation, Height, Width, WebThickness, FlangeThickness);
        }

        private static double Cube(double a) => a * a * a;
    }

    public sealed class SolidRectangleSection : RectangularSection
    {
        public SolidRectangleSection(string designation, double height, double width) : base(designation, height, width)
        {
            Area = height * width;
            Iy = width * height * height * height / 12;
            Iz = height * width * width * width / 12;

            // a and b are half the longer and half the shorter side, so swapping height and width
            // gives the same J.
            double a = Math.Max(height, width) / 2;
            double b = Math.Min(height, width) / 2;
            // This is a series approximation for a solid rectangle's torsion constant. Example: a
            // 2 by 2 square gives a = b = 1 and J = 16/3 − 3.36·(11/12) ≈ 2.253.
            J = a * b * b * b * (16.0 / 3 - 3.36 * (b / a) * (1 - Math.Pow(b, 4) / (12 * Math.Pow(a, 4))));
        }

        /// <summary>
        /// The same five-decimal comparison as for the hollow rectangle chooses the SQ or REC
        /// prefix.
        /// </summary>
        public override string StandardName => F(Height) == F(Width)
            ? "SQ" + F(Height) + "X" + F(Width)
            : "REC" + F(Height) + "X" + F(Width);

        public override CrossSection WithDesignation(string designation)
        {
            return new SolidRectangleSection(designation, Height, Width);
        }
    }

    /// <summary>
    /// Base for round shapes; both extreme fibres are the radius.
    /// </summary>
    public abstract class CircularSection : CrossSection
    {
        private readonly double _diameter;

        protected CircularSection(string designation, double diameter) : base(designation)
        {
            _diameter = diameter;
        }

        public double Diameter => _diameter;

        public override double ExtremeFibreY => Diameter / 2;

        public override double ExtremeFibreZ => Diameter / 2;
    }

    public sealed class HollowCircleSection : CircularSection
    {
        private readonly double _thickness;

        public HollowCircleSection(string designation, double diameter, double thickness) : base(designation, diameter)
        {
            _thickness = thickness;
            // The inner diameter is the outer one less two wall thicknesses. Area and inertia are
            // the outer disc minus the inner disc.
            double innerDiameter = diameter - 2 * thickness;
            Area = Math.PI * (diameter * diameter - innerDiameter * innerDiameter) / 4;
            Iy = Iz = Math.PI * (Math.Pow(diameter, 4) - Math.Pow(innerDiameter, 4)) / 64;
            // For a circular section the torsion constant equals the polar moment Iy + Iz, which
            // is twice Iy.
            J = 2 * Iy;
        }

        public double Thickness => _thickness;

        public override string StandardName => "PIPE" + F(Diameter) + "X" + F(Thickness);

        public override CrossSection WithDesignation(string designation)
        {
            return new HollowCircleSection(designation, Diameter, Thickness);
        }
    }

    public sealed class SolidCircleSection : CircularSection
    {
        public SolidCircleSection(string designation, double diameter) : base(designation, diameter)
        {
            Area = Math.PI * diameter * diameter / 4;
            Iy = Iz = Math.PI * Math.Pow(diameter, 4) / 64;
            // As for the pipe, J is the polar moment Iy + Iz.
            J = 2 * Iy;
        }

        public override string StandardName => "CPS" + F(Diameter);

        public override CrossSection WithDesignation(string designation)
        {
            return new SolidCircleSection(designation, Diameter);
        }
    }

    /// <summary>
    /// An L-shape with a leg of length legY along the height and a leg of length legZ across, both
    /// of the same thickness and meeting at an outer corner.
    /// </summary>
    public sealed class AngleSection : CrossSection
    {
        private readonly double _legY;
        private readonly double _legZ;
        private readonly double _thickness;

        public AngleSection(string designation, double legY, double legZ, double thickness) : base(designation)
        {
            _legY = legY;
            _legZ = legZ;
            _thickness = thickness;

            // The vertical leg takes the full legY. The horizontal leg is shortened by one
            // thickness so the corner square is counted only once.
            double vertical = thickness * legY;
            double horizontal = (legZ - thickness) * thickness;
            Area = vertical + horizontal;

            // Coordinates run from the outer corner. The vertical leg's centre is at mid-height
            // and half a thickness in. The horizontal leg's centre is half a thickness up, midway
            // along the part beyond the vertical leg.
            double verticalY = legY / 2, verticalZ = thickness / 2;
            double horizontalY = thickness / 2, horizontalZ = thickness + (legZ - thickness) / 2;
            // Example: legs 10 and 10 with thickness 1 give areas 10 and 9, so yc = (10·5 + 9·0.5)
            // / 19 ≈ 2.87. zc comes out the same because the legs are equal.
            double yc = (vertical * verticalY + horizontal * horizontalY) / Area;
            double zc = (vertical * verticalZ + horizontal * horizontalZ) / Area;

            // Moments are about centroidal axes parallel to the legs: each part's own moment plus
            // its parallel-axis term. No product of inertia is computed.
            Iy = thickness * Cube(legY) / 12 + vertical * Square(verticalY - yc)
               + (legZ - thickness) * Cube(thickness) / 12 + horizontal * Square(horizontalY - yc);
            Iz = legY * Cube(thickness) / 12 + vertical * Square(verticalZ - zc)
               + thickness * Cube(legZ - thickness) / 12 + horizontal * Square(horizontalZ - zc);
            // The torsion constant is the thin-rectangle sum b·t³/3 over the two non-overlapping
            // leg lengths.
            J = (legY * Cube(thickness) + (legZ - thickness) * Cube(thickness)) / 3;
        }

        public double LegY => _legY;

        public double LegZ => _legZ;

        public double Thickness => _thickness;

        public override string StandardName => "L" + F(LegY) + "X" + F(LegZ) + "X" + F(Thickness);

        public override CrossSection WithDesignation(string designation)
        {
            return new AngleSection(designation, LegY, LegZ, Thickness);
        }

        private static double Cube(double a) => a * a * a;

        private static double Square(double a) => a * a;
    }

    /// <summary>
    /// A T-shape: a full-width flange on top of a web that runs from the bottom face up to the
    /// flange.
    /// </summary>
    public sealed class TSection : CrossSection
    {
        private readonly double _height;
        private readonly double _width;
        private readonly double _webThickness;
        private readonly double _flangeThickness;

        public TSection(string designation, double height, double width, double webThickness, double flangeThickness)
            : base(designation)
        {
            _height = height;
            _width = width;
            _webThickness = webThickness;
            _flangeThickness = flangeThickness;

            double flangeArea = width * flangeThickness;
            double webHeight = height - flangeThickness;
            double webArea = webThickness * webHeight;
            Area = flangeArea + webArea;

            // Part centres are measured from the bottom of the web, and yc is their area-weighted
            // mean.
            double flangeCentre = height - flangeThickness / 2;
            double webCentre = webHeight / 2;
            double yc = (flangeArea * flangeCentre + webArea * webCentre) / Area;
            Iy = width * Cube(flangeThickness) / 12 + flangeArea * Square(flangeCentre - yc)
               + webThickness * Cube(webHeight) / 12 + webArea * Square(webCentre - yc);
            // The web lies on the flange's centre line, so the vertical-axis moment needs no
            // distance terms.
            Iz = (flangeThickness * Cube(width) + webHeight * Cube(webThickness)) / 12;
            J = (width * Cube(flangeThickness) + webHeight * Cube(webThickness)) / 3;
        }

        public double Height => _height;

        public double Width => _width;

        public double WebThickness => _webThickness;

        public double FlangeThickness => _flangeThickness;

        public override string StandardName => "T" + F(Height) + "X" + F(Width) + "X" + F(WebThickness)
            + "X" + F(FlangeThickness);

        public override CrossSection WithDesignation(string designation)
        {
            return new TSection(designation, Height, Width, WebThickness, FlangeThickness);
        }

        private static double Cube(double a) => a * a * a;

        private static double Square(double a) => a * a;
    }

    /// <summary>
    /// A section given by a polygon outline in Y-Z coordinates. Its properties come from the
    /// outline alone, and J is always 0.
    /// </summary>
    public sealed class GenericSection : CrossSection
    {
        private readonly (double Y, double Z)[] _outline;

        public GenericSection(string designation, IReadOnlyList<(double Y, double Z)> outline = null)
            : base(designation)
        {
            // The outline is copied, and a null outline becomes empty. With fewer than three
            // points, Area, Iy, Iz and J stay at their default 0.
            _outline = outline != null ? outline.ToArray() : Array.Empty<(double, double)>();
            if (_outline.Length >= 3) ComputeProperties(_outline);
        }

        public IReadOnlyList<(double Y, double Z)> Outline => _outline;

        /// <summary>
        /// Designation is never null, because the base turns null into empty. An unnamed section
        /// therefore reports GEN, and a named one reuses its designation.
        /// </summary>
        public override string StandardName => string.IsNullOrEmpty(Designation) ? "GEN" : Designation;

        public override CrossSection WithDesignation(string designation)
        {
            return new GenericSection(designation, _outline);
        }

        /// <summary>
        /// Shoelace sums run over each edge, wrapping from the last point back to the first. cross
        /// is twice the signed area of the triangle an edge forms with the origin. The weighted
        /// sums build first and second moments about the origin.
        /// </summary>
        private void ComputeProperties((double Y, double Z)[] p)
        {
            int n = p.Length;
            double area = 0, cy = 0, cz = 0, ixx = 0, iyy = 0;
            for (int i = 0; i < n; i++)
            {
                (double y0, double z0) = p[i];
                (double y1, double z1) = p[(i + 1) % n];
                double cross = y0 * z1 - y1 * z0;
                area += cross;
                cy += (y0 + y1) * cross;
                cz += (z0 + z1) * cross;
                ixx += (z0 * z0 + z0 * z1 + z1 * z1) * cross;
                iyy += (y0 * y0 + y0 * y1 + y1 * y1) * cross;
            }
            // area holds twice the signed area, so a is positive for counter-clockwise points and
            // negative for clockwise ones. Near-zero polygons return early and leave the
            // properties at 0.
            double a = area / 2;
            if (Math.Abs(a) < 1e-9) return;
            // The centroid is Σ(y0 + y1)·cross / (6a), written here with area = 2a.
            double y = cy / (3 * area);
            double z = cz / (3 * area);
            Area = Math.Abs(a);
            // ixx/12 is the moment about the axis Z = 0, and subtracting a·z² moves it to the
            // centroid. Abs makes clockwise and counter-clockwise outlines agree. Example: the
            // unit square (0,0), (1,0), (1,1), (0,1) gives a = 1, centroid (0.5, 0.5) and ixx/12 =
            // 1/3, so Iy = 1/3 − 0.25 = 1/12.
            Iy = Math.Abs(ixx / 12 - a * z * z);
            Iz = Math.Abs(iyy / 12 - a * y * y);
            J = 0;
        }
    }

    /// <summary>
    /// A channel: a vertical web with two equal flanges that run the full width from the outer face
    /// of the web.
    /// </summary>
    public sealed class ChannelSection : CrossSection
    {
        private readonly double _height;
        private readonly double _width;
        private readonly double _webThickness;
        private readonly double _flangeThickness;
        private readonly double _centroidFromWeb;

        public ChannelSection(string designation, double height, double width, double webThickness,
            double flangeThickness) : base(designation)
        {
            _height = height;
            _width = width;
            _webThickness = webThickness;
            _flangeThickness = flangeThickness;

            // The web covers only the height between the flanges, so the flanges can span the full
            // width without overlapping it.
            double webHeight = height - 2 * flangeThickness;
            double webArea = webThickness * webHeight;
            double flangeArea = width * flangeThickness;
            Area = webArea + 2 * flangeArea;

            // The shape is symmetric about mid-height. The web's centre lies on the axis, and each
            // flange centre is (height − flangeThickness)/2 away from it.
            Iy = webThickness * Cube(webHeight) / 12
               + 2 * (width * Cube(flangeThickness) / 12 + flangeArea * Square((height - flangeThickness) / 2));
            double webCentre = webThickness / 2, flangeCentre = width / 2;
            // This is the centroid's distance from the outer web face. Example: height 10, width
            // 4, both thicknesses 1. The web of area 8 at 0.5 and two flanges of area 4 each at 2
            // give (4 + 16) / 16 = 1.25.
            double zc = (webArea * webCentre + 2 * flangeArea * flangeCentre) / Area;
            _centroidFromWeb = zc;
            Iz = webHeight * Cube(webThickness) / 12 + webArea * Square(webCentre - zc)
               + 2 * (flangeThickness * Cube(width) / 12 + flangeArea * Square(flangeCentre - zc));
            // The torsion constant is the thin-rectangle sum b·t³/3 over both flanges and the web.
            J = (2 * width * Cube(flangeThickness) + webHeight * Cube(webThickness)) / 3;
        }

        public double Height => _height;

        public double Width => _width;

        public double WebThickness => _webThickness;

        public double FlangeThickness => _flangeThickness;

        public double CentroidFromWeb => _centroidFromWeb;

        public override string StandardName => "C" + F(Height) + "X" + F(Width) + "X" + F(WebThickness)
            + "X" + F(FlangeThickness);

        public override CrossSection WithDesignation(string designation)
        {
            return new ChannelSection(designation, Height, Width, WebThickness, FlangeThickness);
        }

        private static double Cube(double a) => a * a * a;

        private static double Square(double a) => a * a;
    }
}
