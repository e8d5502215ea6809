using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Analysis.Elements;
using Valdelio.Core.Analysis.LinearAlgebra;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.Materials;
using Valdelio.Core.Properties;
using Valdelio.Core.Sections;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis
{
	/// <summary>
	/// Linear static analysis. Build the model, pick a <see cref="SolverUnits">unit system</see>,
	/// then <see cref="Solve(StructuralModel, SolverUnits, string, int)"/> returns displacements,
	/// reactions, member end forces and diagnostics.
	/// </summary>
	/// <remarks>
	/// Beam, truss and cable elements (with releases and axial prestress), shells split into triangles
	/// from their first node (with optional membrane prestress) and rigid links enforced by a penalty
	/// stiffness. Loads: nodal point loads, beam line loads, beam self weight, and area vector and
	/// pressure loads lumped equally to the three triangle nodes. Rotational equations with a
	/// vanishing diagonal receive a small stabilizing stiffness.
	/// </remarks>
	public sealed class LinearAnalysis : Analysis
	{
		private const int DofsPerNode = 6;

		/// <summary>Solve a model by the name of one of its load cases.</summary>
		public static AnalysisResult Solve(StructuralModel model, SolverUnits units, LoadCase loadCase,
			int freedomCase = 1)
		{
			// Only this overload carries the case's self-weight multiplier.
			return Solve(model, units, loadCase.Name, loadCase.SelfWeightMultiplier, freedomCase);
		}

		/// <summary>Solve one load case (or, with no name, the whole model).</summary>
		public static AnalysisResult Solve(StructuralModel model, SolverUnits units, string loadCaseName = null,
			int freedomCase = 1)
		{
			// Without a load case there is no self-weight multiplier, so self weight is off.
			return Solve(model, units, loadCaseName, 0.0, freedomCase);
		}

		/// <summary>
		/// <see cref="Analysis.SolveCase"/> implementation: resolves the case name through the model's
		/// load cases—so <see cref="LoadCase.SelfWeightMultiplier"/> is honoured—then solves.
		/// </summary>
		public override AnalysisResult SolveCase(StructuralModel model, SolverUnits units, string caseName,
			int freedomCase = 1)
		{
			// A blank or whitespace name means all loads. A name that matches no load case still
			// filters loads by that name, but without self weight.
			string name = string.IsNullOrWhiteSpace(caseName) ? null : caseName.Trim();
			if (name != null && TryFindCase(model, name, out LoadCase loadCase))
				return Solve(model, units, loadCase, freedomCase);
			return Solve(model, units, name, freedomCase);
		}

		/// <summary>
		/// Solves elastic static equilibrium using model-unit input values and solver-unit element formulations.
		/// </summary>
		private static AnalysisResult Solve(StructuralModel model, SolverUnits units, string loadCaseName,
			double selfWeightMultiplier, int freedomCase)
		{
			if (model == null) throw new ArgumentNullException("model");
			var map = DofMap.Build(model, units, freedomCase);
			var result = new AnalysisResult { EquationCount = map.EquationCount };
			var builder = new SymmetricSparseBuilder(map.EquationCount);

			var beams = new List<BeamElementData>();
			double scale = 0.0;
			foreach (var beam in model.LineElements.OfType<BeamElement>())
			{
				var data = BuildBeam(beam, units, model.Gravity, loadCaseName, selfWeightMultiplier, result.Warnings);
				if (data == null) continue;
				beams.Add(data);
				Assemble(data, map, builder);
				// Only beam and shell diagonals set the scale, not springs or links, so the link
				// penalty and drilling terms follow element stiffness alone.
				scale = Math.Max(scale, LargestDiagonal(data.GlobalStiffness));
			}

			var shells = new List<ShellElementData>();
			foreach (var shell in model.AreaElements.OfType<ShellElement>())
			{
				foreach (var data in BuildShell(shell, units, result.Warnings))
				{
					shells.Add(data);
					Assemble(data, map, builder);
					scale = Math.Max(scale, LargestDiagonal(data.GlobalStiffness));
				}
			}

			// Spring supports add stiffness on the diagonal only.
			foreach (var (equation, value) in map.SpringDiagonals())
				builder.Add(equation, equation, value);

			// Rigid links are enforced by a penalty scaled to the stiffest diagonal entry.
			double linkStiffness = (scale > 0.0 ? scale : 1.0) * 1e6;
			// The link penalty is 1e6 times the largest element diagonal. A diagonal of 2e5 gives
			// 2e11; with no elements it is 1e6.
			int addedLinks = 0;
			foreach (var link in model.Elements.OfType<LinkElement>())
				if (AssembleLink(link, units, map, builder, linkStiffness)) addedLinks++;
			if (addedLinks > 0)
				result.Warnings.Add(string.Format(
					Messages.LinearAnalysis_AddedPenaltySpringsForLinks, addedLinks)
					+ Messages.LinearAnalysis_PenaltySpringsAreNotASolvedContact);

			var stiffness = builder.Build();
			// This must run after every element, spring and link term is in the builder, because
			// it reads the diagonal of the built matrix. The builder keeps those terms, so
			// rebuilding gives the old matrix plus the new diagonal entries.
			int drilling = StabilizeDrillingDofs(stiffness, builder, scale, map);
			if (drilling > 0)
			{
				stiffness = builder.Build();
				result.Warnings.Add(string.Format(Messages.LinearAnalysis_DrillingStabilization, drilling)
					+ Messages.LinearAnalysis_LargerValuesStiffenInPlaneRotation);
			}

			SparseLdl factor;
			// The factorization runs before any loads are converted, so an unstable model fails
			// with a node and DOF message.
			try { factor = SparseLdl.Factorize(stiffness, 1e-12); }
			catch (SingularMatrixException ex) { throw new AnalysisException(FormatSingularity(ex, map)); }

			var nodalLoads = ConvertNodalLoads(model, units, loadCaseName, beams, shells, map, result.Warnings);
			var loadVector = new double[map.EquationCount];
			foreach (int id in map.NodeIds)
				for (int i = 0; i < DofsPerNode; i++)
				{
					int eq = map.Equation(id, i);
					// Restrained DOFs have a negative equation number, so loads on them never
					// reach the load vector. They return when reactions subtract the applied
					// loads.
					if (eq >= 0 && nodalLoads.TryGetValue(id, out var nodeLoad)) loadVector[eq] += nodeLoad[i];
				}

			var displacements = factor.Solve(loadVector);
			var displacementsByNode = AssignDisplacements(units, map, displacements, result);
			ComputeBeamForces(units, map, beams, shells, displacementsByNode, nodalLoads, result);
			return result;
		}

		/// <summary>
		/// Builds a beam element's local and global stiffness with releases, its fixed-end forces and its axial prestress.
		/// </summary>
		private static BeamElementData BuildBeam(BeamElement beam, SolverUnits units, Vector3 gravity,
			string loadCaseName, double selfWeightMultiplier, List<string> warnings)
		{
			var beamProperty = beam.Property as BeamSectionProperty;
			if (beamProperty == null || beamProperty.Section == null)
			{
				warnings.Add(string.Format(Messages.LinearAnalysis_BeamSkippedBecauseANoSectionIsAssigned, beam.Id));
				return null;
			}

			var material = beamProperty.Material;
			var section = beamProperty.Section;

			var start = ToVector(beam.Start.Position, units);
			var end = ToVector(beam.End.Position, units);
			double length;
			// Local axes from the orientation, rotated about the member axis by RotationDegrees.
			var axes = BeamStiffness.LocalAxes(start, end, beam.Orientation, beam.RotationDegrees, out length);
			double e = material.YoungsModulus, g = material.ShearModulus;

			double[,] local;
			if (beam.BeamType == BeamType.Truss || beam.BeamType == BeamType.Cable)
			{
				// A cable without prestress is still assembled as a truss after the warning.
				if (beam.BeamType == BeamType.Cable && beam.PrestressForce == 0.0)
					warnings.Add(string.Format(
						Messages.LinearAnalysis_CableElementHasNoPrestressAssignedItNeitherCarriesLoadNorSolves,
						beam.Id) + Messages.LinearAnalysis_PrestressForceIsTensileOrCompressive);
				local = BeamStiffness.LocalTruss(e, section.Area, length);
			}
			else
			{
				// A zero or negative torsional constant is warned about but still assembled.
				if (section.J <= 0.0)
					warnings.Add(string.Format(Messages.LinearAnalysis_BeamHasZeroTorsionalConstant, beam.Id));
				local = BeamStiffness.LocalFrame(e, g, section.Area, section.Iy, section.Iz, section.J, length);
				if (beam.HasReleases)
					local = BeamStiffness.ApplyReleases(local,
						BeamStiffness.ReleaseFlags(beam.StartRelease, beam.EndRelease));
			}
			var global = BeamStiffness.ToGlobal(local, axes);
			var fixedEndForces = GetBeamFixedEndForces(beam, section, material, axes, length, units, gravity, loadCaseName,
				selfWeightMultiplier, warnings);

			// Axial prestress: geometric stiffness of a bar plus equal and opposite axial end forces.
			double prestress = units.ForceToInternal(beam.PrestressForce);
			if (prestress != 0.0)
			{
				// The bar's direction cosines are the first row of the local axes, which is the
				// member axis.
				var geometric = GeometricStiffness.Bar(prestress, axes[0, 0], axes[0, 1], axes[0, 2], length);
				for (int i = 0; i < 12; i++)
					for (int j = 0; j < 12; j++)
						global[i, j] += geometric[i, j];
				// Equal and opposite axial entries at start (index 0) and end (index 6). P = 10
				// gives −10 and +10, which are then applied as nodal loads and taken back out of
				// the end forces.
				fixedEndForces[0] += -prestress;
				fixedEndForces[6] += prestress;
			}

			return new BeamElementData
			{
				Element = beam,
				LocalStiffness = local,
				GlobalStiffness = global,
				Axes = axes,
				Nodes = new[] { beam.Start.Id, beam.End.Id },
				FixedEndForces = fixedEndForces
			};
		}

		/// <summary>
		/// Converts supported beam loads to internal units, expressing each distributed load in local
		/// axes to compute consistent fixed-end forces plus the internal-units self-weight each element adds.
		/// </summary>
		internal static double[] GetBeamFixedEndForces(BeamElement beam, CrossSection section, Material material,
			double[,] axes, double length,
			SolverUnits units, Vector3 gravity, string loadCaseName, double selfWeightMultiplier, List<string> warnings)
		{
			var feForces = new double[12];
			foreach (var load in beam.Loads)
			{
				// A null case name lets every load through. Otherwise names are compared ignoring
				// case.
				if (loadCaseName != null && !Same(load.CaseName, loadCaseName))
					continue;

				var line = load as LineLoad;
				if (line != null)
				{
					var qStart = ConvertLineForce(line.ForcePerLengthStart, line.Axes, axes, units);
					var qEnd = ConvertLineForce(line.ForcePerLengthEnd, line.Axes, axes, units);
					Add(feForces, BeamLoads.ConsistentNodalLoad(qStart, qEnd,
						line.StartPosition, line.EndPosition, length));
				}
				else
				{
					WarnUnsupportedLoad(warnings, load);
				}
			}

			// Self-weight: density × area gives a line force along the gravity vector.
			if (selfWeightMultiplier != 0.0 && material.Density > 0.0)
			{
				double w = material.Density * section.Area * selfWeightMultiplier * 1e-9;
				var g = BeamLoads.ToLocal(new Vector3(gravity.X * w, gravity.Y * w, gravity.Z * w), axes);
				// Self weight is the same local force at both ends, so it is a uniform load along
				// the whole member.
				Add(feForces, BeamLoads.ConsistentNodalLoad(g, g, 0.0, 1.0, length));
			}

			return feForces;
		}

		/// <summary>
		/// Converts one line-load force per-unit-length vector to internal units; local axes pass through, other axes are projected onto the beam axes.
		/// </summary>
		private static Vector3 ConvertLineForce(Vector3 force, LoadAxes axes, double[,] beamAxes, SolverUnits units)
		{
			var converted = new Vector3(units.LineForceToInternal(force.X), units.LineForceToInternal(force.Y), units.LineForceToInternal(force.Z));
			// Local-axis loads are already in member axes; all others are projected onto them.
			if (axes != LoadAxes.Local)
				return BeamLoads.ToLocal(converted, beamAxes);
			return converted;
		}

		/// <summary>
		/// Splits a shell into triangles from its first node and builds each triangle's stiffness and prestress forces.
		/// </summary>
		private static IEnumerable<ShellElementData> BuildShell(ShellElement shell, SolverUnits units, List<string> warnings)
		{
			var shellProperty = shell.Property as ShellSectionProperty;
			if (shellProperty == null)
			{
				warnings.Add(string.Format(Messages.LinearAnalysis_ShellSkippedBecauseNoShellSectionIsAssigned, shell.Id));
				yield break;
			}
			// A Null type, or a shell with neither thickness positive, is skipped without a
			// warning.
			if (shellProperty.Type == ShellType.Null || (shellProperty.Thickness <= 0.0 && shellProperty.BendingThickness <= 0.0))
				yield break;
			bool plateBending = shellProperty.Type != ShellType.Membrane; // plate/shell have bending stiffness
			if (shellProperty.Type != ShellType.Membrane)
				warnings.Add(string.Format(Messages.LinearAnalysis_PlateShellIsCurrentlyTreatedAsAMembraneInPlaneBendingStiffnessIsTheNext, shell.Id));
			double youngsModulus = shellProperty.Material.YoungsModulus;
			double poissonsRatio = shellProperty.Material.PoissonsRatio;

			var nodes = shell.Nodes;
			// Fan triangulation from node 0: n nodes give n − 2 triangles, so a quad gives (0,1,2)
			// and (0,2,3). Fewer than three nodes give no triangle.
			for (int k = 1; k + 1 < nodes.Count; k++)
			{
				var triangle = new[] { nodes[0], nodes[k], nodes[k + 1] };
				var points = new[] { ToVector(triangle[0].Position, units), ToVector(triangle[1].Position, units), ToVector(triangle[2].Position, units) };
				Vector3 origin;
				var axes = ShellStiffness.LocalPlane(points, out origin);
				// Local in-plane node coordinates.
				ShellStiffness.ToLocal2D(points, axes, origin, out double[] lx, out double[] ly);
				var local = ShellStiffness.TriangleLocal(lx, ly, youngsModulus, poissonsRatio, shellProperty.Thickness,
					shellProperty.BendingThickness, true, plateBending);
				double[] prestressForces = null;
				var prestress = shell.Prestress;
				if (prestress.Any)
				{
					var nx = units.LineForceToInternal(prestress.Nx);
					var ny = units.LineForceToInternal(prestress.Ny);
					var nxy = units.LineForceToInternal(prestress.Nxy);
					var kg = GeometricStiffness.MembraneTriangleLocal(lx, ly, nx, ny, nxy);
					for (int i = 0; i < 18; i++)
						for (int j = 0; j < 18; j++)
							local[i, j] += kg[i, j];
					// In-plane prestress forces at the three nodes, rotated from the element plane to global axes.
					var planeForces = GeometricStiffness.MembranePrestressForceLocal(lx, ly, nx, ny, nxy);
					prestressForces = new double[9];
					// The in-plane (u, v) forces are rotated to global axes using the first two
					// rows of the triangle axes. Only the three translations per node are filled.
					for (int i = 0; i < 3; i++)
					{
						double fu = planeForces[2 * i];
						double fv = planeForces[2 * i + 1];
						prestressForces[i * 3] = fu * axes[0, 0] + fv * axes[1, 0];
						prestressForces[i * 3 + 1] = fu * axes[0, 1] + fv * axes[1, 1];
						prestressForces[i * 3 + 2] = fu * axes[0, 2] + fv * axes[1, 2];
					}
				}
				yield return new ShellElementData
				{
					Element = shell,
					GlobalStiffness = ShellStiffness.ToGlobal(local, axes),
					Nodes = new[] { triangle[0].Id, triangle[1].Id, triangle[2].Id },
					Area = ShellTriangleArea(points),
					Normal = new Vector3(axes[2, 0], axes[2, 1], axes[2, 2]),
					PrestressForces = prestressForces
				};
			}
		}

		/// <summary>
		/// Adds one beam element's global stiffness matrix to this analysis' running total.
		/// </summary>
		private static void Assemble(BeamElementData data, DofMap map, SymmetricSparseBuilder builder)
		{
			var equations = BeamEquations(data, map);
			for (int i = 0; i < 12; i++)
			{
				if (equations[i] < 0)
					continue;
				// Only the upper triangle (j ≥ i) goes to the symmetric builder. Restrained
				// equations and zero entries are skipped.
				for (int j = i; j < 12; j++)
				{
					if (equations[j] < 0)
						continue;
					double value = data.GlobalStiffness[i, j];
					if (value != 0.0)
						builder.Add(equations[i], equations[j], value);
				}
			}
		}

		/// <summary>
		/// Adds one triangular shell element's global stiffness matrix to the analysis' running total.
		/// </summary>
		private static void Assemble(ShellElementData data, DofMap map, SymmetricSparseBuilder builder)
		{
			var equations = new int[18];
			for (int node = 0; node < 3; node++)
				for (int dof = 0; dof < DofsPerNode; dof++)
					equations[node * DofsPerNode + dof] = map.Equation(data.Nodes[node], dof);
			for (int i = 0; i < 18; i++)
			{
				if (equations[i] < 0)
					continue;
				for (int j = i; j < 18; j++)
				{
					if (equations[j] < 0)
						continue;
					double value = data.GlobalStiffness[i, j];
					if (value != 0.0)
						builder.Add(equations[i], equations[j], value);
				}
			}
		}

		/// <summary>
		/// Largest absolute diagonal entry of a stiffness matrix—used to scale stabilization terms to the model.
		/// </summary>
		private static double LargestDiagonal(double[,] matrix)
		{
			double max = 0.0;
			int n = matrix.GetLength(0);
			for (int i = 0; i < n; i++) max = Math.Max(max, Math.Abs(matrix[i, i]));
			return max;
		}

		/// <summary>
		/// Assembles a rigid link element as a penalty stiffness on one constraint row per active
		/// component (Dx/Dy/Dz, Rx/Ry/Rz). Returns true if contributions were added.
		/// </summary>
		internal static bool AssembleLink(LinkElement link, SolverUnits units, DofMap map,
			SymmetricSparseBuilder builder, double penalty)
		{
			var rows = new List<double[]>();
			var pStart = ToVector(link.Start.Position, units);
			var pEnd = ToVector(link.End.Position, units);
			double dx = pEnd.X - pStart.X, dy = pEnd.Y - pStart.Y, dz = pEnd.Z - pStart.Z;

			// Translations: end displacement equals start displacement plus start rotation × offset.
			if (link.Dx)
			{
				// Each translational row encodes end displacement = start displacement + start
				// rotation × offset. For the x component this is u1x − u0x − θy·dz + θz·dy = 0, so
				// the start Ry entry is −dz and the Rz entry is +dy.
				var row = ConstraintRow(0, 6);
				row[4] = -dz;
				row[5] = dy;
				rows.Add(row);
			}
			if (link.Dy)
			{
				// With an offset of dx = 2 only, this row reads u1y − u0y − 2·θz = 0: the end
				// moves 2·θz further in Y than the start.
				var row = ConstraintRow(1, 7);
				row[3] = dz;
				row[5] = -dx;
				rows.Add(row);
			}
			if (link.Dz)
			{
				var row = ConstraintRow(2, 8);
				row[3] = -dy;
				row[4] = dx;
				rows.Add(row);
			}

			// Rotations: equal rotation at both ends.
			if (link.Rx) rows.Add(ConstraintRow(3, 9));
			if (link.Ry) rows.Add(ConstraintRow(4, 10));
			if (link.Rz) rows.Add(ConstraintRow(5, 11));

			// A link with no active component adds nothing and is left out of the penalty warning
			// count.
			if (rows.Count == 0) return false;

			var idx = new int[12];
			for (int i = 0; i < DofsPerNode; i++) { idx[i] = map.Equation(link.Start.Id, i); idx[DofsPerNode + i] = map.Equation(link.End.Id, i); }

			foreach (var r in rows)
			{
				// Rows are scaled to unit length so the penalty is the same whatever the offset.
				// For example, −1 and +1 with an offset term of 3 give a norm of √11.
				double s = 0.0; for (int a = 0; a < 12; a++) s += r[a] * r[a];
				s = Math.Sqrt(s);
				if (s <= 0.0) continue;

				for (int a = 0; a < 12; a++) r[a] /= s;                       // unit combination

				// The penalty times the outer product r·rᵀ is added to the upper triangle only.
				// Terms on restrained equations are dropped, which holds those displacements at
				// zero inside the constraint.
				for (int a = 0; a < 12; a++)
					if (idx[a] >= 0 && r[a] != 0.0)
						for (int b = a; b < 12; b++)
							if (idx[b] >= 0 && r[b] != 0.0)
								builder.Add(idx[a], idx[b], penalty * r[a] * r[b]);
			}
			return true;
		}

		/// <summary>
		/// Reads one beam element's twelve equation numbers, which is used for assembly.
		/// </summary>
		private static int[] BeamEquations(BeamElementData data, DofMap map)
		{
			var equations = new int[12];
			for (int node = 0; node < 2; node++)
				for (int dof = 0; dof < DofsPerNode; dof++)
					equations[node * DofsPerNode + dof] = map.Equation(data.Nodes[node], dof);
			return equations;
		}

		/// <summary>
		/// A constraint row over the twelve link DOFs: -1 at the start DOF and +1 at the end DOF.
		/// </summary>
		private static double[] ConstraintRow(int startDof, int endDof)
		{
			var row = new double[12];
			row[startDof] = -1.0;
			row[endDof] = 1.0;
			return row;
		}

		/// <summary>
		/// Records each load that has no meaning in this analysis.
		/// </summary>
		internal static void WarnUnsupportedLoad(List<string> warnings, Load load)
		{
			string message = Messages.LinearAnalysis_UnsupportedLoadTypeNoEquivalentNodalLoadsGenerated
				+ load.GetType().Name + Messages.LinearAnalysis_ForThisElement;
			// The message names only the load type, so each unsupported type is reported once
			// however many elements carry it.
			if (!warnings.Contains(message))
				warnings.Add(message);
		}

		/// <summary>
		/// Gathers the nodal loads in internal units: point loads, beam fixed-end forces, shell prestress
		/// forces and shell area loads lumped equally to the three triangle nodes.
		/// </summary>
		private static Dictionary<int, double[]> ConvertNodalLoads(StructuralModel model, SolverUnits units,
			string loadCaseName, List<BeamElementData> beams, List<ShellElementData> shells, DofMap map,
			List<string> warnings)
		{
			// Every mapped node starts with a zero load, so the load loops only add. Loads on
			// nodes outside the map are dropped.
			var result = map.NodeIds.ToDictionary(id => id, _ => new double[DofsPerNode]);

			foreach (PointLoad pl in model.Loads)
			{
				if (loadCaseName != null && !Same(pl.CaseName, loadCaseName))
					continue;

				if (!result.TryGetValue(pl.Node.Id, out var values))
					continue;
				values[0] += units.ForceToInternal(pl.Force.X);
				values[1] += units.ForceToInternal(pl.Force.Y);
				values[2] += units.ForceToInternal(pl.Force.Z);
				values[3] += units.MomentToInternal(pl.Moment.X);
				values[4] += units.MomentToInternal(pl.Moment.Y);
				values[5] += units.MomentToInternal(pl.Moment.Z);
			}

			// Beam fixed-end forces, rotated to global axes.
			foreach (var beam in beams)
			{
				var forces = BeamStiffness.ToGlobalVector(beam.FixedEndForces, beam.Axes);
				for (int node = 0; node < 2; node++)
				{
					if (!result.TryGetValue(beam.Nodes[node], out var values))
						continue;
					for (int dof = 0; dof < DofsPerNode; dof++)
						values[dof] += forces[node * DofsPerNode + dof];
				}
			}

			// Shell prestress forces.
			foreach (var shell in shells)
			{
				if (shell.PrestressForces == null)
					continue;
				for (int node = 0; node < 3; node++)
				{
					if (!result.TryGetValue(shell.Nodes[node], out var values))
						continue;
					for (int dof = 0; dof < 3; dof++)
						values[dof] += shell.PrestressForces[node * 3 + dof];
				}
			}

			// Area loads, a third of each triangle's resultant at every node.
			foreach (var shell in shells)
			{
				foreach (var load in shell.Element.Loads)
				{
					if (loadCaseName != null && !Same(load.CaseName, loadCaseName)) continue;

					Vector3 force;
					var vector = load as AreaVectorLoad;
					if (vector != null)
					{
						force = new Vector3(units.AreaForceToInternal(vector.ForcePerArea.X) * shell.Area,
							units.AreaForceToInternal(vector.ForcePerArea.Y) * shell.Area,
							units.AreaForceToInternal(vector.ForcePerArea.Z) * shell.Area);
					}
					else
					{
						var pressure = load as AreaPressureLoad;
						if (pressure != null)
						{
							// The triangle normal (the third row of its axes) sets the direction
							// of the pressure force.
							double p = pressure.Pressure * shell.Area;
							force = new Vector3(shell.Normal.X * p, shell.Normal.Y * p, shell.Normal.Z * p);
						}
						else
						{
							WarnUnsupportedLoad(warnings, load);
							continue;
						}
					}

					// Each node gets a third of the triangle's resultant. An area of 0.5 with 6
					// per unit area in Z gives a total of 3 and 1 per node.
					var share = new Vector3(force.X / 3.0, force.Y / 3.0, force.Z / 3.0);
					for (int node = 0; node < 3; node++)
					{
						if (!result.TryGetValue(shell.Nodes[node], out var values))
							continue;
						values[0] += share.X;
						values[1] += share.Y;
						values[2] += share.Z;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Stores the displacements per node: internal units for force recovery, model units in the result.
		/// </summary>
		private static Dictionary<int, double[]> AssignDisplacements(SolverUnits units, DofMap map,
			double[] displacements, AnalysisResult result)
		{
			var byNode = new Dictionary<int, double[]>();
			foreach (int nodeId in map.NodeIds)
			{
				var internalValues = new double[DofsPerNode];
				var modelValues = new double[DofsPerNode];
				for (int dof = 0; dof < DofsPerNode; dof++)
				{
					int eq = map.Equation(nodeId, dof);
					// Restrained DOFs have no equation and report zero displacement.
					double value = eq >= 0 ? displacements[eq] : 0.0;
					internalValues[dof] = value;
					// Translations are converted to model length. Rotations are returned
					// unchanged.
					modelValues[dof] = dof < 3 ? units.LengthToModel(value) : value;
				}

				byNode[nodeId] = internalValues;
				result.Displacements[nodeId] = modelValues;
			}

			return byNode;
		}

		/// <summary>
		/// Recovers the member end forces of each beam and the support reactions from the internal nodal forces.
		/// </summary>
		private static void ComputeBeamForces(SolverUnits units, DofMap map, List<BeamElementData> beams,
			List<ShellElementData> shells, Dictionary<int, double[]> displacements,
			Dictionary<int, double[]> nodalLoads, AnalysisResult result)
		{
			var internalForces = map.NodeIds.ToDictionary(id => id, _ => new double[DofsPerNode]);

			foreach (var shell in shells)
			{
				var displacementValues = new double[18];
				for (int node = 0; node < 3; node++)
					Array.Copy(displacements[shell.Nodes[node]], 0, displacementValues, node * DofsPerNode, DofsPerNode);
				var force = Multiply(shell.GlobalStiffness, displacementValues);
				for (int node = 0; node < 3; node++)
					for (int dof = 0; dof < DofsPerNode; dof++)
						internalForces[shell.Nodes[node]][dof] += force[node * DofsPerNode + dof];
			}

			foreach (var beam in beams)
			{
				var displacementValues = new double[12];
				for (int node = 0; node < 2; node++)
					Array.Copy(displacements[beam.Nodes[node]], 0, displacementValues, node * DofsPerNode, DofsPerNode);

				// End forces use LocalStiffness, which holds the releases. The prestress geometric
				// term was added only to GlobalStiffness.
				var local = BeamStiffness.ToLocalVector(displacementValues, beam.Axes);
				var elastic = Multiply(beam.LocalStiffness, local);
				var end = new double[12];
				for (int i = 0; i < 12; i++)
					end[i] = ToExternal(elastic[i] - beam.FixedEndForces[i], i % DofsPerNode, units);

				result.MemberEndForces[beam.Element.Id] = end;

				var global = Multiply(beam.GlobalStiffness, displacementValues);
				for (int node = 0; node < 2; node++)
					for (int dof = 0; dof < DofsPerNode; dof++)
						internalForces[beam.Nodes[node]][dof] += global[node * DofsPerNode + dof];
			}

			foreach (int nodeId in map.NodeIds)
			{
				var values = new double[DofsPerNode];
				bool restrained = false;
				for (int dof = 0; dof < DofsPerNode; dof++)
				{
					if (!map.IsRestrained(nodeId, dof))
						continue;

					double load = nodalLoads.TryGetValue(nodeId, out var nodeLoad) ? nodeLoad[dof] : 0;
					// Reaction = element forces K·u at the restrained DOF minus the load applied
					// there. Only DOFs restrained in the map are reported, and nodes with none get
					// no entry.
					values[dof] = ToExternal(internalForces[nodeId][dof] - load, dof, units);
					restrained = true;
				}

				if (restrained)
					result.Reactions[nodeId] = values;
			}
		}

		/// <summary>
		/// Adds tiny positive stiffness to rotational equations whose diagonal is practically zero.
		/// </summary>
		internal static int StabilizeDrillingDofs(SymmetricSparseMatrix matrix, SymmetricSparseBuilder builder,
			double scale, DofMap map)
		{
			var diagonals = matrix.Diagonal();
			var drilling = new bool[diagonals.Length];
			foreach (int nodeId in map.NodeIds)
				for (int dof = 3; dof < 6; dof++)
				{
					int eq = map.Equation(nodeId, dof);
					if (eq >= 0) drilling[eq] = true;
				}

			// A model without beams or shells has scale 0, so unit scale is used instead.
			double normal = scale > 0.0 ? scale : 1.0;
			// Both limits follow the stiffest element diagonal. With scale = 1e8, diagonals of at
			// most 1e-4 count as vanishing and receive 100. Only rotational equations (DOFs 3–5)
			// are checked; a zero translational diagonal is left for the factorization to report.
			double threshold = normal * 1e-12, penalty = normal * 1e-6;
			int count = 0;
			for (int i = 0; i < diagonals.Length; i++)
				if (drilling[i] && Math.Abs(diagonals[i]) <= threshold)
				{
					builder.Add(i, i, penalty);
					count++;
				}

			return count;
		}

		/// <summary>
		/// Converts physical-unit vectors to work units before element assembly—this is the solver unit system boundary.
		/// </summary>
		internal static Vector3 ToVector(Vector3 value, SolverUnits units)
		{
			return new Vector3(units.LengthToInternal(value.X), units.LengthToInternal(value.Y),
				units.LengthToInternal(value.Z));
		}

		/// <summary>
		/// Area of a triangle given by its three corner points.
		/// </summary>
		private static double ShellTriangleArea(Vector3[] points)
		{
			// Half the cross-product magnitude. Edges (1,0,0) and (0,2,0) give cz = 2 and an area
			// of 1, and collinear points give 0.
			var a = points[1] - points[0];
			var b = points[2] - points[0];
			double cx = a.Y * b.Z - a.Z * b.Y;
			double cy = a.Z * b.X - a.X * b.Z;
			double cz = a.X * b.Y - a.Y * b.X;
			return 0.5 * Math.Sqrt(cx * cx + cy * cy + cz * cz);
		}

		/// <summary>
		/// Converts work-unit end forces to model units: forces for DOFs 0–2, moments for DOFs 3–5.
		/// </summary>
		internal static double ToExternal(double value, int dof, SolverUnits units)
		{
			return dof >= 3 ? units.MomentToModel(value) : units.ForceToModel(value);
		}

		/// <summary>Adds the source values to the target element by element.</summary>
		private static void Add(double[] target, double[] source)
		{
			for (int i = 0; i < target.Length; i++) target[i] += source[i];
		}

		/// <summary>
		/// Case-insensitive comparison of load case names.
		/// </summary>
		private static bool Same(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The product of a square matrix and a vector, used when calculating element forces from computed displacements.
		/// </summary>
		private static double[] Multiply(double[,] matrix, double[] vector)
		{
			int n = matrix.GetLength(0);
			var result = new double[n];
			for (int i = 0; i < n; i++)
			{
				double sum = 0.0;
				for (int j = 0; j < n; j++)
					sum += matrix[i, j] * vector[j];

				result[i] = sum;
			}

			return result;
		}

		/// <summary>
		/// Names the node and degree of freedom at which the factorization found the stiffness singular.
		/// </summary>
		internal static string FormatSingularity(SingularMatrixException exception, DofMap map)
		{
			// Maps the failing equation back to a node and DOF. If no mapped DOF matches, the
			// exception's own message is returned.
			foreach (int nodeId in map.NodeIds)
				for (int dof = 0; dof < DofsPerNode; dof++)
					if (map.Equation(nodeId, dof) == exception.Dof)
					{
						// The order follows DOF indices 0–5.
						string[] names = { "X", "Y", "Z", "Rx", "Ry", "Rz" };
						return string.Format(
							Messages.LinearAnalysis_NodeHasUnrestrainedDegreeOfFreedom, nodeId,
							names[dof]) + Messages.LinearAnalysis_SingularityHint;
					}

			return exception.Message;
		}

		#region Data structures

		/// <summary>Beam stiffness in local and global axes, its axes, nodes and fixed-end forces.</summary>
		private sealed class BeamElementData
		{
			public BeamElement Element;
			public double[,] LocalStiffness;
			public double[,] GlobalStiffness;
			public double[,] Axes;
			public int[] Nodes;
			public double[] FixedEndForces;
		}

		/// <summary>One shell triangle: global stiffness, nodes, area, unit normal and prestress forces.</summary>
		private sealed class ShellElementData
		{
			public ShellElement Element;
			public double[,] GlobalStiffness;
			public int[] Nodes;
			public double Area;
			public Vector3 Normal;
			/// <summary>
			/// Prestress forces at the three nodes in global axes (three components each); null when unstressed.
			/// </summary>
			public double[] PrestressForces;
		}

		#endregion
	}
}
