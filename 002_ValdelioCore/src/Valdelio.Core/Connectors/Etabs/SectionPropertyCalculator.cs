/*
 * Turns an ETABS frame section's shape name and optional dimensions into either stiffness
 * properties (TryCompute) or drawable cross-section geometry (TryBuildCrossSection). Both paths
 * lowercase the shape name and test it by substring in a fixed order, and the first branch whose
 * dimensions are present wins. TryCompute returns values in the section's own units, or null when
 * nothing matches. TryBuildCrossSection multiplies every dimension by toMillimetres and falls back
 * to parsing the section name through SectionFactory.
 */
using System;
using Valdelio.Core.Sections;

namespace Valdelio.Core.Connectors.Etabs;

/// <summary>
/// Centroidal section properties used by the finite element solver.
/// </summary>
public readonly struct SectionProperties
{
    public SectionProperties(double area, double iy, double iz, double j)
    {
        Area = area;
        Iy = iy;
        Iz = iz;
        J = j;
    }

    public double Area { get; }
    public double Iy { get; }  // controls weak-axis bending about local y
    public double Iz { get; }  // controls strong-axis bending about local z
    public double J { get; }   // torsional constant
}

/// <summary>
/// Computes centroidal section properties from an ETABS parametric shape (Depth, Width,
/// FlangeThickness, WebThickness, Diameter). Iz is taken about the strong (depth) axis,
/// Iy about the weak (width) axis.
/// </summary>
public static class SectionPropertyCalculator
{
    /// <summary>
    /// Returns null when the shape is null, no branch matches, or a matched branch lacks its
    /// required dimensions. Only shape names containing "rectangular" reach the hollow check, so a
    /// name with only "box" or "tube" gets no properties here.
    /// </summary>
    public static SectionProperties? TryCompute(EtabsFrameSection section)
    {
        if (section.Shape == null)
        {
            return null;
        }

        string shape = section.Shape.ToLowerInvariant();

        if (shape.Contains("rectangular"))
        {
            if (section.Depth.HasValue && section.Width.HasValue)
            {
                // Each wall thickness falls back to the other, so one recorded value gives a
                // uniform wall. For example, FlangeThickness 10 with WebThickness null gives 10
                // for both. If both are missing, the walls are 0 and the section is treated as
                // solid.
                double wallWeb = section.WebThickness ?? section.FlangeThickness ?? 0;
                double wallTop = section.FlangeThickness ?? section.WebThickness ?? 0;
                if ((shape.Contains("hollow") || shape.Contains("tube") || shape.Contains("box")) && wallWeb > 0 && wallTop > 0)
                {
                    return HollowRectangle(section.Depth.Value, section.Width.Value, wallWeb, wallTop);
                }

                return Rectangle(section.Depth.Value, section.Width.Value);
            }
        }

        if (shape.Contains("i/wide") || shape.Contains("wideflange"))
        {
            if (section.Depth.HasValue && section.Width.HasValue && section.FlangeThickness.HasValue && section.WebThickness.HasValue)
            {
                return IWideFlange(section.Depth.Value, section.Width.Value, section.FlangeThickness.Value, section.WebThickness.Value);
            }
        }

        if (shape.Contains("circular") || shape.Contains("pipe") || shape.Contains("round"))
        {
            // Diameter falls back to Depth, since a round section may record its size only as
            // depth.
            double? diameter = section.Diameter ?? section.Depth;
            if (diameter.HasValue)
            {
                double wall = section.WebThickness ?? section.FlangeThickness ?? 0;
                // Only "pipe" names use the wall thickness; "circular" and "round" sections are
                // solid even when a thickness is recorded.
                if (shape.Contains("pipe") && wall > 0)
                {
                    return Pipe(diameter.Value, wall);
                }

                return Circle(diameter.Value);
            }
        }

        return null;
    }

    /// <summary>
    /// Builds the cross-section geometry, in millimetres, that backs the 3D visualiser.
    /// Falls back to section-name parsing for shapes without a parametric primitive.
    /// </summary>
    public static bool TryBuildCrossSection(EtabsFrameSection section, double toMillimetres, out CrossSection? cross)
    {
        // Forwards the section's fields to the overload below, which holds all the logic.
        return TryBuildCrossSection(
            section.Name,
            section.Shape,
            section.Depth,
            section.Width,
            section.FlangeThickness,
            section.WebThickness,
            section.Diameter,
            toMillimetres,
            out cross);
    }

