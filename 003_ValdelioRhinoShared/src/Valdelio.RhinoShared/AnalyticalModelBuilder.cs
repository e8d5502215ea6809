/*
 * Turns the solids of a structural model into an analytical model: wall and slab mid-surfaces,
 * column and beam centrelines, and a steel mass summed from reinforcement. Each solid is
 * classified by the text before the colon in its type label, or by its extrusion shape when it is
 * untyped. It is then built by the first method that succeeds: the extrusion axis, mesh
 * mid-surface plates, the largest planar face of the converted body, or a fit through its
 * vertices. All elements are then snapped together in one pass: slab elevations are clustered into
 * levels, vertical extents snap to those levels, wall ends, axis ends and slab vertices merge into
 * shared plan nodes, columns and beams are matched, and the supports of vertical ends are counted.
 * Caches are keyed by instance definition and live for one build, and all totals and statistics go
 * into one BuildResult with a text log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Valdelio.Core.Connectors.Ifc;
using Valdelio.Core.Geometry;
using Valdelio.Core.StructuralModels;
using Rhino;
using Rhino.Geometry;

namespace Valdelio.RhinoShared
{
    public static class AnalyticalModelBuilder
    {
        /// <summary>
        /// Analytical role of a solid; None marks solids that produce no element, either
        /// reinforcement or an unrecognised shape.
        /// </summary>
        public enum Kind
        {
            None,
            Wall,
            Slab,
            Column,
            Beam
        }

        /// <summary>
        /// One analytical member. Walls and slabs fill Area or AreaMesh, and columns and beams fill
        /// Axis. The snapping pass transforms or replaces these fields in place.
        /// </summary>
        public sealed class AnalyticalElement
        {
            public Kind Kind;
            /// <summary>
            /// The solid the element came from; one solid can yield several elements when mesh
            /// extraction returns several plates.
            /// </summary>
            public SolidAssignment Source;
            /// <summary>The analysis surface of a wall or slab.</summary>
            public Brep Area;

            /// <summary>Analysis surface of a plate extracted from a mesh, kept as a mesh where no Brep was produced.</summary>
            public Mesh AreaMesh;

            /// <summary>The centreline of a column or beam, directed from start to end.</summary>
            public Curve Axis;
            /// <summary>Thickness of a wall or slab, or the cross-section size of a column / beam.</summary>
            public double Thickness;

            // Plan line of a wall (at z = 0) plus the vertical extent of the element, kept for level and grid snapping.
            public Point3d PlanA;
            public Point3d PlanB;
            /// <summary>
            /// Vertical range of the area geometry. For a slab both values become the snapped
            /// level; wall snapping updates them together with the geometry.
            /// </summary>
            public double ZMin;
            public double ZMax;
            /// <summary>
            /// True only when PlanA and PlanB were set. Walls without it take no part in plan-end
            /// snapping or in support counting.
            /// </summary>
            public bool HasPlanLine;

            /// <summary>
            /// Prefers the Brep; the mesh is used only for plates that were extracted without a
            /// surface.
            /// </summary>
            public GeometryBase AreaGeometry => (GeometryBase)Area ?? AreaMesh;
            public bool HasArea => Area != null || AreaMesh != null;
            /// <summary>The name of the source structural element.</summary>
            public string Name => Source?.Name ?? string.Empty;
        }

        /// <summary>
        /// Tuning for one build. The lengths are in model units, which the area and mass
        /// conversions in Build divide as if they were millimetres.
        /// </summary>
        public sealed class Options
        {
            public bool SkipReinforcement;
            /// <summary>
            /// Vertical distance within which elevations cluster into one level and ends snap to
            /// it; SnapToLevels may widen it to 45 % of the smallest gap between levels.
            /// </summary>
            public double LevelTolerance = 500;
            /// <summary>
            /// Plan distance within which wall ends, axis ends and slab vertices merge into one
            /// grid node, and within which columns and beams are matched to each other.
            /// </summary>
            public double PlanTolerance = 500;
            /// <summary>
            /// These two values are passed straight to MeshMidSurface.Extract as its plate
            /// tolerance and its largest plate thickness.
            /// </summary>
            public double PlateTolerance = 1;
            public double MaxPlateThickness = 2000;
            /// <summary>
            /// Kilograms per cubic metre. Build divides the summed bar volume by 1e9 before
            /// multiplying by it, so 1e9 mm³ of bars at the default gives 7850 kg.
            /// </summary>
            public double SteelDensity = 7850;
            /// <summary>
            /// Called with a status line every 5000 solids and after the main phases; it may be
            /// null.
            /// </summary>
            public Action<string> Progress;
            /// <summary>
            /// Adds the mesh timing, off-level offset and level detail lines to the log.
            /// </summary>
            public bool Verbose;
        }

        /// <summary>
        /// Totals, counters and log produced by one Build call.
        /// </summary>
        public sealed class BuildResult
        {
            /// <summary>
            /// Reinforcement mass in kg, from the summed bar volume and Options.SteelDensity.
            /// </summary>
            public double RebarMassKg;
            public double SlabAreaM2;
            public double WallAreaM2;
            public int Levels;
            /// <summary>
            /// Distinct grid nodes from plan snapping, and how many of them gathered two or more
            /// plan points.
            /// </summary>
            public int PlanNodes;
            public int SharedNodes;
            /// <summary>
            /// Column and wall end probes that found a slab or beam within reach, whatever the
            /// vertical offset. Probes with nothing nearby are counted only in FreeEnds.
            /// </summary>
            public int VerticalEnds;
            /// <summary>
            /// Those of VerticalEnds whose offset lies within the level tolerance.
            /// </summary>
            public int VerticalEndsOnSlab;
            /// <summary>Vertical element ends with no slab or beam near them.</summary>
            public int FreeEnds;
            public List<AnalyticalElement> Elements { get; } = new List<AnalyticalElement>();
            public List<string> Log { get; } = new List<string>();

            /// <summary>Kg of reinforcement per square meter of floor.</summary>
            public double RebarPerSlabM2 => SlabAreaM2 > 1e-9 ? RebarMassKg / SlabAreaM2 : 0;

            /// <summary>Kg of reinforcement per square meter of floor plus wall.</summary>
            public double RebarPerFloorAndWallM2 => SlabAreaM2 + WallAreaM2 > 1e-9 ? RebarMassKg / (SlabAreaM2 + WallAreaM2) : 0;
        }

        // -------------------------------------------------------------------------------------------
        // Entry point
        // -------------------------------------------------------------------------------------------
        private const double dz = 3;
        /// <summary>
        /// Builds and snaps the analytical model. A null model returns an empty result, and a null
        /// convert falls back to SolidGeometryConvert.ToRhino, which every non-extrusion conversion
        /// below goes through.
        /// </summary>
        public static BuildResult Build(StructuralModel model, Func<SolidGeometry, GeometryBase> convert, Options options = null)
        {
            options ??= new Options();
            var res = new BuildResult();
            if (model == null) return res;
            if (convert == null) convert = SolidGeometryConvert.ToRhino;

            // Reinforcement volume accumulates in cubic model units and becomes mass only at the
            // end. apprCount counts the solids resolved by mesh extraction, and apprPlates counts
            // the plates they produced.
            double rebarVol = 0;
            int apprCount = 0, apprPlates = 0;
            const int progressStep = 5000;
            // The mesh extraction timers and counters are read through the type itself; they are
            // reset here, before any extraction in this build.
            MeshMidSurface.ResetTimers();
            // Both caches are keyed by instance definition, so a definition placed many times is
            // measured or walked once per build.
            var proxyVolume = new Dictionary<int, double>();
            var vertexCache = new Dictionary<int, List<Point3d>>();
            var sw = Stopwatch.StartNew();
            int iter = 0;

            foreach (var a in model.Solids)
            {
                // The pre-increment makes the first report come after 5000 solids rather than at
                // the first solid.
                if (++iter % progressStep == 0)
                    options.Progress?.Invoke(
                        $"  analytical build: {iter} of {model.Solids.Count} solids, {sw.ElapsedMilliseconds} ms");

                // Classification checks for reinforcement first, so a rebar never becomes a wall,
                // slab, column or beam.
                var kind = ClassifyType(a);
                if (kind == Kind.None)
                {
                    // Reinforcement is summed unless it is skipped; any other unclassified solid
                    // is dropped without a log entry.
                    if (IsRebar(a) && !options.SkipReinforcement)
                        rebarVol += ProxyVolume(a.Geometry, convert, proxyVolume);
                    continue;
                }

                // Columns and beams that are extrusions, directly or through instances, take the
                // extrusion centreline as their axis. The rest fall through to the vertex-based
                // paths below.
                if (kind == Kind.Column || kind == Kind.Beam)
                {
                    // The thickness is the larger side of the profile bounding rectangle, e.g. 300
                    // for a 300 x 200 section.
                    var axis = AxisSegment(a.Geometry);
                    if (axis != null)
                    {
                        res.Elements.Add(new AnalyticalElement
                        {
                            Kind = kind,
                            Source = a,
                            Axis = axis,
                            Thickness = MinExtent(a.Geometry)
                        });
                        continue;
                    }
                }

                // Vertices of every body piece. Fewer than four cannot define a plane or principal
                // axes, so such solids are skipped.
                var points = new List<Point3d>(64);
                CollectVertices(a.Geometry, points, convert, vertexCache);
                if (points.Count < 4) continue;

                // Meshed and polyhedral walls and slabs: extract their mid-surface plates.
                if (kind == Kind.Wall || kind == Kind.Slab)
                {
                    // mark records the list length, so the number of plates appended by the
                    // extraction can be counted afterwards.
                    int mark = res.Elements.Count;
                    // Only mesh and polyhedral bodies are tried here. On success their plates
                    // stand in for any other element of this solid.
                    if (TryExtractMeshElements(kind, a, convert, options, res.Elements))
                    {
                        apprCount++;
                        apprPlates += res.Elements.Count - mark;
                        continue;
                    }
                }

                // Fallback order for the remaining solids: the largest planar face for walls and
                // slabs, then the bounding fit through the vertices for any kind. The second step
                // includes columns and beams whose axis could not be taken from an extrusion.
                AnalyticalElement el = null;
                if (kind == Kind.Wall || kind == Kind.Slab)
                    el = BuildFromShapedGeometry(kind, a, convert, points);
                el ??= BuildFromPoints(kind, a, points);
                if (el != null) res.Elements.Add(el);
            }

            options.Progress?.Invoke($"  analytical build: {sw.ElapsedMilliseconds} ms, {res.Elements.Count} elements");
            // Snapping edits elements in place. The validity filter below runs afterwards, so it
            // removes any element that building or snapping left degenerate.
            SnapToLevels(res.Elements, options, res);
            options.Progress?.Invoke($"  analytical build finished in {sw.ElapsedMilliseconds} ms");

            // Elements with empty, invalid or zero-length geometry are dropped.
            int emptied = res.Elements.RemoveAll(e => !HasValidExtent(e));
            if (emptied > 0) res.Log.Add($"{emptied} analytical element(s) had zero-length axis or extent and were dropped");

            // Areas are summed after snapping, so they measure the stretched and reshaped
            // surfaces. Square model units are divided by 1e6, e.g. 2.5e7 gives 25 m². Every area
            // element that is not a slab counts as wall.
            foreach (var el in res.Elements)
            {
                if (!el.HasArea) continue;
                double m2 = AreaSquare(el) / 1.0e6;
                if (el.Kind == Kind.Slab) res.SlabAreaM2 += m2; else res.WallAreaM2 += m2;
            }
            // Example: 5e9 cubic units of bars at the default density gives 5 x 7850 = 39250 kg.
            res.RebarMassKg = rebarVol / 1.0e9 * options.SteelDensity;

            // The mesh statistics lines are written only when at least one solid was resolved by
            // extraction.
            if (apprCount > 0)
            {
                res.Log.Add($"{apprPlates} plates were resolved from {apprCount} appurtenances "
                            + "by mesh mid-surface extraction");
                // The verbose lines read MeshMidSurface's counters, which were reset at the start
                // of this build.
                if (options.Verbose)
                    res.Log.Add($"Mesh island analysis: {MeshMidSurface.MsSplit} ms splitting paths, "
                                + $"{MeshMidSurface.MsCluster} ms clustering, {MeshMidSurface.MsBoundary} ms outlines, "
                                + $"{MeshMidSurface.MsPlanar} ms plate fitting; "
                                + $"{MeshMidSurface.LoopCount} boundary loops, {MeshMidSurface.LoopPoints} vertices, largest {MeshMidSurface.MaxLoopPoints}");
                if (options.Verbose)
                    res.Log.Add("Deepest thickness transition " + $"{MeshMidSurface.WorstDepthRatio * 100:0.0} % of the wall run"
                                + " (watchouts.json:XCT_ACT_MES_000004 treats over 5 % as a thickened edge)");
                if (options.Verbose && MeshMidSurface.Rejected > 0)
                    res.Log.Add($"{MeshMidSurface.Rejected} appurtenances failed planar shape extraction and fell back to "
                                + "their convex hull - these can be confidently wrong, e.g. an L-shaped hot-rolled column serialised as "
                                + "one connected web over both flange planes projects to a cube");
            }

            // Counts are taken after invalid elements were removed.
            res.Log.Add($"Analytical model: {res.Elements.Count(e => e.Kind == Kind.Wall)} walls, " +
                        $"{res.Elements.Count(e => e.Kind == Kind.Slab)} slabs, " +
                        $"{res.Elements.Count(e => e.Kind == Kind.Column)} columns, {res.Elements.Count(e => e.Kind == Kind.Beam)} beams");
            res.Log.Add($"Rebar mass: {res.RebarMassKg:0.0} kg over {res.SlabAreaM2:0.0} m^2 of floor " +
                        $"({res.RebarPerSlabM2:0} kg/m^2 of floor, {res.RebarPerFloorAndWallM2:0} kg/m^2 of floor and wall)");
            // The shared percentage guards against zero plan nodes; e.g. 40 shared of 160 nodes
            // prints 25.0 %.
            res.Log.Add($"Grid snap: {res.Levels} levels, {res.PlanNodes} plan nodes, {res.SharedNodes} shared " +
                        $"({(res.PlanNodes > 0 ? 100.0 * res.SharedNodes / res.PlanNodes : 0.0):0.0} %)");
            // VerticalEnds already excludes free ends, so this percentage compares supported ends
            // only with ends that found any slab or beam.
            res.Log.Add($"Vertical ends on a slab or beam: {res.VerticalEndsOnSlab} of {res.VerticalEnds}, " +
                        $"free ends: {res.FreeEnds} " +
                        $"({(res.VerticalEnds > 0 ? 100.0 * res.VerticalEndsOnSlab / res.VerticalEnds : 0.0):0.0} %)");
            return res;
        }

        // -------------------------------------------------------------------------------------------
        // Classification
        // -------------------------------------------------------------------------------------------
        private static string TypeLabel(SolidAssignment a)
        {
            // Only solids whose property is a SolidProperty carry a type label; any other property
            // yields an empty label.
            string s = (a.Property as Valdelio.Core.Properties.SolidProperty)?.TypeLabel;
            if (string.IsNullOrEmpty(s)) return string.Empty;
            // Keeps the text before the first colon, e.g. "IfcWall:Exterior" gives "IfcWall". A
            // colon at the very start keeps the whole string.
            int colon = s.IndexOf(':');
            return (colon > 0 ? s[..colon] : s).Trim();
        }

        /// <summary>
        /// Exact match of the whole label, ignoring case, so subtypes not listed by name are not
        /// recognised here.
        /// </summary>
        private static bool Is(string label, string kind) => label.Equals(kind, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// IfcMember counts as a beam whatever its direction. Only unlabelled or unrecognised
        /// solids are classified by shape.
        /// </summary>
        private static Kind ClassifyType(SolidAssignment a)
        {
            // Reinforcement is not an element: its mass is summed instead.
            if (IsRebar(a)) return Kind.None;
            string label = TypeLabel(a);
            if (Is(label, "IfcWall") || Is(label, "IfcWallStandardCase")) return Kind.Wall;
            if (Is(label, "IfcSlab") || Is(label, "IfcSlabElementedCase") || Is(label, "IfcSlabStandardCase")) return Kind.Slab;
            if (Is(label, "IfcColumn")) return Kind.Column;
            if (Is(label, "IfcBeam") || Is(label, "IfcMember")) return Kind.Beam;
            // Untyped solids fall back to the shape itself.
            return ClassifyShape(a.Geometry);
        }

        // A slender extrusion (at least three times longer than its profile) is a column when vertical, otherwise a beam.
        private static Kind ClassifyShape(SolidGeometry g, int depth = 0)
        {
            // Instances nest, so depth stops the recursion after five levels and treats deeper
            // solids as unclassified.
            if (g == null || depth > 4) return Kind.None;
            if (g is ExtrudedGeometry ex)
            {
                double axial = Length(ex.Extrusion);
                double maxFace = ProfileMaxExtent(ex);
                if (axial <= 0 || maxFace <= 0) return Kind.None;
                // Slenderness test: an extrusion 3000 long with a 300-wide profile passes (3000 >=
                // 900), while one 800 long does not.
                if (axial < maxFace * 3.0) return Kind.None;
                var dir = new Vector3d(ex.Extrusion.X, ex.Extrusion.Y, ex.Extrusion.Z);
                if (!dir.Unitize()) return Kind.None;
                // A unit direction with |z| above 0.7 lies within about 45 degrees of vertical.
                // For example (0,0,1) gives a column, and (1,0,0.5) normalised, with z about 0.45,
                // gives a beam.
                return Math.Abs(dir.Z) > 0.7 ? Kind.Column : Kind.Beam;
            }
            if (g is InstanceGeometry ins) return ClassifyShape(ins.Definition, depth + 1);
            return Kind.None;
        }

        /// <summary>
        /// Larger side of the first loop's bounding rectangle in profile coordinates. Bulges and
        /// other loops are ignored, and an empty profile gives 0.
        /// </summary>
        private static double ProfileMaxExtent(ExtrudedGeometry ex)
        {
            if (ex?.Loops == null || ex.Loops.Count == 0) return 0;
            var loop = ex.Loops[0];
            if (loop == null || loop.Count == 0) return 0;
            double minU = double.MaxValue, maxU = double.MinValue, minV = double.MaxValue, maxV = double.MinValue;
            foreach (var p in loop)
            {
                if (p.U < minU) minU = p.U;
                if (p.U > maxU) maxU = p.U;
                if (p.V < minV) minV = p.V;
                if (p.V > maxV) maxV = p.V;
            }
            return Math.Max(maxU - minU, maxV - minV);
        }

        private static double Length(Vector3 v) => Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z);

        // -------------------------------------------------------------------------------------------
        // Axis-only elements: columns and beams.
        // -------------------------------------------------------------------------------------------
        private static double MinExtent(SolidGeometry g, int depth = 0)
        {
            // Returns the larger profile extent of the underlying extrusion, following instance
            // definitions. Other geometry, or anything past five nesting levels, gives 0.
            if (g == null || depth > 4) return 0;
            if (g is InstanceGeometry ins) return MinExtent(ins.Definition, depth + 1);
            if (!(g is ExtrudedGeometry ex)) return 0;
            return ProfileMaxExtent(ex);
        }

        /// <summary>Net profile area of an extrusion: the first loop minus the others, never negative.</summary>
        private static double ProfileArea(SolidGeometry g, int depth = 0)
        {
            if (g == null || depth > 4) return 0;
            if (g is InstanceGeometry ins) return ProfileArea(ins.Definition, depth + 1);
            if (!(g is ExtrudedGeometry ex) || ex.Loops == null || ex.Loops.Count == 0) return 0;
            double area = Math.Abs(LoopArea(ex.Loops[0]));
            // Example: a 400 x 400 outer loop with a 200 x 200 hole gives 160000 - 40000 = 120000;
            // holes adding up to more than the outline clamp the result to 0.
            for (int i = 1; i < ex.Loops.Count; i++)
                area -= Math.Abs(LoopArea(ex.Loops[i]));
            return area > 0 ? area : 0;
        }

        /// <summary>Centreline of an extrusion, from its profile centre along the extrusion vector.</summary>
        private static LineCurve AxisSegment(SolidGeometry g, int depth = 0)
        {
            if (g == null || depth > 4) return null;
            // The definition's axis is built in its own frame and carried into model space by the
            // instance's axes and origin. A transform that collapses it to a point yields no axis.
            if (g is InstanceGeometry ins)
            {
                var sub = AxisSegment(ins.Definition, depth + 1);
                if (sub == null) return null;
                var xf = InstanceTransform(ins);
                var s = sub.PointAtStart;
                var e = sub.PointAtEnd;
                s.Transform(xf);
                e.Transform(xf);
                if (s.DistanceTo(e) <= 1e-9) return null;
                return new LineCurve(s, e);
            }
            if (!(g is ExtrudedGeometry ex)) return null;
            // The profile centre in (U, V) is placed in 3D through the extrusion origin and its X
            // and Y axes, and the axis runs the full extrusion vector from there.
            var c = ProfileCentre(ex);
            if (!c.HasValue) return null;
            var org = new Point3d(ex.Origin.X, ex.Origin.Y, ex.Origin.Z);
            var xa = new Vector3d(ex.XAxis.X, ex.XAxis.Y, ex.XAxis.Z);
            var ya = new Vector3d(ex.YAxis.X, ex.YAxis.Y, ex.YAxis.Z);
            var ext = new Vector3d(ex.Extrusion.X, ex.Extrusion.Y, ex.Extrusion.Z);
            var start = org + xa * c.Value.X + ya * c.Value.Y;
            var end = start + ext;
            if (start.DistanceTo(end) <= 1e-9) return null;
            return new LineCurve(start, end);
        }

        /// <summary>Area-weighted centroid of the first loop - the reference line, not the steel's own extent.</summary>
        private static Point2d? ProfileCentre(ExtrudedGeometry ex)
        {
            if (ex?.Loops == null || ex.Loops.Count == 0) return default;
            var loop = ex.Loops[0];
            if (loop == null || loop.Count < 2) return null;
            // A two-point profile is treated as a segment whose midpoint is the centre.
            if (loop.Count == 2)
                return new Point2d((loop[0].U + loop[1].U) / 2, (loop[0].V + loop[1].V) / 2);
            // Shoelace accumulation: s is twice the signed area, and cu and cv are the centroid
            // moments, so dividing them by 3s gives the centroid. For the square
            // (0,0),(2,0),(2,2),(0,2), s = 8 and cu = cv = 24, giving the centre (1,1). Reversed
            // winding flips every sign and gives the same point.
            double s = 0, cu = 0, cv = 0;
            for (int i = 0; i < loop.Count; i++)
            {
                var p = loop[i];
                var q = loop[(i + 1) % loop.Count];
                double w = p.U * q.V - q.U * p.V;
                s += w;
                cu += (p.U + q.U) * w;
                cv += (p.V + q.V) * w;
            }
            if (Math.Abs(s) < 1e-12)
            {
                // Degenerate (collinear) loop: fall back to the vertex centroid.
                double mu = 0, mv = 0;
                foreach (var p in loop) { mu += p.U; mv += p.V; }
                return new Point2d(mu / loop.Count, mv / loop.Count);
            }
            return new Point2d(cu / (3 * s), cv / (3 * s));
        }

        /// <summary>
        /// Puts the instance's X, Y and Z axes in the first three columns and its origin O in the
        /// translation column, so a definition point (u, v, w) maps to O + uX + vY + wZ.
        /// </summary>
        private static Transform InstanceTransform(InstanceGeometry ins)
        {
            var xf = Transform.Identity;
            xf.M00 = ins.X.X; xf.M10 = ins.X.Y; xf.M20 = ins.X.Z;
            xf.M01 = ins.Y.X; xf.M11 = ins.Y.Y; xf.M21 = ins.Y.Z;
            xf.M02 = ins.Z.X; xf.M12 = ins.Z.Y; xf.M22 = ins.Z.Z;
            xf.M03 = ins.O.X; xf.M13 = ins.O.Y; xf.M23 = ins.O.Z;
            return xf;
        }

        /// <summary>
        /// Substring match on the label, ignoring case, so any label containing "rebar" or
        /// "reinforc" counts, including IfcReinforcingBar and IfcReinforcingMesh.
        /// </summary>
        private static bool IsRebar(SolidAssignment a)
        {
            string label = TypeLabel(a);
            return label.IndexOf("rebar", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   label.IndexOf("reinforc", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // -------------------------------------------------------------------------------------------
        // Point gathering (vertices of every body piece, transformed into model space)
        // -------------------------------------------------------------------------------------------
        private static void CollectVertices(SolidGeometry g, List<Point3d> pts, Func<SolidGeometry, GeometryBase> convert,
            Dictionary<int, List<Point3d>> cache)
        {
            // Appends rather than clears, so the points of compound parts accumulate into one
            // list.
            if (g == null) return;
            switch (g)
            {
                // Native mesh and polyhedral vertices are copied directly, without conversion.
                case MeshGeometry mesh:
                    foreach (var v in mesh.Vertices)
                        pts.Add(new Point3d(v.X, v.Y, v.Z));
                    break;
                case PolyhedralBrepGeometry brep:
                    foreach (var v in brep.Vertices)
                        pts.Add(new Point3d(v.X, v.Y, v.Z));
                    break;
                case ExtrudedGeometry ex:
                    CollectExtrusionVertices(ex, pts);
                    break;
                case CompoundGeometry comp:
                    foreach (var part in comp.Parts)
                        CollectVertices(part, pts, convert, cache);
                    break;
                // Definition vertices are gathered once per DefinitionKey, and that cached list
                // serves every later instance with the same key.
                case InstanceGeometry inst:
                    if (!cache.TryGetValue(inst.DefinitionKey, out var local))
                    {
                        local = new List<Point3d>();
                        CollectVertices(inst.Definition, local, convert, cache);
                        cache[inst.DefinitionKey] = local;
                    }

                    var xf = SolidGeometryConvert.ToRhinoTransform(inst);
                    foreach (var p in local)
                    {
                        p.Transform(xf);
                        pts.Add(p);
                    }
                    break;
                default:
                {
                    // Any other geometry goes through the converter. A piece whose conversion
                    // throws contributes no points, and the helper ignores a null result.
                    GeometryBase conv = null;
                    try
                    {
                        conv = convert(g);
                    }
                    catch
                    {
                        /* skip this piece */
                    }

                    CollectGeometryBaseVertices(conv, pts);
                    break;
                }
            }
        }

        /// <summary>
        /// Each profile vertex is placed at both ends of the extrusion, so a loop of n vertices
        /// gives 2n points, plus two more for each bulged edge.
        /// </summary>
        private static void CollectExtrusionVertices(ExtrudedGeometry ex, List<Point3d> pts)
        {
            var origin = new Point3d(ex.Origin.X, ex.Origin.Y, ex.Origin.Z);
            var xAxis = new Vector3d(ex.XAxis.X, ex.XAxis.Y, ex.XAxis.Z);
            var yAxis = new Vector3d(ex.YAxis.X, ex.YAxis.Y, ex.YAxis.Z);
            var extrusion = new Vector3d(ex.Extrusion.X, ex.Extrusion.Y, ex.Extrusion.Z);

            foreach (var loop in ex.Loops)
            {
                int n = loop.Count;
                for (int i = 0; i < n; i++)
                {
                    var v = loop[i];
                    var b = origin + xAxis * v.U + yAxis * v.V;
                    pts.Add(b);
                    pts.Add(b + extrusion);

                    // A bulged (arc) edge bows outside the straight chord; add the arc midpoint so the extents cover it.
                    if (Math.Abs(v.Bulge) < 1.0e-12 || n < 2) continue;
                    var next = loop[(i + 1) % n];
                    double dU = next.U - v.U;
                    double dV = next.V - v.V;
                    double chord = Math.Sqrt(dU * dU + dV * dV);
                    if (chord < 1.0e-12) continue;
                    double perpU = -dV / chord;
                    double perpV = dU / chord;
                    // The sagitta is half the chord times the bulge. A semicircle (bulge 1) on a
                    // chord of 2 bows out 1 from the chord midpoint along the perpendicular (-dV,
                    // dU); a negative bulge bows it to the other side.
                    double sagitta = chord / 2.0 * v.Bulge;
                    double mU = (v.U + next.U) / 2.0 + perpU * sagitta;
                    double mV = (v.V + next.V) / 2.0 + perpV * sagitta;
                    var mid = origin + xAxis * mU + yAxis * mV;
                    pts.Add(mid);
                    pts.Add(mid + extrusion);
                }
            }
        }

        /// <summary>
        /// Uses real vertices where the conversion exposes them, and falls back to the eight
        /// bounding-box corners otherwise.
        /// </summary>
        private static void CollectGeometryBaseVertices(GeometryBase g, List<Point3d> pts)
        {
            if (g == null) return;
            switch (g)
            {
                case Mesh mesh:
                    pts.AddRange(mesh.Vertices.ToPoint3dArray());
                    break;
                case Brep brep:
                    foreach (var v in brep.Vertices)
                        pts.Add(v.Location);
                    // The count check looks at the whole shared list, so the bounding-box fallback
                    // applies only when no earlier piece added any points either.
                    if (pts.Count == 0) AddBoundingCorners(brep.GetBoundingBox(true), pts);
                    break;
                case Extrusion ex:
                    var eb = ex.ToBrep();
                    if (eb != null)
                        foreach (var v in eb.Vertices)
                            pts.Add(v.Location);
                    if (pts.Count == 0) AddBoundingCorners(ex.GetBoundingBox(true), pts);
                    break;
                default:
                    AddBoundingCorners(g.GetBoundingBox(true), pts);
                    break;
            }
        }

        private static void AddBoundingCorners(BoundingBox bb, List<Point3d> pts)
        {
            if (bb.IsValid) pts.AddRange(bb.GetCorners());
        }

        // -------------------------------------------------------------------------------------------
        // Geometry primitives
        // -------------------------------------------------------------------------------------------
        private static Vector3d PrincipalHorizontalAxis(List<Point3d> pts, out Point3d centroid)
        {
            // Centroid of all points. The only caller is reached from Build with at least four
            // points, so the division is never by zero.
            double cx = 0, cy = 0, cz = 0;
            foreach (var p in pts)
            {
                cx += p.X;
                cy += p.Y;
                cz += p.Z;
            }

            cx /= pts.Count;
            cy /= pts.Count;
            cz /= pts.Count;
            centroid = new Point3d(cx, cy, cz);

            // Second moments are taken in plan only; Z is ignored, so the result is always
            // horizontal.
            double sxx = 0, sxy = 0, syy = 0;
            foreach (var p in pts)
            {
                double dx = p.X - cx, dy = p.Y - cy;
                sxx += dx * dx;
                sxy += dx * dy;
                syy += dy * dy;
            }

            // An isotropic spread, such as a square's corners, has no preferred direction, so
            // world X is used.
            if (Math.Abs(sxy) < 1e-12 && Math.Abs(sxx - syy) < 1e-12) return Vector3d.XAxis;
            // Major axis of the 2x2 covariance, at half of atan2(2·sxy, sxx − syy). Points along y
            // = x give sxx = syy and sxy > 0, so the angle is 45 degrees.
            double angle = 0.5 * Math.Atan2(2.0 * sxy, sxx - syy);
            var v = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0);
            v.Unitize();
            return v;
        }

        /// <summary>
        /// Extents along u and v are measured relative to c, while the z extents stay absolute.
        /// </summary>
        private static void ProjectExtents(List<Point3d> pts, Point3d c, Vector3d u, Vector3d v,
            out double uMin, out double uMax, out double vMin, out double vMax, out double zMin, out double zMax)
        {
            uMin = vMin = zMin = double.MaxValue;
            uMax = vMax = zMax = double.MinValue;
            foreach (var p in pts)
            {
                var d = p - c;
                double du = d * u, dv = d * v;
                if (du < uMin) uMin = du;
                if (du > uMax) uMax = du;
                if (dv < vMin) vMin = dv;
                if (dv > vMax) vMax = dv;
                if (p.Z < zMin) zMin = p.Z;
                if (p.Z > zMax) zMax = p.Z;
            }
        }

        /// <summary>
        /// Representative centreline of a slim three-dimensional body, fitted through the middle of every span the body
        /// occupies. Null when the points cannot support a line (too few, or no single through direction).
        /// </summary>
        public static Curve CentrelineFromPoints(List<Point3d> pts, double tol)
        {
            // Works in any orientation; at least four points are needed.
            if (pts == null || pts.Count < 4) return null;
            var c = Point3d.Origin;
            foreach (var p in pts) c += p;
            c /= pts.Count;

            double xx = 0, xy = 0, xz = 0, yy = 0, yz = 0, zz = 0;
            foreach (var p in pts)
            {
                double x = p.X - c.X, y = p.Y - c.Y, z = p.Z - c.Z;
                xx += x * x; xy += x * y; xz += x * z; yy += y * y; yz += y * z; zz += z * z;
            }
            // Power iteration on the 3x3 scatter matrix: 24 multiplications starting from (1,1,1)
            // converge on the direction of greatest spread. A zero product, when all points
            // coincide, gives no line.
            var d = new Vector3d(1, 1, 1);
            for (int iter = 0; iter < 24; iter++)
            {
                var w = new Vector3d(xx * d.X + xy * d.Y + xz * d.Z,
                                     xy * d.X + yy * d.Y + yz * d.Z,
                                     xz * d.X + yz * d.Y + zz * d.Z);
                if (!w.Unitize()) return null;
                d = w;
            }
            if (!d.IsValid || d.IsZero) return null;

            // Each point gets its station along the axis. maxPerp records the widest radial
            // distance, which later sets the simplification tolerance.
            var samples = new List<(double U, Point3d P)>(pts.Count);
            double maxPerp = 0;
            foreach (var p in pts)
            {
                var r = p - c;
                double du = r * d;
                samples.Add((du, p));
                double perp = (r - d * du).Length;
                if (perp > maxPerp) maxPerp = perp;
            }
            samples.Sort((a, b) => a.U.CompareTo(b.U));

            double span = samples[samples.Count - 1].U - samples[0].U;
            // A body no longer than tol along its main direction has no meaningful axis.
            if (span <= tol) return null;

            // Average the points falling into one slice along the axis - the cross-section at that station - and fit a line through the slices.
            double sliceLen = Math.Max(tol, span * 0.02);
            var slices = new List<Point3d>();
            // Each slice starts at the first unassigned station and takes every station within
            // sliceLen of it. Example: a span of 5000 with tol 1 gives slices up to 100 long, so
            // an evenly spread body yields about 50 averaged section points.
            for (int i = 0; i < samples.Count;)
            {
                int j = i;
                double u0 = samples[i].U;
                var sum = Point3d.Origin;
                int n = 0;
                while (j < samples.Count && samples[j].U - u0 <= sliceLen)
                {
                    sum += samples[j].P;
                    n++;
                    j++;
                }

                slices.Add(sum / n);
                i = j;
            }

            if (slices.Count < 2) return null;
            // Slice centres that stray less than half the body's widest radius from the simplified
            // line are dropped; for maxPerp 200 the tolerance is 100.
            double maxDev = Math.Max(tol, maxPerp * 0.5);
            var fit = FitDp(slices, 0, slices.Count - 1, maxDev);
            // Null when the simplified ends are closer than tol. Two points give a straight
            // LineCurve, and more give a PolylineCurve.
            if (fit.Count < 2 || fit[0].DistanceTo(fit[fit.Count - 1]) < tol) return null;
            return fit.Count == 2 ? new LineCurve(fit[0], fit[1]) : new PolylineCurve(fit);
        }

        /// <summary>
        /// Douglas–Peucker on s[a..b]: keeps both ends and finds the inner point farthest from the
        /// segment, or from s[a] when the segment has no length. If that distance exceeds tol, it
        /// recurses on both halves.
        /// </summary>
        private static List<Point3d> FitDp(List<Point3d> s, int a, int b, double tol)
        {
            var seg = new Line(s[a], s[b]);
            double worst = -1;
            int worstIdx = -1;
            bool degen = seg.Length < 1e-9;
            for (int k = a + 1; k < b; k++)
            {
                double d = degen ? s[a].DistanceTo(s[k]) : s[k].DistanceTo(seg.ClosestPoint(s[k], true));
                if (d > worst)
                {
                    worst = d;
                    worstIdx = k;
                }
            }

            if (worstIdx < 0 || worst <= tol) return new List<Point3d> { s[a], s[b] };
            var left = FitDp(s, a, worstIdx, tol);
            var right = FitDp(s, worstIdx, b, tol);
            // The split point ends the left list and starts the right one, so removing it from the
            // left avoids a duplicate vertex.
            left.RemoveAt(left.Count - 1);
            left.AddRange(right);
            return left;
        }

        /// <summary>
        /// Moves the ends of an axis to new points. A polyline axis keeps its inner vertices, each shifted by a blend of the two
        /// end shifts according to its distance along the axis; anything else becomes a straight line.
        /// </summary>
        private static Curve RetargetAxis(Curve axis, Point3d start, Point3d end)
        {
            // A missing axis, a line or a two-point polyline becomes a plain line between the new
            // ends, and so does a polyline of zero total length.
            if (axis == null) return new LineCurve(start, end);
            if (!(axis is PolylineCurve poly) || poly.PointCount <= 2) return new LineCurve(start, end);
            var pts = new List<Point3d>(poly.PointCount);
            for (int i = 0; i < poly.PointCount; i++) pts.Add(poly.Point(i));
            var startShift = start - pts[0];
            var endShift = end - pts[pts.Count - 1];
            double total = 0;
            var along = new double[pts.Count];
            for (int i = 1; i < pts.Count; i++)
            {
                total += pts[i].DistanceTo(pts[i - 1]);
                along[i] = total;
            }
            if (total < 1e-12) return new LineCurve(start, end);
            // Each vertex moves by startShift·(1 − t) + endShift·t, where t is its arc-length
            // fraction. Example: with vertices at lengths 0, 5 and 10, the start moved by (1,0,0)
            // and the end not moved, the middle vertex moves by (0.5,0,0).
            var moved = new List<Point3d>(pts.Count);
            for (int i = 0; i < pts.Count; i++)
            {
                double t = along[i] / total;
                moved.Add(pts[i] + startShift * (1 - t) + endShift * t);
            }
            return new PolylineCurve(moved);
        }

        /// <summary>
        /// Fallback element from the body's vertices: a vertical mid-plane for a wall, a horizontal mid-plane for a slab,
        /// and an axis for a column or beam, all laid out in the plan frame of the principal horizontal axis.
        /// </summary>
        private static AnalyticalElement BuildFromPoints(Kind kind, SolidAssignment a, List<Point3d> pts)
        {
            // Plan frame: xAxis follows the principal horizontal direction and yAxis is that
            // direction turned 90 degrees, both through the vertex centroid.
            var xAxis = PrincipalHorizontalAxis(pts, out var centroid);
            var yAxis = new Vector3d(-xAxis.Y, xAxis.X, 0);
            ProjectExtents(pts, centroid, xAxis, yAxis, out double uMin, out double uMax, out double vMin, out double vMax,
                out double zMin, out double zMax);
            // length, width and height are the spreads along xAxis, yAxis and Z.
            double length = uMax - uMin;
            double width = vMax - vMin;
            double height = zMax - zMin;

            switch (kind)
            {
                case Kind.Wall:
                {
                    if (length < 1e-6 || height < 1e-6) return null;
                    // The wall plane sits halfway across the width and spans the full length and
                    // height, with the width recorded as thickness. No plan line is set, so such
                    // walls take no part in plan-end snapping.
                    double mid = (vMin + vMax) / 2;
                    var c = centroid + yAxis * mid;
                    var p0 = new Point3d(c.X + xAxis.X * uMin, c.Y + xAxis.Y * uMin, zMin);
                    var p1 = new Point3d(c.X + xAxis.X * uMax, c.Y + xAxis.Y * uMax, zMin);
                    var p2 = new Point3d(p1.X, p1.Y, zMax);
                    var p3 = new Point3d(p0.X, p0.Y, zMax);
                    var area = Quad(p0, p1, p2, p3);
                    if (area == null) return null;
                    return new AnalyticalElement { Kind = kind, Source = a, Area = area, Thickness = width, ZMin = zMin, ZMax = zMax };
                }
                case Kind.Slab:
                {
                    if (length < 1e-6 || width < 1e-6) return null;
                    // The slab is the rotated bounding rectangle at mid height, with the height as
                    // thickness; e.g. z from 2800 to 3000 places it at 2900 with thickness 200.
                    double z = (zMin + zMax) / 2;
                    Point3d PlanPoint(double u, double v) =>
                        new Point3d(centroid.X + xAxis.X * u + yAxis.X * v, centroid.Y + xAxis.Y * u + yAxis.Y * v, z);
                    var area = Quad(PlanPoint(uMin, vMin), PlanPoint(uMax, vMin), PlanPoint(uMax, vMax), PlanPoint(uMin, vMax));
                    if (area == null) return null;
                    return new AnalyticalElement { Kind = kind, Source = a, Area = area, Thickness = height, ZMin = z, ZMax = z };
                }
                case Kind.Column:
                {
                    if (height < 1e-6) return null;
                    // A fitted centreline supplies only the plan position, as the midpoint of its
                    // ends in X and Y. The axis itself always runs vertically from zMin to zMax,
                    // and without a centreline the vertex centroid is used.
                    var line = CentrelineFromPoints(pts, 1.0);
                    var top = line?.PointAtEnd ?? new Point3d(centroid.X, centroid.Y, zMax);
                    var bottom = line != null ? line.PointAtStart : new Point3d(centroid.X, centroid.Y, zMin);
                    double x = (top.X + bottom.X) / 2;
                    double y = (top.Y + bottom.Y) / 2;
                    var axis = new LineCurve(new Point3d(x, y, zMin), new Point3d(x, y, zMax));
                    return new AnalyticalElement { Kind = kind, Source = a, Axis = axis, Thickness = Math.Max(width, 0) };
                }
                default:
                {
                    // Beams first try the fitted centreline. If that fails, a body taller than it
                    // is long becomes a vertical axis through the centroid; otherwise it becomes a
                    // horizontal line along the principal axis at mid height.
                    var centreline = CentrelineFromPoints(pts, 1.0);
                    if (centreline != null)
                        return new AnalyticalElement { Kind = kind, Source = a, Axis = centreline, Thickness = Math.Min(width, height) };
                    if (height > length && height > 1e-6)
                    {
                        var upright = new LineCurve(new Point3d(centroid.X, centroid.Y, zMin), new Point3d(centroid.X, centroid.Y, zMax));
                        return new AnalyticalElement { Kind = kind, Source = a, Axis = upright, Thickness = width };
                    }
                    if (length < 1e-6) return null;
                    double zMid = (zMin + zMax) / 2;
                    var s = new Point3d(centroid.X + xAxis.X * uMin, centroid.Y + xAxis.Y * uMin, zMid);
                    var e = new Point3d(centroid.X + xAxis.X * uMax, centroid.Y + xAxis.Y * uMax, zMid);
                    return new AnalyticalElement { Kind = kind, Source = a, Axis = new LineCurve(s, e), Thickness = Math.Max(width, height) };
                }
            }
        }

        /// <summary>
        /// Wall or slab from its largest vertical (wall) or horizontal (slab) planar face, moved to the middle of the body's
        /// vertices along the face normal. The spread of the vertices along the normal is the thickness.
        /// </summary>
        private static AnalyticalElement BuildFromShapedGeometry(Kind kind, SolidAssignment a, Func<SolidGeometry, GeometryBase> convert,
            List<Point3d> pts)
        {
            // A conversion that throws yields no element, so Build falls back to BuildFromPoints.
            GeometryBase conv;
            try
            {
                conv = convert(a.Geometry);
            }
            catch
            {
                return null;
            }
            // Only Brep and Extrusion results are used; meshes and other types return null here.
            var brep = conv as Brep ?? (conv as Extrusion)?.ToBrep();
            if (brep == null || brep.Faces.Count == 0) return null;

            // The planarity tolerance comes from the active Rhino document, or 0.001 when none is
            // open.
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;
            BrepFace best = null;
            var bestPlane = Plane.Unset;
            double bestArea = 0;
            foreach (var face in brep.Faces)
            {
                if (!face.TryGetPlane(out var plane, tol)) continue;
                double nz = Math.Abs(plane.Normal.Z);
                // Slab faces need a normal within about 18 degrees of vertical (|nz| > 0.95), and
                // wall faces a normal within about 3 degrees of horizontal (|nz| < 0.05).
                if (!(kind == Kind.Slab ? nz > 0.95 : nz < 0.05)) continue;
                double area;
                try
                {
                    area = AreaMassProperties.Compute(face)?.Area ?? 0;
                }
                catch
                {
                    continue;
                }
                if (area > bestArea)
                {
                    bestArea = area;
                    best = face;
                    bestPlane = plane;
                }
            }
            if (best == null || bestArea <= 0) return null;

            var surface = best.DuplicateFace(false);
            if (surface == null) return null;
            var normal = bestPlane.Normal;
            if (!normal.Unitize()) return null;

            // The spread of all body vertices along the face normal gives the thickness, and the
            // face moves to the middle of that spread. Example: vertices from -200 to 0 along the
            // normal move the face by -100 and give a thickness of 200.
            double lo = double.MaxValue, hi = double.MinValue;
            foreach (var p in pts)
            {
                double d = (p - bestPlane.Origin) * normal;
                if (d < lo) lo = d;
                if (d > hi) hi = d;
            }
            // An empty point list leaves the range inverted; zeroing it keeps the face where it
            // is, with thickness 0.
            if (lo > hi)
            {
                lo = 0;
                hi = 0;
            }

            surface.Translate(normal * ((lo + hi) / 2));
            var bb = surface.GetBoundingBox(true);
            var el = new AnalyticalElement
            {
                Kind = kind,
                Source = a,
                Area = surface,
                Thickness = hi - lo,
                ZMin = bb.Min.Z,
                ZMax = bb.Max.Z
            };

            if (kind == Kind.Wall)
            {
                // dir is the normal turned in plan, i.e. the horizontal run of the wall. The plan
                // line spans the vertices' extent along it, passes through the mid-plane and lies
                // at z = 0.
                var dir = new Vector3d(normal.Y, -normal.X, 0);
                if (dir.Unitize())
                {
                    double from = double.MaxValue, to = double.MinValue;
                    var origin = bestPlane.Origin;
                    foreach (var p in pts)
                    {
                        double d = (p - origin) * dir;
                        if (d < from) from = d;
                        if (d > to) to = d;
                    }
                    var mid = origin + normal * ((lo + hi) / 2);
                    el.PlanA = new Point3d(mid.X + dir.X * from, mid.Y + dir.Y * from, 0);
                    el.PlanB = new Point3d(mid.X + dir.X * to, mid.Y + dir.Y * to, 0);
                    el.HasPlanLine = true;
                }
            }
            return el;
        }

        /// <summary>Outer and inner boundary polylines of a slab's first face; false when it has no usable outer loop.</summary>
        private static bool TryGetSlabLoops(Brep brep, out Polyline outer, out List<Polyline> inner)
        {
            outer = null;
            inner = new List<Polyline>();
            // Only the first face is read, so a slab Brep with several faces contributes only that
            // face's outline to vertex snapping.
            if (brep == null || brep.Faces.Count == 0) return false;
            foreach (var loop in brep.Faces[0].Loops)
            {
                var curve = loop.To3dCurve();
                if (curve == null) continue;
                // Curves that are not already polylines are approximated. Loops with fewer than
                // four points, less than a closed triangle, are skipped.
                if (!curve.TryGetPolyline(out var pl))
                {
                    var approx = curve.ToPolyline(0, 0, 0.1, 0, 0, 10, 0, 0, true);
                    if (approx == null || !approx.TryGetPolyline(out pl)) continue;
                }
                if (pl.Count < 4) continue;
                // If there are several outer loops, the last one wins; every other loop is treated
                // as a hole.
                if (loop.LoopType == BrepLoopType.Outer) outer = pl;
                else inner.Add(pl);
            }
            return outer != null;
        }

        /// <summary>Planar Brep from an outer loop and its holes, all flattened to the given elevation.</summary>
        private static Brep PlanarBrepFromLoops(Polyline outer, List<Polyline> holes, double z, double tol)
        {
            try
            {
                var curves = new List<Curve>();
                // Copies are flattened to z and closed by repeating the first point, so the input
                // polylines stay untouched.
                var ring = new Polyline(outer);
                for (int i = 0; i < ring.Count; i++)
                    ring[i] = new Point3d(ring[i].X, ring[i].Y, z);
                if (!ring.IsClosed) ring.Add(ring[0]);
                curves.Add(ring.ToNurbsCurve());
                foreach (var hole in holes ?? new List<Polyline>())
                {
                    var flat = new Polyline(hole);
                    for (int i = 0; i < flat.Count; i++)
                        flat[i] = new Point3d(flat[i].X, flat[i].Y, z);
                    if (!flat.IsClosed) flat.Add(flat[0]);
                    curves.Add(flat.ToNurbsCurve());
                }
                // Only the first planar Brep is returned. Any exception gives null, so callers
                // keep the previous surface.
                var breps = Brep.CreatePlanarBreps(curves, tol);
                return breps != null && breps.Length != 0 ? breps[0] : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Bilinear surface through four corners in order; null when the surface cannot be made.
        /// </summary>
        private static Brep Quad(Point3d a, Point3d b, Point3d c, Point3d d) =>
            NurbsSurface.CreateFromCorners(a, b, c, d)?.ToBrep();

        /// <summary>Moves, turns and (between 0.8 and 1.25) scales a plan line onto its snapped ends.</summary>
        private static Transform TruncatedAlignment(Point3d fromA, Point3d fromB, Point2d toA, Point2d toB)
        {
            var from = new Vector3d(fromB.X - fromA.X, fromB.Y - fromA.Y, 0);
            var to = new Vector3d(toB.X - toA.X, toB.Y - toA.Y, 0);
            double lFrom = from.Length, lTo = to.Length;
            // A zero-length source or target line gives no direction, so only A is moved onto toA.
            if (lFrom < 1e-9 || lTo < 1e-9)
                return Transform.Translation(new Vector3d(toA.X - fromA.X, toA.Y - fromA.Y, 0));
            double scale = lTo / lFrom;
            // A large change of length is not applied as a scale.
            if (scale < 0.8 || scale > 1.25) scale = 1;
            // The rotation is the plan angle from the source line to the target line.
            double angle = Math.Atan2(to.Y, to.X) - Math.Atan2(from.Y, from.X);
            var toOrigin = Transform.Translation(new Vector3d(-fromA.X, -fromA.Y, 0));
            var resize = Transform.Scale(Plane.WorldXY, scale, scale, 1);
            var spin = Transform.Rotation(angle, Vector3d.ZAxis, Point3d.Origin);
            var toTarget = Transform.Translation(new Vector3d(toA.X, toA.Y, 0));
            // Applied right to left: move fromA to the origin, scale in plan, rotate about Z, then
            // move to toA. Example: a 1000-long line aligned to a 1100-long one scales by 1.1.
            // Aligned to a 1500-long one, the ratio 1.5 is out of range, so the line only turns
            // and moves, and its B end stays 500 short of toB.
            return toTarget * spin * resize * toOrigin;
        }

        /// <summary>
        /// Greedy clustering of plan points: every point joins the first node within tol, otherwise it starts one, and each node is the
        /// running average of its points. Returns the per-point node position plus the node and shared-node counts.
        /// </summary>
        private static Point2d[] SnapToGrid(List<Point2d> pts, double tol, out int nodes, out int shared)
        {
            // Buckets hold point indices by cell. Each point searches its own cell and the eight
            // neighbouring cells for a node within tol, reached through the nodes of the points
            // stored there.
            double cell = Math.Max(tol, 1.0e-6);
            var grid = new Dictionary<long, List<int>>();
            var nd = new List<Point2d>();
            var cnt = new List<int>();
            var idx = new int[pts.Count];
            for (int i = 0; i < pts.Count; i++)
            {
                var p = pts[i];
                // Distinct cells can share a HashCell key, which only adds candidates, because the
                // distance is rechecked.
                long cx = (long)Math.Floor(p.X / cell);
                long cy = (long)Math.Floor(p.Y / cell);
                int hit = -1;
                for (long dx = -1; dx <= 1 && hit < 0; dx++)
                    for (long dy = -1; dy <= 1 && hit < 0; dy++)
                        if (grid.TryGetValue(HashCell(cx + dx, cy + dy), out var bucket))
                            foreach (int n in bucket)
                            {
                                int c = idx[n];
                                if (c >= 0 && nd[c].DistanceTo(p) <= tol) { hit = c; break; }
                            }
                if (hit < 0)
                {
                    nd.Add(p);
                    cnt.Add(1);
                    hit = nd.Count - 1;
                }
                else
                {
                    var q = nd[hit];
                    int c = cnt[hit];
                    // Running mean: a node at (0,0) with one point that takes (300,0) becomes
                    // (150,0) with count 2.
                    nd[hit] = new Point2d((q.X * c + p.X) / (c + 1), (q.Y * c + p.Y) / (c + 1));
                    cnt[hit] = c + 1;
                }

                idx[i] = hit;
                var key = HashCell(cx, cy);
                if (!grid.TryGetValue(key, out var list))
                {
                    list = new List<int>();
                    grid[key] = list;
                }
                list.Add(i);
            }

            // Every point reports its node's final position, so earlier members also follow later
            // averaging. Example with tol 500: (0,0), (300,0), (900,0) give nodes (150,0) and
            // (900,0), so nodes = 2 and shared = 1.
            var result = new Point2d[pts.Count];
            for (int i = 0; i < pts.Count; i++) result[i] = nd[idx[i]];
            nodes = nd.Count;
            shared = cnt.Count(c => c >= 2);
            return result;
        }

        /// <summary>
        /// Levels for a model: cluster the slab elevations at the level tolerance, average each cluster, keep the clusters with
        /// enough members (all of them if none has), merge neighbours still within the tolerance, ordered from the bottom up.
        /// </summary>
        private static List<double> ClusterLevels(List<double> values, double tol)
        {
            if (values.Count == 0) return new List<double>();
            var sorted = new List<double>(values);
            sorted.Sort();
            var clusters = new List<double>();
            var clusterCounts = new List<int>();
            // Sorted values join the current cluster while within tol of its first value, not its
            // last, so a cluster never spans more than tol.
            double head = sorted[0], sum = sorted[0];
            int n = 1;
            for (int i = 1; i < sorted.Count; i++)
            {
                if (sorted[i] - head <= tol) { sum += sorted[i]; n++; continue; }
                clusters.Add(sum / n);
                clusterCounts.Add(n);
                head = sorted[i];
                sum = sorted[i];
                n = 1;
            }
            clusters.Add(sum / n);
            clusterCounts.Add(n);

            // A cluster needs at least 3 members, or 1 % of all values when that is more; e.g. 800
            // slabs need 8.
            int minCount = Math.Max(3, values.Count / 100);
            var kept = clusters.Where((level, i) => clusterCounts[i] >= minCount).ToList();
            // If no cluster qualifies, every cluster is kept rather than returning no levels.
            if (kept.Count == 0) kept = clusters;

            var levels = new List<double>();
            foreach (double z in kept)
            {
                // Averages of adjacent clusters can fall within tol of each other. Values 0, 400
                // and 600 with tol 500 form clusters at 200 and 600, which merge to 400.
                if (levels.Count > 0 && z - levels[levels.Count - 1] <= tol)
                    levels[levels.Count - 1] = (levels[levels.Count - 1] + z) / 2;
                else
                    levels.Add(z);
            }
            return levels;
        }

        /// <summary>
        /// Mid-surface plates of a meshed or polyhedral wall or slab.
        /// </summary>
        private static bool TryExtractMeshElements(Kind kind, SolidAssignment a, Func<SolidGeometry, GeometryBase> convert,
            Options options, List<AnalyticalElement> elements)
        {
            // Native meshes yield mesh plates and polyhedral Breps yield surface plates; any other
            // geometry is not handled here.
            MeshMidSurface.Output? output = a.Geometry is MeshGeometry
                ? MeshMidSurface.Output.Mesh
                : a.Geometry is PolyhedralBrepGeometry
                    ? MeshMidSurface.Output.Surface
                    : (MeshMidSurface.Output?)null;
            if (output == null) return false;
            Mesh mesh = null;
            try
            {
                var conv = convert(a.Geometry);
                // The converted body is used as a mesh, with a Brep meshed coarsely when needed. A
                // conversion that throws, or a mesh with fewer than four faces, returns false so
                // Build tries the other paths.
                mesh = conv as Mesh ?? ToMesh(conv as Brep);
            }
            catch { }
            if (mesh == null || mesh.Faces.Count < 4) return false;

            List<MeshMidSurface.Plate> plates;
            try
            {
                // An extraction that throws is treated as producing no plates.
                plates = MeshMidSurface.Extract(mesh, options.PlateTolerance, options.MaxPlateThickness, output.Value);
            }
            catch { return false; }
            if (plates.Count == 0) return false;

            int emitted = 0;
            foreach (var plate in plates)
            {
                var surface = plate.Geometry;
                if (surface == null || !surface.IsValid) continue;
                var bb = surface.GetBoundingBox(true);
                if (!bb.IsValid) continue;
                // Plate orientation overrides the solid's kind: |nz| above 0.7 makes a slab and
                // below 0.3 a wall, so a slab solid can emit wall plates. In between, the original
                // kind stays.
                double nz = Math.Abs(plate.Normal.Z);
                // Kind revealed by the plate's orientation.
                var revealed = nz > 0.7 ? Kind.Slab : (nz < 0.3 ? Kind.Wall : kind);
                var el = new AnalyticalElement
                {
                    Kind = revealed,
                    Source = a,
                    Area = plate.Surface,
                    AreaMesh = plate.SurfaceMesh,
                    Thickness = plate.Thickness,
                    ZMin = bb.Min.Z,
                    ZMax = bb.Max.Z
                };
                // Only walls get a plan line, taken from the plate's bounding box.
                if (revealed == Kind.Wall) SetPlanLine(el, plate.Normal, bb);
                elements.Add(el);
                emitted++;
            }
            // False only when no plate was usable, and in that case nothing was added to the list.
            return emitted > 0;
        }

        private static void SetPlanLine(AnalyticalElement el, Vector3d normal, BoundingBox bb)
        {
            // The plan line runs through the bounding-box centre along the wall's run, spanning
            // the box corners projected onto it, at z = 0.
            var dir = new Vector3d(normal.Y, -normal.X, 0);
            if (!dir.Unitize()) return;
            var c = bb.Center;
            double lo = double.MaxValue, hi = double.MinValue;
            foreach (var p in bb.GetCorners())
            {
                double d = (p - c) * dir;
                if (d < lo) lo = d;
                if (d > hi) hi = d;
            }
            el.PlanA = new Point3d(c.X + dir.X * lo, c.Y + dir.Y * lo, 0);
            el.PlanB = new Point3d(c.X + dir.X * hi, c.Y + dir.Y * hi, 0);
            el.HasPlanLine = true;
        }

        private static double AreaSquare(Brep b)
        {
            try { return AreaMassProperties.Compute(b)?.Area ?? 0; }
            catch { return 0; }
        }

        /// <summary>
        /// Measures the Brep when present, otherwise the mesh; any failure counts as zero area.
        /// </summary>
        private static double AreaSquare(AnalyticalElement el)
        {
            try
            {
                if (el.Area != null) return AreaMassProperties.Compute(el.Area)?.Area ?? 0;
                // A mesh plate carries no surface, so its face area is measured instead.
                if (el.AreaMesh != null) return AreaMassProperties.Compute(el.AreaMesh)?.Area ?? 0;
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Coarse meshes of every Brep face are joined into one mesh; null when nothing could be
        /// meshed.
        /// </summary>
        private static Mesh ToMesh(Brep brep)
        {
            if (brep == null) return null;
            var mesh = new Mesh();
            var parts = Mesh.CreateFromBrep(brep, MeshingParameters.Coarse);
            if (parts == null) return null;
            foreach (var part in parts)
                if (part != null) mesh.Append(part);
            return mesh.Faces.Count > 0 ? mesh : null;
        }

        /// <summary>
        /// Transforms whichever area representations exist; the axis is not touched.
        /// </summary>
        private static void TransformGeometry(AnalyticalElement el, Transform xform)
        {
            el.Area?.Transform(xform);
            el.AreaMesh?.Transform(xform);
        }

        private static void TranslateGeometry(AnalyticalElement el, double dx, double dy, double dz)
        {
            el.Area?.Translate(dx, dy, dz);
            el.AreaMesh?.Translate(dx, dy, dz);
        }

        /// <summary>
        /// Geometry must exist, be valid and have a finite bounding box within 1e8 of the origin on
        /// every axis, and an axis must be at least 1e-6 long.
        /// </summary>
        private static bool HasValidExtent(AnalyticalElement el)
        {
            GeometryBase g = el.AreaGeometry ?? el.Axis;
            if (g == null || !g.IsValid) return false;
            var bb = g.GetBoundingBox(true);
            if (!bb.IsValid) return false;
            // Non-finite or far-out coordinates inside otherwise valid geometry.
            foreach (double c in new[] { bb.Min.X, bb.Min.Y, bb.Min.Z, bb.Max.X, bb.Max.Y, bb.Max.Z })
                if (double.IsNaN(c) || double.IsInfinity(c) || Math.Abs(c) > 1.0e8) return false;
            // A zero-length member is not an element.
            if (el.Axis != null && el.Axis.GetLength() < 1e-6) return false;
            return true;
        }

        // -------------------------------------------------------------------------------------------
        // Reinforcement volume
        // -------------------------------------------------------------------------------------------
        private static double ProxyVolume(SolidGeometry g, Func<SolidGeometry, GeometryBase> convert, Dictionary<int, double> cache)
        {
            // Volume in cubic model units. Extrusions are computed from their profile and
            // compounds sum their parts. Instances are measured once per definition key, and that
            // value is reused for every placement.
            switch (g)
            {
                case null:
                    return 0;
                case ExtrudedGeometry ex:
                    return ExtrusionVolume(ex);
                case CompoundGeometry comp:
                {
                    double sum = 0;
                    foreach (var part in comp.Parts)
                        sum += ProxyVolume(part, convert, cache);
                    return sum;
                }
                case InstanceGeometry inst:
                {
                    if (!cache.TryGetValue(inst.DefinitionKey, out var volume))
                    {
                        volume = ProxyVolume(inst.Definition, convert, cache);
                        cache[inst.DefinitionKey] = volume;
                    }
                    return volume;
                }
                default:
                    return ConvertedVolume(g, convert);
            }
        }

        /// <summary>
        /// Deferred IFC geometry first tries the swept-disk volume, which needs no Brep. Only when
        /// that has no value is the piece converted and measured, and any conversion or measurement
        /// failure counts as zero.
        /// </summary>
        private static double ConvertedVolume(SolidGeometry g, Func<SolidGeometry, GeometryBase> convert)
        {
            if (g is IfcDeferredGeometry deferred)
            {
                var swept = IfcBrepBuilder.SweptDiskVolume(deferred, SolidGeometryConvert.IfcTolerance(deferred));
                if (swept.HasValue) return swept.Value;
            }

            GeometryBase conv;
            try
            {
                conv = convert(g);
            }
            catch
            {
                return 0;
            }

            try
            {
                switch (conv)
                {
                    case Brep brep:
                        return VolumeMassProperties.Compute(brep)?.Volume ?? 0;
                    case Extrusion ex:
                    {
                        var b = ex.ToBrep();
                        if (b == null) return 0;
                        return VolumeMassProperties.Compute(b)?.Volume ?? 0;
                    }
                    case Mesh mesh:
                        return VolumeMassProperties.Compute(mesh)?.Volume ?? 0;
                    default:
                        return 0;
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Net profile area times extrusion length, e.g. a 10 x 10 square profile extruded 1000
        /// gives 100000. A net area of zero or less gives 0, and bulged edges count through
        /// LoopArea.
        /// </summary>
        private static double ExtrusionVolume(ExtrudedGeometry ex)
        {
            if (ex?.Loops == null || ex.Loops.Count == 0) return 0;
            double area = 0;
            for (int i = 0; i < ex.Loops.Count; i++)
            {
                double loopArea = Math.Abs(LoopArea(ex.Loops[i]));
                area += i == 0 ? loopArea : -loopArea;
            }
            if (area <= 0) return 0;
            return area * ex.Extrusion.Length;
        }

        /// <summary>Signed area of a profile loop by the shoelace formula, with each bulged (arc) edge adding its circular segment.</summary>
        private static double LoopArea(IReadOnlyList<ProfileVertex> loop)
        {
            int n = loop?.Count ?? 0;
            if (n < 2) return 0;
            double twice = 0;
            for (int i = 0; i < n; i++)
            {
                var p = loop[i];
                var q = loop[(i + 1) % n];
                twice += p.U * q.V - q.U * p.V;
                if (Math.Abs(p.Bulge) < 1e-12) continue;
                double du = q.U - p.U;
                double dv = q.V - p.V;
                double chord = Math.Sqrt(du * du + dv * dv);
                if (chord < 1e-12) continue;
                // angle = 4·atan(bulge), and the circular segment adds r²(θ − sin θ)/2 to the
                // area, doubled here. A semicircle on a chord of 2 (bulge 1) gives θ = π and r =
                // 1, adding π/2. A negative bulge makes every factor subtract.
                double angle = 4 * Math.Atan(p.Bulge);
                double halfSin = Math.Sin(angle / 2);
                if (Math.Abs(halfSin) < 1e-12) continue;
                double radius = chord / (2 * halfSin);
                twice += radius * radius * (angle - Math.Sin(angle));
            }
            return twice / 2;
        }

        // -------------------------------------------------------------------------------------------
        // Level and grid snapping
        // -------------------------------------------------------------------------------------------
        private static void SnapToLevels(List<AnalyticalElement> elements, Options options, BuildResult res)
        {
            // Roles tag each plan point with what it moves when snapped: a wall plan end, an axis
            // end or a slab outline vertex.
            const int RolePlanA = 0, RolePlanB = 1, RoleAxisStart = 2, RoleAxisEnd = 3, RoleSlabVertex = 4;

            // Levels come from slab mid-elevations. Only when there are no slab areas are the raw
            // bottom and top elevations of all elements clustered instead, with no minimum count
            // and no merging.
            var slabZ = elements.Where(e => e.Kind == Kind.Slab && e.HasArea).Select(e => (e.ZMin + e.ZMax) / 2).ToList();
            var levels = ClusterLevels(slabZ, options.LevelTolerance);
            if (levels.Count == 0)
            {
                var extents = new List<double>();
                foreach (var el in elements)
                {
                    if (el.HasArea)
                    {
                        extents.Add(el.ZMin);
                        extents.Add(el.ZMax);
                    }
                    if (el.Axis != null)
                    {
                        extents.Add(el.Axis.PointAtStart.Z);
                        extents.Add(el.Axis.PointAtEnd.Z);
                    }
                }
                levels = ClusterRawLevels(extents, options.LevelTolerance);
            }

            double minGap = double.MaxValue;
            for (int i = 1; i < levels.Count; i++)
                minGap = Math.Min(minGap, levels[i] - levels[i - 1]);
            // The working tolerance widens to 45 % of the smallest level gap when that is larger.
            // Example: levels 0, 3000 and 6000 with LevelTolerance 500 give 1350.
            double tolerance = levels.Count > 1 ? Math.Max(options.LevelTolerance, minGap * 0.45) : options.LevelTolerance;

            foreach (var el in elements)
            {
                if (el.Kind == Kind.Slab && el.HasArea)
                {
                    double mid = (el.ZMin + el.ZMax) / 2;
                    // Slabs snap with the widened tolerance and are flattened onto the level by a
                    // planar projection. When projection breaks the Brep, the saved copy is moved
                    // vertically by the difference instead.
                    double level = Snap(mid, levels, tolerance);
                    var project = Transform.PlanarProjection(new Plane(new Point3d(0, 0, level), Vector3d.ZAxis));
                    var backup = el.Area?.DuplicateBrep();
                    TransformGeometry(el, project);
                    if (el.Area != null && !el.Area.IsValid)
                    {
                        el.Area = backup;
                        el.Area.Translate(0, 0, level - mid);
                    }
                    el.ZMin = el.ZMax = level;
                }
                else if (el.Kind == Kind.Wall && el.HasArea)
                {
                    double height = el.ZMax - el.ZMin;
                    // Wall ends snap only within the smaller of the tolerance and the wall height.
                    // If the ends land on different levels, the wall is stretched about its bottom
                    // and moved: 100..2900 with levels 0 and 3000 scales by 3000/2800 and shifts
                    // down 100.
                    double bottom = SnapWithin(el.ZMin, height);
                    double top = SnapWithin(el.ZMax, height);
                    if (top - bottom > 1e-6 && height > 1e-6)
                    {
                        double scale = (top - bottom) / height;
                        TransformGeometry(el, Transform.Scale(new Plane(new Point3d(0, 0, el.ZMin), Vector3d.ZAxis), 1, 1, scale));
                        TranslateGeometry(el, 0, 0, bottom - el.ZMin);
                        el.ZMin = bottom;
                        el.ZMax = top;
                    }
                    else
                    {
                        // When both ends land on the same level, the wall moves by the smaller
                        // non-zero offset instead. Example: 2800..3200 near a level at 3000 snaps
                        // both ends to 3000; offsets -200 and 200 give a shift of -200, so the
                        // wall moves up to 3000..3400.
                        double shift = SmallestShift(el.ZMin - bottom, el.ZMax - top);
                        if (shift != 0)
                        {
                            TranslateGeometry(el, 0, 0, -shift);
                            el.ZMin -= shift;
                            el.ZMax -= shift;
                        }
                    }
                }
                else if (el.Axis != null)
                {
                    var start = el.Axis.PointAtStart;
                    var end = el.Axis.PointAtEnd;
                    double height = Math.Abs(start.Z - end.Z);
                    double startZ, endZ;
                    // Columns snap within their own height, like walls; beams snap each end with
                    // the plain LevelTolerance.
                    if (el.Kind == Kind.Column)
                    {
                        startZ = SnapWithin(start.Z, height);
                        endZ = SnapWithin(end.Z, height);
                    }
                    else
                    {
                        startZ = Snap(start.Z, levels, options.LevelTolerance);
                        endZ = Snap(end.Z, levels, options.LevelTolerance);
                    }
                    // If snapping would flatten a member that had a rise, it is shifted by the
                    // smaller offset instead, keeping that rise.
                    if (Math.Abs(startZ - endZ) < 1e-6 && height > 1e-6)
                    {
                        double shift = SmallestShift(start.Z - startZ, end.Z - endZ);
                        startZ = start.Z - shift;
                        endZ = end.Z - shift;
                    }
                    // Columns are rebuilt vertically at the start point's plan position; beams
                    // keep their inner polyline vertices through RetargetAxis.
                    el.Axis = el.Kind == Kind.Column
                        ? new LineCurve(new Point3d(start.X, start.Y, startZ), new Point3d(start.X, start.Y, endZ))
                        : RetargetAxis(el.Axis, new Point3d(start.X, start.Y, startZ), new Point3d(end.X, end.Y, endZ));
                }
            }

            // Parallel lists with one entry per plan point: its owner, its role and, for slab
            // vertices, its index in the outline.
            var planPts = new List<Point2d>();
            var owners = new List<AnalyticalElement>();
            var roles = new List<int>();
            var vertexIndex = new List<int>();
            var outlines = new Dictionary<AnalyticalElement, Polyline>();
            var holes = new Dictionary<AnalyticalElement, List<Polyline>>();
            // Each element contributes by one rule only, checked in this order: a wall plan line,
            // an axis, or the outer loop of a slab's first face.
            foreach (var el in elements)
            {
                if (el.HasPlanLine)
                {
                    planPts.Add(new Point2d(el.PlanA.X, el.PlanA.Y));
                    owners.Add(el);
                    roles.Add(RolePlanA);
                    vertexIndex.Add(-1);
                    planPts.Add(new Point2d(el.PlanB.X, el.PlanB.Y));
                    owners.Add(el);
                    roles.Add(RolePlanB);
                    vertexIndex.Add(-1);
                }
                else if (el.Axis != null)
                {
                    var start = el.Axis.PointAtStart;
                    var end = el.Axis.PointAtEnd;
                    planPts.Add(new Point2d(start.X, start.Y));
                    owners.Add(el);
                    roles.Add(RoleAxisStart);
                    vertexIndex.Add(-1);
                    planPts.Add(new Point2d(end.X, end.Y));
                    owners.Add(el);
                    roles.Add(RoleAxisEnd);
                    vertexIndex.Add(-1);
                }
                else if (el.Kind == Kind.Slab && el.Area != null && TryGetSlabLoops(el.Area, out var outer, out var inner))
                {
                    outlines[el] = outer;
                    holes[el] = inner;
                    // The last outline point repeats the first, so it is skipped here and the
                    // outline is re-closed after snapping.
                    for (int i = 0; i < outer.Count - 1; i++)
                    {
                        planPts.Add(new Point2d(outer[i].X, outer[i].Y));
                        owners.Add(el);
                        roles.Add(RoleSlabVertex);
                        vertexIndex.Add(i);
                    }
                }
            }

            // One clustering covers all roles, so a wall end, a column and a slab corner within
            // PlanTolerance share one node.
            var snapped = SnapToGrid(planPts, options.PlanTolerance, out int nodes, out int shared);

            var wallEnds = new Dictionary<AnalyticalElement, (Point2d A, Point2d B, bool HasA, bool HasB)>();
            for (int i = 0; i < planPts.Count; i++)
            {
                // Wall ends are collected per wall, and a wall moves only when both of its ends
                // were seen.
                if (roles[i] > RolePlanB) continue;
                wallEnds.TryGetValue(owners[i], out var ends);
                if (roles[i] == RolePlanA)
                {
                    ends.A = snapped[i];
                    ends.HasA = true;
                }
                else
                {
                    ends.B = snapped[i];
                    ends.HasB = true;
                }
                wallEnds[owners[i]] = ends;
            }

            foreach (var pair in wallEnds)
            {
                var el = pair.Key;
                var ends = pair.Value;
                // Walls whose snapped ends coincide are left alone, because they would have no
                // length.
                if (!ends.HasA || !ends.HasB || !el.HasArea || ends.A.DistanceTo(ends.B) < 1e-6) continue;
                // Mesh-only walls are moved and turned onto the new ends, and scaled only for a
                // length change between 0.8 and 1.25. Brep walls are rebuilt as a flat rectangle
                // between the snapped ends from ZMin to ZMax, which replaces the face's own
                // outline; the transform is used only if that rebuild fails.
                if (el.Area == null)
                {
                    TransformGeometry(el, TruncatedAlignment(el.PlanA, el.PlanB, ends.A, ends.B));
                    el.PlanA = new Point3d(ends.A.X, ends.A.Y, 0);
                    el.PlanB = new Point3d(ends.B.X, ends.B.Y, 0);
                }
                else
                {
                    var rebuilt = Quad(new Point3d(ends.A.X, ends.A.Y, el.ZMin), new Point3d(ends.B.X, ends.B.Y, el.ZMin),
                        new Point3d(ends.B.X, ends.B.Y, el.ZMax), new Point3d(ends.A.X, ends.A.Y, el.ZMax));
                    if (rebuilt != null && rebuilt.IsValid)
                        el.Area = rebuilt;
                    else
                        el.Area.Transform(TruncatedAlignment(el.PlanA, el.PlanB, ends.A, ends.B));
                    el.PlanA = new Point3d(ends.A.X, ends.A.Y, 0);
                    el.PlanB = new Point3d(ends.B.X, ends.B.Y, 0);
                }
            }

            var slabVertices = new Dictionary<AnalyticalElement, List<(int Index, Point2d Point)>>();
            for (int i = 0; i < planPts.Count; i++)
            {
                if (roles[i] != RoleSlabVertex) continue;
                if (!slabVertices.TryGetValue(owners[i], out var list))
                {
                    list = new List<(int Index, Point2d Point)>();
                    slabVertices[owners[i]] = list;
                }
                list.Add((vertexIndex[i], snapped[i]));
            }

            // Each slab outline takes its snapped vertices, is re-closed and is rebuilt at the
            // slab's level with its holes. If that fails, the unsnapped surface is kept.
            foreach (var pair in slabVertices)
            {
                var el = pair.Key;
                if (!outlines.TryGetValue(el, out var outline)) continue;
                var moved = new Polyline(outline);
                foreach (var (index, point) in pair.Value)
                    if (index >= 0 && index < moved.Count)
                        moved[index] = new Point3d(point.X, point.Y, el.ZMin);
                if (moved.Count > 1) moved[moved.Count - 1] = moved[0];
                var brep = PlanarBrepFromLoops(moved, holes[el], el.ZMin, options.PlanTolerance);
                if (brep != null && brep.IsValid) el.Area = brep;
            }

            // Axis ends are applied one at a time, each reading the axis as the previous update
            // left it, so both ends of a member end up moved. A column's top is forced over its
            // base, so a column follows only its start node in plan.
            for (int i = 0; i < planPts.Count; i++)
            {
                if (roles[i] < RoleAxisStart) continue;
                var el = owners[i];
                if (el.Axis == null) continue;
                var start = el.Axis.PointAtStart;
                var end = el.Axis.PointAtEnd;
                var p = snapped[i];
                if (roles[i] == RoleAxisStart)
                    start = new Point3d(p.X, p.Y, start.Z);
                else
                    end = new Point3d(p.X, p.Y, end.Z);
                if (el.Kind == Kind.Column)
                    end = new Point3d(start.X, start.Y, end.Z);
                // An update that would collapse the member is skipped, keeping the previous axis.
                if (start.DistanceTo(end) < 1e-6) continue;
                el.Axis = el.Kind == Kind.Column ? new LineCurve(start, end) : RetargetAxis(el.Axis, start, end);
            }

            res.Levels = levels.Count;
            res.PlanNodes = nodes;
            res.SharedNodes = shared;
            // Member-to-member matching uses the widened level tolerance and runs after plan
            // snapping, so columns and beams are compared at their snapped positions.
            SnapAxesToEachOther(elements, options, tolerance);
            CountVerticalSupports(elements, options, res, levels);

            // Snaps with the widened tolerance, capped at the element's own extent and never below
            // 1e-6.
            double SnapWithin(double z, double extent) => Snap(z, levels, Math.Min(tolerance, Math.Max(extent, 1e-6)));
        }

        /// <summary>
        /// Lets column ends meet the beams above and below them, then beam ends meet the column ends they sit on.
        /// </summary>
        private static void SnapAxesToEachOther(List<AnalyticalElement> elements, Options options, double levelTolerance)
        {
            // Grid of 2000-unit cells. Lookups scan a point's cell and its eight neighbours, so
            // only lines registered within about one cell in plan are candidates.
            const double cellSize = 2000;
            var beamCells = new Dictionary<long, List<Line>>();
            var columnCells = new Dictionary<long, List<Line>>();

            foreach (var el in elements)
                if (el.Kind == Kind.Beam && el.Axis != null)
                    IndexLine(beamCells, new Line(el.Axis.PointAtStart, el.Axis.PointAtEnd), cellSize, CellKey);

            // Column ends move vertically onto the nearest beam whose closest point lies within
            // PlanTolerance in both X and Y and within the level tolerance in height. Ends with no
            // such beam stay put, and a move that would collapse the column is skipped.
            foreach (var el in elements)
            {
                if (el.Kind != Kind.Column || el.Axis == null) continue;
                var start = el.Axis.PointAtStart;
                var end = el.Axis.PointAtEnd;
                double startOffset = BeamOffsetAt(start);
                double endOffset = BeamOffsetAt(end);
                double startZ = double.IsNaN(startOffset) ? start.Z : start.Z + startOffset;
                double endZ = double.IsNaN(endOffset) ? end.Z : end.Z + endOffset;
                if (Math.Abs(startZ - endZ) < 1e-6) continue;
                el.Axis = new LineCurve(new Point3d(start.X, start.Y, startZ), new Point3d(start.X, start.Y, endZ));
            }

            // Columns are indexed only after their ends moved, so beams match the adjusted column
            // ends.
            foreach (var el in elements)
                if (el.Kind == Kind.Column && el.Axis != null)
                    IndexLine(columnCells, new Line(el.Axis.PointAtStart, el.Axis.PointAtEnd), cellSize, CellKey);

            // Beam ends take the Z of the nearest column end, found within PlanTolerance of the
            // column's start point in plan. The plan positions of beam ends do not change.
            foreach (var el in elements)
            {
                if (el.Kind != Kind.Beam || el.Axis == null) continue;
                var start = el.Axis.PointAtStart;
                var end = el.Axis.PointAtEnd;
                double startOffset = ColumnOffsetAt(start);
                double endOffset = ColumnOffsetAt(end);
                var newStart = double.IsNaN(startOffset) ? start : new Point3d(start.X, start.Y, start.Z + startOffset);
                var newEnd = double.IsNaN(endOffset) ? end : new Point3d(end.X, end.Y, end.Z + endOffset);
                if (newStart.DistanceTo(newEnd) < 1e-6) continue;
                el.Axis = RetargetAxis(el.Axis, newStart, newEnd);
            }

            // Multiply-XOR hash of the cell indices. Distinct cells can share a key, which only
            // adds candidates, because distances are rechecked.
            long CellKey(double x, double y) =>
                (long)Math.Floor(x / cellSize) * 73856093L ^ (long)Math.Floor(y / cellSize) * 19349663L;

            double BeamOffsetAt(Point3d point)
            {
                double best = double.NaN;
                foreach (var line in NearbyLines(beamCells, point, cellSize, CellKey))
                {
                    var closest = line.ClosestPoint(point, true);
                    if (Math.Abs(closest.X - point.X) > options.PlanTolerance || Math.Abs(closest.Y - point.Y) > options.PlanTolerance) continue;
                    double offset = closest.Z - point.Z;
                    if (Math.Abs(offset) > levelTolerance) continue;
                    // Keeps the smallest absolute offset, with NaN meaning no beam qualified. A
                    // line registered in several cells may be visited more than once, which does
                    // not change the minimum.
                    if (double.IsNaN(best) || Math.Abs(offset) < Math.Abs(best)) best = offset;
                }
                return best;
            }

            double ColumnOffsetAt(Point3d point)
            {
                double best = double.NaN;
                foreach (var line in NearbyLines(columnCells, point, cellSize, CellKey))
                {
                    if (Math.Abs(line.From.X - point.X) > options.PlanTolerance) continue;
                    if (Math.Abs(line.From.Y - point.Y) > options.PlanTolerance) continue;
                    foreach (double z in new[] { line.From.Z, line.To.Z })
                    {
                        double offset = z - point.Z;
                        if (Math.Abs(offset) > levelTolerance) continue;
                        if (double.IsNaN(best) || Math.Abs(offset) < Math.Abs(best)) best = offset;
                    }
                }
                return best;
            }
        }

        /// <summary>
        /// Counts how many column and wall ends meet a slab or beam within the level tolerance, how many meet one further away,
        /// and how many have none nearby, and logs the result.
        /// </summary>
        private static void CountVerticalSupports(List<AnalyticalElement> elements, Options options, BuildResult res, List<double> levels)
        {
            const double cellSize = 2000;
            // reach is the plan distance within which a slab or beam counts as near a probe.
            const double reach = 150;
            var offsetBins = new Dictionary<int, int>();
            var offsetKinds = new Dictionary<Kind, int>();
            var slabCells = new Dictionary<long, List<GeometryBase>>();
            var beamCells = new Dictionary<long, List<Line>>();
            double maxOffset = 0;

            foreach (var el in elements)
            {
                if (el.Kind != Kind.Slab || !el.HasArea) continue;
                var geometry = el.AreaGeometry;
                var bb = geometry.GetBoundingBox(true);
                if (!bb.IsValid || !IsFinite(bb)) continue;
                // Slabs wider than 1e6 in plan are skipped rather than registered in that many
                // cells; every other slab is registered across the cells its bounding box covers.
                if (bb.Max.X - bb.Min.X > 1e6 || bb.Max.Y - bb.Min.Y > 1e6) continue;
                for (double x = bb.Min.X; x <= bb.Max.X + cellSize; x += cellSize)
                    for (double y = bb.Min.Y; y <= bb.Max.Y + cellSize; y += cellSize)
                    {
                        long key = CellKey(x, y);
                        if (!slabCells.TryGetValue(key, out var list))
                        {
                            list = new List<GeometryBase>();
                            slabCells[key] = list;
                        }
                        // A slab is not added to a cell again when it is already the last entry
                        // there.
                        if (list.Count == 0 || !ReferenceEquals(list[list.Count - 1], geometry)) list.Add(geometry);
                    }
            }

            double minGap = double.MaxValue;
            for (int i = 1; i < levels.Count; i++)
                minGap = Math.Min(minGap, levels[i] - levels[i - 1]);
            // Supports are searched up to 1.2 times the smallest storey gap, or up to 4000 with
            // fewer than two levels; e.g. levels 0, 3000 and 6000 allow offsets up to 3600.
            maxOffset = levels.Count > 1 ? minGap * 1.2 : 4000;

            foreach (var el in elements)
                if (el.Kind == Kind.Beam && el.Axis != null)
                    IndexLine(beamCells, new Line(el.Axis.PointAtStart, el.Axis.PointAtEnd), cellSize, CellKey);

            int ends = 0, onSlab = 0, offLevel = 0, free = 0;
            foreach (var el in elements)
            {
                var probes = new List<Point3d>();
                // Columns probe both axis ends, and walls with a plan line probe the middle of
                // that line at their bottom and top. Beams, slabs and walls without a plan line
                // add no probes.
                if (el.Kind == Kind.Column && el.Axis != null)
                {
                    probes.Add(el.Axis.PointAtStart);
                    probes.Add(el.Axis.PointAtEnd);
                }
                else if (el.Kind == Kind.Wall && el.HasPlanLine)
                {
                    double mx = (el.PlanA.X + el.PlanB.X) / 2;
                    double my = (el.PlanA.Y + el.PlanB.Y) / 2;
                    probes.Add(new Point3d(mx, my, el.ZMin));
                    probes.Add(new Point3d(mx, my, el.ZMax));
                }

                foreach (var probe in probes)
                {
                    ends++;
                    // The nearer of the slab and beam offsets decides: none found counts as free,
                    // within LevelTolerance as supported, and anything else as off-level.
                    double offset = NearestOffset(SlabOffsetAt(probe), BeamOffsetAt(probe));
                    if (double.IsNaN(offset))
                    {
                        free++;
                    }
                    else if (Math.Abs(offset) <= options.LevelTolerance)
                    {
                        onSlab++;
                    }
                    else
                    {
                        offLevel++;
                        // Off-level offsets are grouped in 250-wide bins by absolute size; e.g.
                        // 620 falls in bin 500 and prints as 500-750.
                        int bin = (int)(Math.Abs(offset) / 250) * 250;
                        offsetBins.TryGetValue(bin, out int binCount);
                        offsetBins[bin] = binCount + 1;
                        offsetKinds.TryGetValue(el.Kind, out int kindCount);
                        offsetKinds[el.Kind] = kindCount + 1;
                    }
                }
            }

            // VerticalEnds excludes free probes, so it counts only the probes that found some slab
            // or beam.
            res.VerticalEnds = ends - free;
            res.VerticalEndsOnSlab = onSlab;
            res.FreeEnds = free;
            res.Log.Add($"Vertical element ends: {onSlab} meet a slab or beam within the level tolerance, " +
                        $"{offLevel} meet one further away, {free} have no slab or beam nearby");
            if (options.Verbose)
            {
                res.Log.Add("Off-level offsets (mm): " + string.Join(", ",
                    offsetBins.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}-{kv.Key + 250}: {kv.Value}")));
                res.Log.Add("Levels: " + string.Join(", ", levels.Select(level => $"{level}")));
                res.Log.Add("Off-level ends by kind: " + string.Join(", ", offsetKinds.Select(kv => $"{kv.Key}={kv.Value}")));
            }

            long CellKey(double x, double y) =>
                (long)Math.Floor(x / cellSize) * 73856093L ^ (long)Math.Floor(y / cellSize) * 19349663L;

            double BeamOffsetAt(Point3d point)
            {
                double best = double.NaN;
                foreach (var line in NearbyLines(beamCells, point, cellSize, CellKey))
                {
                    var closest = line.ClosestPoint(point, true);
                    if (Math.Abs(closest.X - point.X) > reach || Math.Abs(closest.Y - point.Y) > reach) continue;
                    double offset = closest.Z - point.Z;
                    if (Math.Abs(offset) > maxOffset) continue;
                    if (double.IsNaN(best) || Math.Abs(offset) < Math.Abs(best)) best = offset;
                }
                return best;
            }

            double SlabOffsetAt(Point3d point)
            {
                double best = double.NaN;
                // Only the point's own cell is searched. Candidates are filtered first by their
                // bounding box widened by reach, then by the closest point on the Brep or mesh.
                if (!slabCells.TryGetValue(CellKey(point.X, point.Y), out var candidates)) return best;
                foreach (var candidate in candidates)
                {
                    var box = candidate.GetBoundingBox(true);
                    if (point.X < box.Min.X - reach || point.X > box.Max.X + reach ||
                        point.Y < box.Min.Y - reach || point.Y > box.Max.Y + reach) continue;
                    Point3d closest;
                    if (candidate is Brep brep) closest = brep.ClosestPoint(point);
                    else if (candidate is Mesh mesh) closest = mesh.ClosestPoint(point);
                    else continue;
                    if (Math.Abs(closest.X - point.X) > reach || Math.Abs(closest.Y - point.Y) > reach) continue;
                    double offset = closest.Z - point.Z;
                    if (Math.Abs(offset) > maxOffset) continue;
                    if (double.IsNaN(best) || Math.Abs(offset) < Math.Abs(best)) best = offset;
                }
                return best;
            }
        }

        /// <summary>Registers a line in every grid cell it passes through, sampling it at a quarter of the cell size.</summary>
        private static void IndexLine(Dictionary<long, List<Line>> cells, Line line, double cellSize, Func<double, double, long> cellKey)
        {
            var bb = line.BoundingBox;
            if (!bb.IsValid || !IsFinite(bb)) return;
            double length = line.Length;
            if (double.IsNaN(length) || double.IsInfinity(length)) return;
            // Samples the line every quarter cell, with between 1 and 4096 steps: a 10000-long
            // line in 2000-unit cells gives 20 steps and 21 samples. Consecutive samples in the
            // same cell register the line only once.
            int steps = (int)Math.Min(4096, Math.Max(1, length / (cellSize * 0.25)));
            long last = long.MinValue;
            for (int i = 0; i <= steps; i++)
            {
                var p = line.PointAt((double)i / steps);
                long key = cellKey(p.X, p.Y);
                if (key == last) continue;
                last = key;
                if (!cells.TryGetValue(key, out var list))
                {
                    list = new List<Line>();
                    cells[key] = list;
                }
                list.Add(line);
            }
        }

        /// <summary>Lines registered in the grid cell of a point and its eight neighbours.</summary>
        private static IEnumerable<Line> NearbyLines(Dictionary<long, List<Line>> cells, Point3d origin, double cellSize,
            Func<double, double, long> cellKey)
        {
            // A line is yielded once for each scanned cell it is registered in, so callers may see
            // it several times.
            for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                {
                    if (!cells.TryGetValue(cellKey(origin.X + dx * cellSize, origin.Y + dy * cellSize), out var list)) continue;
                    foreach (var line in list)
                        yield return line;
                }
        }

        private static bool IsFinite(BoundingBox bb)
        {
            foreach (double c in new[] { bb.Min.X, bb.Min.Y, bb.Min.Z, bb.Max.X, bb.Max.Y, bb.Max.Z })
                if (double.IsNaN(c) || double.IsInfinity(c)) return false;
            return true;
        }

        private static double NearestOffset(double a, double b)
        {
            // NaN means none found. With two offsets the smaller magnitude wins, and the first
            // wins on ties.
            if (double.IsNaN(a)) return b;
            if (double.IsNaN(b)) return a;
            return Math.Abs(a) <= Math.Abs(b) ? a : b;
        }

        private static double SmallestShift(double a, double b)
        {
            // An offset under 1e-9 is ignored in favour of the other, so (0, 50) gives 50.
            // Otherwise the smaller magnitude wins; e.g. (-200, 150) gives 150.
            if (Math.Abs(a) < 1e-9) return Math.Abs(b) < 1e-9 ? 0 : b;
            if (Math.Abs(b) < 1e-9) return a;
            return Math.Abs(a) <= Math.Abs(b) ? a : b;
        }

        private static List<double> ClusterRawLevels(List<double> values, double tol)
        {
            var levels = new List<double>();
            if (values.Count == 0) return levels;
            // Sorts the caller's list in place. Values join a level while within tol of the
            // cluster's first value, and each level is the cluster mean; unlike ClusterLevels
            // there is no minimum count and no merging.
            values.Sort();
            double head = values[0], sum = values[0];
            int n = 1;
            for (int i = 1; i < values.Count; i++)
            {
                if (values[i] - head <= tol) { sum += values[i]; n++; continue; }
                levels.Add(sum / n);
                head = values[i];
                sum = values[i];
                n = 1;
            }
            levels.Add(sum / n);
            return levels;
        }

        private static double Snap(double z, List<double> levels, double tol)
        {
            if (levels.Count == 0) return z;
            // BinarySearch needs levels sorted ascending, which both clustering methods return. An
            // exact hit returns that level; otherwise the complement gives the insertion index,
            // and only the levels just below and just above it are compared.
            int n = levels.BinarySearch(z);
            if (n >= 0) return levels[n];
            n = ~n;
            // Snap only to a level already within the modelling tolerance.
            double best = z;
            double bestD = tol;
            for (int i = Math.Max(0, n - 1); i <= Math.Min(levels.Count - 1, n); i++)
            {
                double d = Math.Abs(levels[i] - z);
                // On a tie the upper level wins, because it is checked second with <=. Example:
                // with levels 0 and 3000 and tol 500, 2800 snaps to 3000 and 1500 stays 1500.
                if (d <= bestD) { bestD = d; best = levels[i]; }
            }
            return best;
        }

        /// <summary>
        /// Multiply-XOR hash of two cell indices, used as a dictionary key; different cells can
        /// produce the same key.
        /// </summary>
        internal static long HashCell(long a, long b) => a * 73856093L ^ b * 19349663L;
    }
}
