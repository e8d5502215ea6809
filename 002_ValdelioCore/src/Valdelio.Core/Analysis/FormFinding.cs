/*
 * Performs form finding. A Solver turns a model's beams, trusses, cables and shells into
 * co-rotational members and membrane triangles, and sums nodal loads from member loads, shell
 * loads and point loads. It then moves the internal forces from those of the initial shape towards
 * the applied loads in equal steps, solving each step by Newton–Raphson. The stiffness of springs,
 * links and rotation stabilisation is assembled once, at zero displacement, and every iteration
 * reuses it. Per-node arrays are indexed by node position times six plus dof, and equations maps
 * each entry to a DofMap equation. Results are written once, at the last load factor reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Analysis.Elements;
using Valdelio.Core.Analysis.LinearAlgebra;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// Form finding: geometrically nonlinear static analysis. From the unloaded shape the loads, and the part of the
    /// prestress the initial shape does not balance, are applied in <see cref="FormFindingOptions.LoadSteps"/> equal
    /// steps; each step is solved by Newton–Raphson on the tangent stiffness (elastic plus geometric stiffness, in the
    /// displaced geometry) until the out-of-balance force is below <see cref="FormFindingOptions.Tolerance"/> times the
    /// applied load.
    /// </summary>
    /// <remarks>
    /// Trusses and cables are large-displacement bars; beams are co-rotational frame elements (the rigid rotation of
    /// the chord is taken out of the end rotations, which stay moderate); shells are large-displacement membrane
    /// triangles carrying their prestress. Supports, springs, rigid links and loads are those of
    /// <see cref="LinearAnalysis"/>; loads keep their direction. A step that does not converge ends the run: the
    /// result is the last converged step and a warning says so.
    /// </remarks>
    public sealed class FormFinding : Analysis
    {
        /// <summary>
        /// Set once by the constructor and never null; each SolveCase passes it to a new Solver, so
        /// one FormFinding can run several cases.
        /// </summary>
        private readonly FormFindingOptions options;

        /// <summary>Form finding with the default <see cref="FormFindingOptions"/>.</summary>
        public FormFinding() : this(null) { }

        /// <summary>Form finding with the given options (null for the defaults).</summary>
        public FormFinding(FormFindingOptions? options)
        {
            this.options = options ?? new FormFindingOptions();
        }

        /// <summary>
        /// Finds the equilibrium shape under the named load case (resolved as in <see cref="LinearAnalysis"/>, so its
        /// self-weight multiplier applies) or, with no name, under all loads. Displacements are from the initial shape.
        /// </summary>
        /// <exception cref="AnalysisException">The unloaded structure is a mechanism.</exception>
        public override AnalysisResult SolveCase(StructuralModel model, SolverUnits units, string caseName, int freedomCase = 1)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            // A blank name becomes null, which the Solver reads as "every load". A given name is
            // trimmed, so " Dead " still matches a case named Dead.
            string name = string.IsNullOrWhiteSpace(caseName) ? null : caseName.Trim();
            double selfWeight = 0.0;
            // When the name finds a case, that case's own spelling and self-weight multiplier are
            // used. When it finds none, the trimmed name still filters loads case-insensitively,
            // and the self-weight multiplier stays 0.
            if (name != null && TryFindCase(model, name, out LoadCase loadCase))
            {
                name = loadCase.Name;
                selfWeight = loadCase.SelfWeightMultiplier;
            }
            // Each call builds a fresh Solver, so no arrays or warnings carry over from an earlier
            // case.
            return new Solver(model, units, name, selfWeight, freedomCase, options).Run();
        }

        /// <summary>One run: the elements in internal units, the load vector and the Newton–Raphson iteration.</summary>
        private sealed class Solver
        {
            private readonly StructuralModel model;
            private readonly SolverUnits units;
            private readonly FormFindingOptions options;
            private readonly DofMap map;
            private readonly AnalysisResult result;
            private readonly int[] nodeIds;
            /// <summary>
            /// Maps a model node id to its index in nodeIds, in initial and in the per-node arrays.
            /// It is filled before the elements are built, because they look up their end nodes
            /// here.
            /// </summary>
            private readonly Dictionary<int, int> position = new Dictionary<int, int>();
            private readonly int[] equations;      // node position * 6 + dof -> equation or -1
            private readonly Vector3[] initial;    // node positions, internal units
            private readonly double[] loads;       // node position * 6 + dof -> external load, internal units
            private readonly List<Member> members = new List<Member>();
            private readonly List<Membrane> membranes = new List<Membrane>();
            private SymmetricSparseMatrix constant; // springs, rigid links and rotation stabilisation

            public Solver(StructuralModel model, SolverUnits units, string caseName, double selfWeight, int freedomCase,
                FormFindingOptions options)
            {
                this.model = model;
                this.units = units;
                this.options = options;
                // The DofMap fixes which dofs are free for this freedom case and numbers them;
                // every array below is sized from its node list.
                map = DofMap.Build(model, units, freedomCase);
                result = new AnalysisResult { EquationCount = map.EquationCount };
                nodeIds = map.NodeIds.ToArray();
                equations = new int[nodeIds.Length * 6];
                initial = new Vector3[nodeIds.Length];
                loads = new double[nodeIds.Length * 6];
                for (int i = 0; i < nodeIds.Length; i++)
                {
                    position[nodeIds[i]] = i;
                    initial[i] = LinearAnalysis.ToVector(model.GetNode(nodeIds[i]).Position, units);
                    // Later loops skip negative entries, so restrained dofs never take a
                    // displacement and show up only in the reactions.
                    for (int d = 0; d < 6; d++) equations[i * 6 + d] = map.Equation(nodeIds[i], d);
                }
                // Members, membranes and point loads all only add into loads, so the order of
                // these three steps does not change the totals.
                BuildMembers(caseName, selfWeight);
                BuildMembranes(caseName);
                foreach (PointLoad pl in model.Loads)
                {
                    // A null case name keeps every point load. A load on a node the map does not
                    // list is dropped without a warning.
                    if (caseName != null && !string.Equals(pl.CaseName, caseName, StringComparison.OrdinalIgnoreCase)) continue;
                    if (!position.TryGetValue(pl.Node.Id, out int p)) continue;
                    loads[p * 6 + 0] += units.ForceToInternal(pl.Force.X);
                    loads[p * 6 + 1] += units.ForceToInternal(pl.Force.Y);
                    loads[p * 6 + 2] += units.ForceToInternal(pl.Force.Z);
                    loads[p * 6 + 3] += units.MomentToInternal(pl.Moment.X);
                    loads[p * 6 + 4] += units.MomentToInternal(pl.Moment.Y);
                    loads[p * 6 + 5] += units.MomentToInternal(pl.Moment.Z);
                }
            }

            /// <summary>
            /// As an example of the load stepping, with 4 steps, step 2 drives the internal forces
            /// to f0 + 0.5·(external − f0). Step 1 starts from the initial shape's own forces f0,
            /// and the last step must match the external loads exactly. Each step starts from the
            /// previous converged u.
            /// </summary>
            public AnalysisResult Run()
            {
                int n = map.EquationCount;
                var u = new double[nodeIds.Length * 6];
                // This must run before any Gather that is given a displacement vector, because
                // Gather and AddConstant read the constant matrix it sets.
                BuildConstantStiffness(u);

                // At u = 0 the elastic terms vanish, so f0 is the prestress of the members and
                // membranes as nodal forces.
                double[] f0 = Gather(Evaluate(u, null), u);
                double[] external = Gather(loads, null);
                var unbalanced = new double[n];
                for (int i = 0; i < n; i++) unbalanced[i] = external[i] - f0[i];
                // Taking the larger norm keeps the relative tolerance meaningful when the loads
                // and the prestress nearly cancel. When both norms are 0, the step loop does not
                // run.
                double reference = Math.Max(Norm(unbalanced), Norm(external));

                // A LoadSteps of 0 or less still gives one step. reached is the load factor of the
                // last converged step and stays 0 if step 1 fails.
                int steps = Math.Max(1, options.LoadSteps);
                double reached = 0.0;
                for (int step = 1; step <= steps && reference > 0.0; step++)
                {
                    double lambda = (double)step / steps;
                    // This copy lets a failed step be undone.
                    var start = (double[])u.Clone();
                    int iteration = 0;
                    double residualNorm = double.NaN;
                    bool converged = false;
                    while (true)
                    {
                        var builder = new SymmetricSparseBuilder(n);
                        double[] f = Gather(Evaluate(u, builder), u);
                        var residual = new double[n];
                        // The residual is the target internal force at this load factor minus the
                        // actual one. The actual force includes spring and link forces, through
                        // Gather.
                        for (int i = 0; i < n; i++) residual[i] = lambda * unbalanced[i] + f0[i] - f[i];
                        residualNorm = Norm(residual);
                        // Convergence is tested before the iteration cap, so the update made in
                        // the last allowed iteration still gets checked. With MaxIterations set to
                        // 0, a step converges only if it is already in balance.
                        if (residualNorm <= options.Tolerance * reference) { converged = true; break; }
                        if (iteration >= options.MaxIterations || double.IsNaN(residualNorm) || double.IsInfinity(residualNorm)) break;

                        // The tangent from Evaluate has no springs, links or stabilisation. Adding
                        // them here makes the matrix consistent with the forces that Gather
                        // counts.
                        AddConstant(builder);
                        SparseLdl factor;
                        try { factor = SparseLdl.Factorize(builder.Build(), 1e-12); }
                        catch (SingularMatrixException ex)
                        {
                            // A singular tangent before any displacement is taken as a mechanism
                            // and thrown as an exception. A later singular tangent only ends the
                            // step as not converged.
                            if (step == 1 && iteration == 0) throw new AnalysisException(LinearAnalysis.FormatSingularity(ex, map));
                            break;
                        }
                        double[] du = factor.Solve(residual);
                        // du is indexed by equation, so restrained dofs keep a zero displacement.
                        for (int p = 0; p < equations.Length; p++)
                            if (equations[p] >= 0) u[p] += du[equations[p]];
                        iteration++;
                    }

                    if (!converged)
                    {
                        // u is rolled back to the start of the step, which is the last converged
                        // state, so the results match reached.
                        Array.Copy(start, u, u.Length);
                        // {5:0.#%} prints reached as a percentage: 0.5 prints as 50% and 0.125 as
                        // 12.5%.
                        result.Warnings.Add(string.Format(
                            "Form finding did not converge in load step {0} of {1}: the out-of-balance force is {2:G3} after {3} iterations (tolerance {4:G3}). The results are those of the last converged step, at {5:0.#%} of the load.",
                            step, steps, residualNorm / reference, iteration, options.Tolerance, reached));
                        // Once one step fails, no later step is tried.
                        break;
                    }
                    reached = lambda;
                }
                // With nothing to apply or balance, the initial shape is taken as the full-load
                // result.
                if (reference == 0.0) reached = 1.0;

                WriteResults(u, reached);
                return result;
            }

            /// <summary>Beams, trusses and cables with a section: stiffness, prestress and member loads.</summary>
            private void BuildMembers(string caseName, double selfWeight)
            {
                // Only BeamElement line elements are built. Those with no BeamSectionProperty or
                // no section are skipped with a warning and add neither stiffness nor loads.
                foreach (var beam in model.LineElements.OfType<BeamElement>())
                {
                    var property = beam.Property as BeamSectionProperty;
                    if (property == null || property.Section == null)
                    {
                        result.Warnings.Add(string.Format(Messages.LinearAnalysis_BeamSkippedBecauseANoSectionIsAssigned, beam.Id));
                        continue;
                    }
                    var material = property.Material;
                    var section = property.Section;
                    var start = LinearAnalysis.ToVector(beam.Start.Position, units);
                    var end = LinearAnalysis.ToVector(beam.End.Position, units);
                    // These initial axes and this length become the Member's reference state,
                    // which Forces rotates and measures against.
                    var axes = BeamStiffness.LocalAxes(start, end, beam.Orientation, beam.RotationDegrees, out double length);
                    double[,] k;
                    // Trusses and cables get axial stiffness only. A cable with no prestress is
                    // still built; it only raises a warning.
                    if (beam.BeamType == BeamType.Truss || beam.BeamType == BeamType.Cable)
                    {
                        if (beam.BeamType == BeamType.Cable && beam.PrestressForce == 0.0)
                            result.Warnings.Add(string.Format(
                                Messages.LinearAnalysis_CableElementHasNoPrestressAssignedItNeitherCarriesLoadNorSolves,
                                beam.Id) + Messages.LinearAnalysis_PrestressForceIsTensileOrCompressive);
                        k = BeamStiffness.LocalTruss(material.YoungsModulus, section.Area, length);
                    }
                    else
                    {
                        if (section.J <= 0.0)
                            result.Warnings.Add(string.Format(Messages.LinearAnalysis_BeamHasZeroTorsionalConstant, beam.Id));
                        k = BeamStiffness.LocalFrame(material.YoungsModulus, material.ShearModulus, section.Area, section.Iy, section.Iz, section.J, length);
                        // Releases are folded into the local stiffness once, here, and Forces then
                        // uses that matrix unchanged.
                        if (beam.HasReleases)
                            k = BeamStiffness.ApplyReleases(k, BeamStiffness.ReleaseFlags(beam.StartRelease, beam.EndRelease));
                    }

                    var member = new Member
                    {
                        Element = beam,
                        A = position[beam.Start.Id],
                        B = position[beam.End.Id],
                        Length = length,
                        Axes = axes,
                        Stiffness = k,
                        Prestress = units.ForceToInternal(beam.PrestressForce),
                        Loads = LinearAnalysis.GetBeamFixedEndForces(beam, section, material, axes, length, units, model.Gravity,
                            caseName, selfWeight, result.Warnings),
                    };
                    members.Add(member);
                    // The member loads reach the nodes once, turned to global through the initial
                    // axes, so they keep their direction as the member moves. WriteResults later
                    // takes the applied share back off the end forces.
                    var global = BeamStiffness.ToGlobalVector(member.Loads, axes);
                    for (int d = 0; d < 6; d++)
                    {
                        loads[member.A * 6 + d] += global[d];
                        loads[member.B * 6 + d] += global[6 + d];
                    }
                }
            }

            /// <summary>Shells split into triangles from their first node, as membranes, with their area loads.</summary>
            private void BuildMembranes(string caseName)
            {
                // Only ShellElement area elements are built. A shell without a
                // ShellSectionProperty is warned about, and a null-type shell or one with no
                // thickness is skipped silently.
                foreach (var shell in model.AreaElements.OfType<ShellElement>())
                {
                    var property = shell.Property as ShellSectionProperty;
                    if (property == null)
                    {
                        result.Warnings.Add(string.Format(Messages.LinearAnalysis_ShellSkippedBecauseNoShellSectionIsAssigned, shell.Id));
                        continue;
                    }
                    if (property.Type == ShellType.Null || (property.Thickness <= 0.0 && property.BendingThickness <= 0.0)) continue;
                    if (property.Type != ShellType.Membrane)
                        result.Warnings.Add(string.Format(Messages.LinearAnalysis_PlateShellIsCurrentlyTreatedAsAMembraneInPlaneBendingStiffnessIsTheNext, shell.Id));

                    double e = property.Material.YoungsModulus, nu = property.Material.PoissonsRatio;
                    // c is E·t/(1 − ν²). A negative thickness counts as 0. A shell with only a
                    // bending thickness passes the check above with c = 0, so its triangles carry
                    // only prestress and geometric stiffness.
                    double c = e * Math.Max(0.0, property.Thickness) / (1.0 - nu * nu);
                    var nodes = shell.Nodes;
                    // Triangles fan out from node 0: nodes 0, 1, 2, 3 give triangles (0, 1, 2) and
                    // (0, 2, 3). Fewer than three nodes give none.
                    for (int t = 1; t + 1 < nodes.Count; t++)
                    {
                        var ids = new[] { position[nodes[0].Id], position[nodes[t].Id], position[nodes[t + 1].Id] };
                        var points = new[] { initial[ids[0]], initial[ids[1]], initial[ids[2]] };
                        var axes = ShellStiffness.LocalPlane(points, out Vector3 origin);
                        ShellStiffness.ToLocal2D(points, axes, origin, out double[] x, out double[] y);
                        // This is the signed area in the triangle's local plane. A triangle whose
                        // area is not positive (degenerate, reversed or NaN) is left out, together
                        // with its share of the loads.
                        double area = 0.5 * ((x[1] - x[0]) * (y[2] - y[0]) - (x[2] - x[0]) * (y[1] - y[0]));
                        if (!(area > 0.0)) continue;
                        var membrane = new Membrane
                        {
                            Nodes = ids, X = x, Y = y, Area = area,
                            Beta = new[] { (y[1] - y[2]) / (2 * area), (y[2] - y[0]) / (2 * area), (y[0] - y[1]) / (2 * area) },
                            Gamma = new[] { (x[2] - x[1]) / (2 * area), (x[0] - x[2]) / (2 * area), (x[1] - x[0]) / (2 * area) },
                            D = new[,] { { c, c * nu, 0 }, { c * nu, c, 0 }, { 0, 0, c * (1 - nu) / 2 } },
                            Nx = units.LineForceToInternal(shell.Prestress.Nx),
                            Ny = units.LineForceToInternal(shell.Prestress.Ny),
                            Nxy = units.LineForceToInternal(shell.Prestress.Nxy),
                        };
                        membranes.Add(membrane);

                        // The third row of the axes is the normal of the triangle in its initial
                        // shape. Pressure acts along it and does not follow the deformation.
                        var normal = new Vector3(axes[2, 0], axes[2, 1], axes[2, 2]);
                        // Every load of the shell is applied to each kept triangle over that
                        // triangle's own area.
                        foreach (var load in shell.Loads)
                        {
                            if (caseName != null && !string.Equals(load.CaseName, caseName, StringComparison.OrdinalIgnoreCase)) continue;
                            Vector3 force;
                            if (load is AreaVectorLoad vector)
                                force = new Vector3(units.AreaForceToInternal(vector.ForcePerArea.X), units.AreaForceToInternal(vector.ForcePerArea.Y),
                                    units.AreaForceToInternal(vector.ForcePerArea.Z)) * area;
                            else if (load is AreaPressureLoad pressure)
                                force = normal * (pressure.Pressure * area); // pressure in N/mm², as LinearAnalysis reads it
                            else
                            {
                                LinearAnalysis.WarnUnsupportedLoad(result.Warnings, load);
                                continue;
                            }
                            // The load is shared equally among the three nodes and goes to
                            // translations only. For example, area 2 under (0, 0, −3) per area
                            // gives (0, 0, −6), so each node receives (0, 0, −2).
                            foreach (int p in ids)
                            {
                                loads[p * 6 + 0] += force.X / 3.0;
                                loads[p * 6 + 1] += force.Y / 3.0;
                                loads[p * 6 + 2] += force.Z / 3.0;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Springs, rigid links (penalty scaled to the stiffest diagonal of the unloaded tangent) and the small
            /// stiffness on rotations nothing else holds, as <see cref="LinearAnalysis"/> adds them.
            /// </summary>
            private void BuildConstantStiffness(double[] u)
            {
                int n = map.EquationCount;
                // This is the element tangent alone at the initial shape. Its largest absolute
                // diagonal sets the size of the link penalty and of the rotation stabilisation,
                // with 1 used when that diagonal is 0 or there are no equations.
                var elements = new SymmetricSparseBuilder(n);
                Evaluate(u, elements);
                double scale = elements.Build().Diagonal().Select(Math.Abs).DefaultIfEmpty(0.0).Max();

                var fixedPart = new SymmetricSparseBuilder(n);
                foreach (var (equation, value) in map.SpringDiagonals())
                    fixedPart.Add(equation, equation, value);
                foreach (var link in model.Elements.OfType<LinkElement>())
                    LinearAnalysis.AssembleLink(link, units, map, fixedPart, (scale > 0.0 ? scale : 1.0) * 1e6);
                // AddConstant, two lines down, reads this field, so it must already hold the
                // springs and links.
                constant = fixedPart.Build();

                AddConstant(elements);
                // The stabilisation inspects the full matrix but writes its terms into fixedPart,
                // which is then rebuilt into constant. The count it returns starts the tally for
                // the warning.
                int drilling = LinearAnalysis.StabilizeDrillingDofs(elements.Build(), fixedPart, scale, map);
                constant = fixedPart.Build();

                // A rotation held by nothing can also hide behind a non-zero diagonal (a strut twisting freely between
                // cables) and shows as a zero pivot: it gets the same small stiffness. Other zero pivots are left to
                // the first Newton step, which reports them.
                var dofOf = new int[n];
                for (int p = 0; p < equations.Length; p++)
                    if (equations[p] >= 0) dofOf[equations[p]] = p % 6;
                // Each pass factorizes the elements plus constant. A zero pivot on a rotation gets
                // 1e-6 times the scale on its diagonal, and the test repeats. The loop stops at
                // the first clean factorisation or at a zero pivot on a translation.
                while (true)
                {
                    var trial = new SymmetricSparseBuilder(n);
                    Evaluate(u, trial);
                    AddConstant(trial);
                    try { SparseLdl.Factorize(trial.Build(), 1e-12); break; }
                    catch (SingularMatrixException ex)
                    {
                        if (dofOf[ex.Dof] < 3) break;
                        fixedPart.Add(ex.Dof, ex.Dof, (scale > 0.0 ? scale : 1.0) * 1e-6);
                        constant = fixedPart.Build();
                        drilling++;
                    }
                }
                // One warning covers the stabilised rotations from both sources.
                if (drilling > 0)
                {
                    result.Warnings.Add(string.Format(Messages.LinearAnalysis_DrillingStabilization, drilling)
                        + Messages.LinearAnalysis_LargerValuesStiffenInPlaneRotation);
                }
            }

            /// <summary>
            /// Copies every stored entry of the compressed-column constant matrix into the builder,
            /// column by column; constant must already be set.
            /// </summary>
            private void AddConstant(SymmetricSparseBuilder builder)
            {
                for (int c = 0; c < constant.N; c++)
                    for (int k = constant.ColumnPointers[c]; k < constant.ColumnPointers[c + 1]; k++)
                        builder.Add(constant.RowIndices[k], c, constant.Values[k]);
            }

            /// <summary>
            /// Internal nodal forces of all elements at displacement <paramref name="u"/> (per node and dof); with a
            /// builder, also adds their tangent stiffness to it.
            /// </summary>
            private double[] Evaluate(double[] u, SymmetricSparseBuilder builder)
            {
                // The result uses the same per-node layout as u. Rotational entries are filled
                // only by members, because membranes have no rotational dofs.
                var forces = new double[u.Length];
                foreach (var m in members)
                {
                    double[] local = m.Forces(Current(m.A, u), Current(m.B, u), Rotation(m.A, u), Rotation(m.B, u),
                        out double[,] axes, out Vector3 chord);
                    double[] global = BeamStiffness.ToGlobalVector(local, axes);
                    for (int d = 0; d < 6; d++)
                    {
                        forces[m.A * 6 + d] += global[d];
                        forces[m.B * 6 + d] += global[6 + d];
                    }
                    if (builder == null) continue;
                    // The elastic stiffness is turned into the displaced axes, and the bar
                    // geometric stiffness of the axial force local[6] along the current chord is
                    // added to it. For beams, only the axial force enters the geometric term.
                    var k = BeamStiffness.ToGlobal(m.Stiffness, axes);
                    double l = chord.Length;
                    var kg = GeometricStiffness.Bar(local[6], chord.X / l, chord.Y / l, chord.Z / l, l);
                    for (int i = 0; i < 12; i++)
                        for (int j = 0; j < 12; j++)
                            k[i, j] += kg[i, j];
                    Assemble(builder, new[] { m.A, m.B }, 6, k);
                }

                foreach (var t in membranes)
                {
                    // These are the current corner positions; rotations do not enter the
                    // membranes.
                    var x = new[] { Current(t.Nodes[0], u), Current(t.Nodes[1], u), Current(t.Nodes[2], u) };
                    // g1 and g2 are the derivatives of the current position along the reference
                    // local x and y. For an undeformed triangle whose local coordinates measure
                    // true lengths, |g1| = |g2| = 1 and g1·g2 = 0, so the strain is zero.
                    Vector3 g1 = x[0] * t.Beta[0] + x[1] * t.Beta[1] + x[2] * t.Beta[2];
                    Vector3 g2 = x[0] * t.Gamma[0] + x[1] * t.Gamma[1] + x[2] * t.Gamma[2];
                    // Green strain in the reference plane and the stress resultants it causes, plus the prestress.
                    double exx = 0.5 * (Vector3.Dot(g1, g1) - 1.0), eyy = 0.5 * (Vector3.Dot(g2, g2) - 1.0), gxy = Vector3.Dot(g1, g2);
                    // For example, a 10% stretch along local x gives |g1| = 1.1 and exx =
                    // 0.5·(1.21 − 1) = 0.105. Zero strain leaves exactly Nx, Ny and Nxy.
                    double sxx = t.D[0, 0] * exx + t.D[0, 1] * eyy + t.Nx;
                    double syy = t.D[1, 0] * exx + t.D[1, 1] * eyy + t.Ny;
                    double sxy = t.D[2, 2] * gxy + t.Nxy;
                    var rows = new Vector3[3, 3];
                    for (int i = 0; i < 3; i++)
                    {
                        // The nodal force is the area times the stress resultants contracted with
                        // node i's strain derivatives. rows keeps one derivative vector per strain
                        // component, for the tangent below.
                        Vector3 f = (g1 * (sxx * t.Beta[i]) + g2 * (syy * t.Gamma[i]) + (g1 * t.Gamma[i] + g2 * t.Beta[i]) * sxy) * t.Area;
                        forces[t.Nodes[i] * 6 + 0] += f.X;
                        forces[t.Nodes[i] * 6 + 1] += f.Y;
                        forces[t.Nodes[i] * 6 + 2] += f.Z;
                        rows[i, 0] = g1 * t.Beta[i];
                        rows[i, 1] = g2 * t.Gamma[i];
                        rows[i, 2] = g1 * t.Gamma[i] + g2 * t.Beta[i];
                    }
                    if (builder == null) continue;
                    var kg = GeometricStiffness.MembraneTriangleLocal(t.X, t.Y, sxx, syy, sxy);
                    var k = new double[9, 9];
                    for (int i = 0; i < 3; i++)
                        for (int j = 0; j < 3; j++)
                            for (int a = 0; a < 3; a++)
                                for (int b = 0; b < 3; b++)
                                {
                                    double v = 0.0;
                                    for (int p = 0; p < 3; p++)
                                        for (int q = 0; q < 3; q++)
                                            v += Component(rows[i, p], a) * t.D[p, q] * Component(rows[j, q], b);
                                    // The material part is A·BᵀDB for each pair of nodes and
                                    // directions. The stress part takes the dof-2 entry of each
                                    // node pair from kg and adds it on the x, y and z diagonals
                                    // alike.
                                    k[i * 3 + a, j * 3 + b] = v * t.Area + (a == b ? kg[i * 6 + 2, j * 6 + 2] : 0.0);
                                }
                    // Only the three translations of each membrane node are assembled.
                    Assemble(builder, t.Nodes, 3, k);
                }
                return forces;
            }

            /// <summary>Per-equation values of a per-node array, plus the constant stiffness times the displacements when given.</summary>
            private double[] Gather(double[] byNode, double[] u)
            {
                // Values on restrained dofs are dropped; only free dofs are summed into equations.
                var values = new double[map.EquationCount];
                for (int p = 0; p < equations.Length; p++)
                    if (equations[p] >= 0) values[equations[p]] += byNode[p];
                // When u is given, the forces of springs, links and stabilisation (constant times
                // the free displacements) are added. This keeps the internal forces consistent
                // with the tangent from AddConstant.
                if (u != null)
                {
                    var free = new double[map.EquationCount];
                    for (int p = 0; p < equations.Length; p++)
                        if (equations[p] >= 0) free[equations[p]] = u[p];
                    double[] spring = constant.Multiply(free);
                    for (int i = 0; i < values.Length; i++) values[i] += spring[i];
                }
                return values;
            }

            private void Assemble(SymmetricSparseBuilder builder, int[] nodes, int dofs, double[,] k)
            {
                // Only the upper triangle of the element matrix (j ≥ i) goes to the builder, and
                // any row or column on a restrained dof is skipped. Index i maps to node i / dofs
                // and dof i % dofs, so with dofs = 3 only translations are reached.
                int size = nodes.Length * dofs;
                for (int i = 0; i < size; i++)
                {
                    int ei = equations[nodes[i / dofs] * 6 + i % dofs];
                    if (ei < 0) continue;
                    for (int j = i; j < size; j++)
                    {
                        int ej = equations[nodes[j / dofs] * 6 + j % dofs];
                        if (ej >= 0) builder.Add(ei, ej, k[i, j]);
                    }
                }
            }

            /// <summary>Displacements, member end forces and reactions at the reached load factor, in model units.</summary>
            private void WriteResults(double[] u, double lambda)
            {
                for (int p = 0; p < nodeIds.Length; p++)
                {
                    var values = new double[6];
                    // Translations go back to model length units, while rotations are stored as
                    // they are.
                    for (int d = 0; d < 6; d++) values[d] = d < 3 ? units.LengthToModel(u[p * 6 + d]) : u[p * 6 + d];
                    result.Displacements[nodeIds[p]] = values;
                }

                foreach (var m in members)
                {
                    double[] local = m.Forces(Current(m.A, u), Current(m.B, u), Rotation(m.A, u), Rotation(m.B, u), out double[,] axes, out _);
                    // Member loads act in the initial axes; bring them into the displaced member's axes.
                    double[] applied = BeamStiffness.ToLocalVector(BeamStiffness.ToGlobalVector(m.Loads, m.Axes), axes);
                    var end = new double[12];
                    // The end forces have the reached share of the member loads taken off: with
                    // lambda 0.5, half of each fixed-end force is removed. i % 6 picks the force
                    // or the moment conversion.
                    for (int i = 0; i < 12; i++) end[i] = LinearAnalysis.ToExternal(local[i] - lambda * applied[i], i % 6, units);
                    result.MemberEndForces[m.Element.Id] = end;
                    // local[6] is the axial force at end B with tension positive, so a negative
                    // value is compression.
                    if (m.Element.BeamType == BeamType.Cable && local[6] < 0.0)
                        result.Warnings.Add(string.Format("Cable {0} is in compression ({1:0.###} kN) in the found shape; a cable cannot carry it.",
                            m.Element.Id, units.ForceToModel(local[6])));
                }

                // This calls Evaluate without Gather, so the reactions come from element forces
                // only, less the reached share of the nodal loads on each restrained dof.
                double[] internalForces = Evaluate(u, null);
                for (int p = 0; p < nodeIds.Length; p++)
                {
                    var values = new double[6];
                    bool restrained = false;
                    for (int d = 0; d < 6; d++)
                    {
                        if (equations[p * 6 + d] >= 0) continue;
                        values[d] = LinearAnalysis.ToExternal(internalForces[p * 6 + d] - lambda * loads[p * 6 + d], d, units);
                        restrained = true;
                    }
                    // Only nodes with at least one restrained dof get an entry, and their free
                    // dofs stay 0 in it.
                    if (restrained) result.Reactions[nodeIds[p]] = values;
                }
            }

            /// <summary>
            /// The current position is the initial position plus the translation dofs, in internal
            /// units.
            /// </summary>
            private Vector3 Current(int p, double[] u) => initial[p] + new Vector3(u[p * 6], u[p * 6 + 1], u[p * 6 + 2]);

            /// <summary>
            /// The three rotation dofs are read as one rotation vector, from which Forces takes off
            /// the chord's rigid rotation.
            /// </summary>
            private static Vector3 Rotation(int p, double[] u) => new Vector3(u[p * 6 + 3], u[p * 6 + 4], u[p * 6 + 5]);

            private static double Component(Vector3 v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;

            /// <summary>
            /// This Euclidean norm measures both the residual and the reference.
            /// </summary>
            private static double Norm(double[] v) => Math.Sqrt(v.Sum(x => x * x));
        }

        /// <summary>A beam, truss or cable as a co-rotational element.</summary>
        private sealed class Member
        {
            public BeamElement Element;
            /// <summary>
            /// A and B are indices into the Solver's per-node arrays, not model node ids.
            /// </summary>
            public int A, B;
            /// <summary>
            /// This is the initial chord length; the elongation l − Length is the only axial
            /// deformation.
            /// </summary>
            public double Length;
            public double[,] Axes;       // initial local axes (rows x, y, z)
            public double[,] Stiffness;  // local elastic stiffness, releases applied
            public double Prestress;     // axial force at zero strain, tension positive
            public double[] Loads;       // equivalent end loads of the member loads, initial local axes

            /// <summary>
            /// Local end forces in the displaced position: the chord carries the axial strain, the end rotations
            /// less the rigid rotation of the chord carry bending and torsion. Returns the displaced local axes and
            /// the chord vector.
            /// </summary>
            public double[] Forces(Vector3 a, Vector3 b, Vector3 rotationA, Vector3 rotationB, out double[,] axes, out Vector3 chord)
            {
                chord = b - a;
                double l = chord.Length;
                var x0 = new Vector3(Axes[0, 0], Axes[0, 1], Axes[0, 2]);
                // This is the unit chord in the displaced shape.
                var x1 = chord * (1.0 / l);
                // Rigid rotation of the chord from x0 to x1 (Rodrigues), applied to the initial axes.
                Vector3 axis = Vector3.Cross(x0, x1);
                double sin = axis.Length, cos = Vector3.Dot(x0, x1);
                // When the chord is parallel to x0 (sin at most 1e-14), the axis is zero and no
                // rigid rotation is taken out. If the chord is exactly reversed, cos = −1 and each
                // axis is simply negated.
                Vector3 k = sin > 1e-14 ? axis * (1.0 / sin) : Vector3.Zero;
                // For example, x0 = (1, 0, 0) and x1 = (0, 1, 0) give k = (0, 0, 1) and an angle
                // of π/2, and the loop below turns the local y axis (0, 1, 0) into (−1, 0, 0).
                Vector3 rigid = k * Math.Atan2(sin, cos);
                axes = new double[3, 3];
                for (int r = 0; r < 3; r++)
                {
                    var v = new Vector3(Axes[r, 0], Axes[r, 1], Axes[r, 2]);
                    Vector3 w = v * cos + Vector3.Cross(k, v) * sin + k * (Vector3.Dot(k, v) * (1.0 - cos));
                    axes[r, 0] = w.X; axes[r, 1] = w.Y; axes[r, 2] = w.Z;
                }

                var d = new double[12];
                // The deformational end rotations are the total rotations minus the rigid one,
                // written in the displaced local axes.
                Vector3 ta = rotationA - rigid, tb = rotationB - rigid;
                for (int r = 0; r < 3; r++)
                {
                    d[3 + r] = axes[r, 0] * ta.X + axes[r, 1] * ta.Y + axes[r, 2] * ta.Z;
                    d[9 + r] = axes[r, 0] * tb.X + axes[r, 1] * tb.Y + axes[r, 2] * tb.Z;
                }
                // All axial deformation sits on end B's axial dof. End A's and the transverse
                // translations stay 0, because both ends lie on the displaced local x axis.
                d[6] = l - Length;

                var f = new double[12];
                for (int i = 0; i < 12; i++)
                    for (int j = 0; j < 12; j++)
                        f[i] += Stiffness[i, j] * d[j];
                // Prestress acts as tension at zero strain, pulling end A by −P and end B by +P.
                // With Stiffness·d giving 1 at index 6 and P = 5, f[6] = 6.
                f[0] -= Prestress;
                f[6] += Prestress;
                return f;
            }
        }

        /// <summary>A membrane triangle in its reference (initial) plane.</summary>
        private sealed class Membrane
        {
            /// <summary>
            /// These are indices into the Solver's per-node arrays, in the corner order whose
            /// signed area was checked to be positive.
            /// </summary>
            public int[] Nodes;
            public double[] X, Y;          // reference local coordinates
            public double Area;
            public double[] Beta, Gamma;   // shape-function derivatives along local x and y
            public double[,] D;            // plane-stress rigidity times thickness, force per length
            public double Nx, Ny, Nxy;     // prestress, force per length
        }
    }
}