    public static bool TryBuildCrossSection(
        string name,
        string? shapeName,
        double? depth,
        double? width,
        double? flangeThickness,
        double? webThickness,
        double? diameter,
        double toMillimetres,
        out CrossSection? cross)
    {
        cross = null;
        if (shapeName == null)
        {
            // No parametric shape: parse the section name instead.
            return SectionFactory.TryParse(name ?? string.Empty, out cross);
        }

        string shape = shapeName.ToLowerInvariant();
        // A factor of 1000 for metre inputs turns a depth of 0.5 into 500 mm.
        double scale = toMillimetres;

        // ETABS hollow rectangular/box shapes carry Width/Depth plus uniform wall
        // thickness in FlangeThickness/WebThickness (no separate hole dims). Render
        // them as a true hollow rectangular tube rather than a solid block.
        if (shape.Contains("box") || shape.Contains("hollow"))
        {
            if (depth.HasValue && width.HasValue)
            {
                double wallWeb = webThickness.HasValue ? webThickness.Value : (flangeThickness ?? 0);
                double wallTop = flangeThickness.HasValue ? flangeThickness.Value : (webThickness ?? 0);
                if (wallWeb > 0 && wallTop > 0)
                {
                    // HollowRectangleSection takes the web wall before the top wall, matching the
                    // HollowRectangle argument order.
                    cross = new HollowRectangleSection(
                        name,
                        depth.Value * scale,
                        width.Value * scale,
                        wallWeb * scale,
                        wallTop * scale);
                    return true;
                }

                // No wall thickness recorded: fall back to solid envelope.
                cross = new SolidRectangleSection(name, depth.Value * scale, width.Value * scale);
                return true;
            }
        }

        // Reached for solid rectangles, and for box or hollow names whose depth or width is
        // missing. Box and hollow names with both dimensions already returned above, so "hollow
        // rectangular" is never drawn solid.
        if (shape.Contains("rectangular") || shape.Contains("rectangle"))
        {
            if (depth.HasValue && width.HasValue)
            {
                cross = new SolidRectangleSection(name, depth.Value * scale, width.Value * scale);
                return true;
            }
        }

        if (shape.Contains("i/wide") || shape.Contains("wideflange"))
        {
            if (depth.HasValue && width.HasValue && flangeThickness.HasValue && webThickness.HasValue)
            {
                // ISection takes web thickness before flange thickness, the reverse of
                // IWideFlange's (tf, tw) order.
                cross = new ISection(
                    name,
                    depth.Value * scale,
                    width.Value * scale,
                    webThickness.Value * scale,
                    flangeThickness.Value * scale);
                return true;
            }
        }

        if (shape.Contains("circular") || shape.Contains("pipe") || shape.Contains("round"))
        {
            double? dia = diameter ?? depth;
            if (dia.HasValue)
            {
                double wall = webThickness ?? flangeThickness ?? 0;
                cross = shape.Contains("pipe") && wall > 0
                    ? new HollowCircleSection(name, dia.Value * scale, wall * scale)
                    : new SolidCircleSection(name, dia.Value * scale);
                return true;
            }
        }

        // A tee lacking any of its four dimensions falls through to name parsing.
        if (shape.Contains("tee") && depth.HasValue && width.HasValue && flangeThickness.HasValue && webThickness.HasValue)
        {
            cross = new TSection(name, depth.Value * scale, width.Value * scale, webThickness.Value * scale, flangeThickness.Value * scale);
            return true;
        }

        // Double angles are excluded here, so they can only render through name parsing.
        if (shape.Contains("angle") && !shape.Contains("double"))
        {
            double? legThickness = webThickness ?? flangeThickness;
            if (depth.HasValue && width.HasValue && legThickness.HasValue && legThickness.Value > 0)
            {
                cross = new AngleSection(name, depth.Value * scale, width.Value * scale, legThickness.Value * scale);
                return true;
            }
        }

        // Fall back to whatever the catalogue name itself can render.
        return SectionFactory.TryParse(name, out cross);
    }

    /// <summary>
    /// Example with depth 300 and width 200: area 60000, Iz 450e6, Iy 200e6, ratio 2/3, and J about
    /// 4.69e8.
    /// </summary>
    public static SectionProperties Rectangle(double depth, double width)
    {
        double a = depth;
        double b = width;
        double area = b * a;
        double izz = b * a * a * a / 12.0;  // about the strong axis (depth direction)
        double iyy = a * b * b * b / 12.0;  // about the weak axis (width direction)
        double longSide = Math.Max(b, a);
        double shortSide = Math.Min(b, a);
        double ratio = shortSide / longSide;
        // This is the series approximation for a solid rectangle's torsion constant. It uses the
        // long side times the short side cubed, so swapping depth and width leaves J unchanged and
        // only exchanges Iy and Iz.
        double torsion = longSide * shortSide * shortSide * shortSide * (1.0 / 3.0 - 0.21 * ratio * (1.0 - Math.Pow(ratio, 4.0) / 12.0));
        return new SectionProperties(area, iyy, izz, torsion);
    }

    public static SectionProperties Circle(double diameter)
    {
        double radius = diameter / 2.0;
        double area = Math.PI * radius * radius;
        double i = Math.PI * Math.Pow(radius, 4.0) / 4.0;
        double j = 2.0 * i;
        return new SectionProperties(area, i, i, j);
    }

    /// <summary>
    /// tw is subtracted from the width and tf from the depth. Inner dimensions clamp at zero, so
    /// walls thicker than half the section give solid-rectangle area and inertia.
    /// </summary>
    private static SectionProperties HollowRectangle(double depth, double width, double tw, double tf)
    {
        double innerDepth = Math.Max(0.0, depth - 2.0 * tf);
        double innerWidth = Math.Max(0.0, width - 2.0 * tw);
        double area = width * depth - innerWidth * innerDepth;
        double izz = (width * Math.Pow(depth, 3.0) - innerWidth * Math.Pow(innerDepth, 3.0)) / 12.0;
        double iyy = (depth * Math.Pow(width, 3.0) - innerDepth * Math.Pow(innerWidth, 3.0)) / 12.0;
        double am = width - tw;
        double bm = depth - tf;
        // This is the thin-walled closed-section formula using centreline dimensions am and bm.
        // For example, 200 deep, 100 wide and 10 walls give am 90, bm 190, area 5600 and J about
        // 2.09e7.
        double j = 2.0 * tw * tf * am * am * bm * bm / (am * tw + bm * tf);
        return new SectionProperties(area, iyy, izz, j);
    }

    private static SectionProperties Pipe(double diameter, double wall)
    {
        double outer = diameter / 2.0;
        // The inner radius clamps at zero, so a wall at least as thick as the radius yields a
        // solid disc.
        double inner = Math.Max(0.0, outer - wall);
        double area = Math.PI * (outer * outer - inner * inner);
        double i = Math.PI * (Math.Pow(outer, 4.0) - Math.Pow(inner, 4.0)) / 4.0;
        return new SectionProperties(area, i, i, 2.0 * i);
    }

    /// <summary>
    /// web is the clear height between the flanges. Iz subtracts the two side voids, each (b -
    /// tw)/2 wide, from the outer rectangle. J sums b·t³/3 over the two flanges and the web as open
    /// thin plates. For example, 300 deep, 150 wide, tf 10 and tw 6 give a web of 280 and an area
    /// of 4680.
    /// </summary>
    public static SectionProperties IWideFlange(double depth, double width, double tf, double tw)
    {
        double h = depth;
        double b = width;
        double web = Math.Max(0.0, h - 2.0 * tf);
        double area = 2.0 * (b * tf) + web * tw;
        double izz = (b * h * h * h - (b - tw) * web * web * web) / 12.0;
        double iyy = (2.0 * tf * b * b * b + web * tw * tw * tw) / 12.0;
        double j = (2.0 * b * tf * tf * tf + web * tw * tw * tw) / 3.0;
        return new SectionProperties(area, iyy, izz, j);
    }
}
