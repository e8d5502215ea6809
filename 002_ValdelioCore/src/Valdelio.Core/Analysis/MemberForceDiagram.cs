using System;
using System.Collections.Generic;
using System.Linq;
using Valdelio.Core.Analysis.Elements;
using Valdelio.Core.Geometry;
using Valdelio.Core.Loads;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Analysis
{
    /// <summary>
    /// Sampled local force and deflection curves along a line member between its endpoints. Axial,
    /// shear, torsion and bending follow from statics on the actual member, so mid-span loading shows up even though
    /// the FE element itself only feels it implicitly through the fixed-end forces.
    /// </summary>
    public sealed class MemberForceDiagram
    {
        /// <summary>Id of the beam element this diagram describes.</summary>
        public int ElementId { get; internal set; }

        /// <summary>Member name (falls back to the element id).</summary>
        public string Name { get; internal set; } = "";

        /// <summary>Member length in model units.</summary>
        public double Length { get; internal set; }

        /// <summary>Sample coordinates measured from the start node, in model length units.</summary>
        public double[] X { get; internal set; } = Array.Empty<double>();

        /// <summary>Axial force in model force units (tension positive).</summary>
        public double[] N { get; internal set; } = Array.Empty<double>();

        /// <summary>Transverse shear along the local y axis in model force units.</summary>
        public double[] Vy { get; internal set; } = Array.Empty<double>();

        /// <summary>Transverse shear along the local z axis in model force units.</summary>
        public double[] Vz { get; internal set; } = Array.Empty<double>();

        /// <summary>Torsion about the member axis in model moment units.</summary>
        public double[] T { get; internal set; } = Array.Empty<double>();

        /// <summary>Bending about the local y axis in model moment units.</summary>
        public double[] My { get; internal set; } = Array.Empty<double>();

        /// <summary>Bending about the local z axis in model moment units.</summary>
        public double[] Mz { get; internal set; } = Array.Empty<double>();

        /// <summary>Local x displacement in model length units.</summary>
        public double[] DispX { get; internal set; } = Array.Empty<double>();

        /// <summary>Local y displacement in model length units.</summary>
        public double[] DispY { get; internal set; } = Array.Empty<double>();

        /// <summary>Local z displacement in model length units.</summary>
        public double[] DispZ { get; internal set; } = Array.Empty<double>();

        /// <summary>Rotation about the local x axis (radians).</summary>
        public double[] RotX { get; internal set; } = Array.Empty<double>();

        /// <summary>Rotation about the local y axis (radians).</summary>
        public double[] RotY { get; internal set; } = Array.Empty<double>();

        /// <summary>Rotation about the local z axis (radians).</summary>
        public double[] RotZ { get; internal set; } = Array.Empty<double>();

        /// <summary>Number of sampled stations.</summary>
        public int Count => X.Length;

        /// <summary>The extreme (signed, largest-magnitude) value of an array.</summary>
        public static double Extreme(double[] series)
        {
            // An empty series returns 0. On equal magnitudes the first value is kept.
            double value = 0;
            foreach (double v in series)
            {
                if (Math.Abs(v) > Math.Abs(value)) value = v;
            }
            return value;
        }

        /// <summary>The force component vector at every station: {N, Vy, Vz, T, My, Mz}.</summary>
        public double[][] StationForces()
        {
            // Assumes every force array has Count entries, which Sample guarantees.
            var result = new double[Count][];
            for (int i = 0; i < Count; i++)
            {
                result[i] = new[] { N[i], Vy[i], Vz[i], T[i], My[i], Mz[i] };
            }
            return result;
        }

        /// <summary>
        /// Samples a result's member diagram for a beam element. <paramref name="stations"/> are evenly spread along the
        /// member; the diagram is null when the element is not a beam, has no recorded end forces or is degenerate.
        /// </summary>
        public static MemberForceDiagram? Sample(StructuralModel model, AnalysisResult result, int elementId, SolverUnits units, int stations = 33)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (result == null) throw new ArgumentNullException(nameof(result));
            // At least two stations, so the divisor stations - 1 is never zero.
            if (stations < 2) stations = 2;

            BeamElement? beam = model.LineElements.OfType<BeamElement>().FirstOrDefault(element => element.Id == elementId);
            if (beam == null) return null;
            // At least 12 entries are required, but only the first six, the start-node forces, are
            // read. The rest of the section follows by statics.
            if (!result.MemberEndForces.TryGetValue(elementId, out double[]? end) || end.Length < 12) return null;

            Vector3 a = ToInternal(beam.Start.Position, units);
            Vector3 b = ToInternal(beam.End.Position, units);
            double[,] axes = BeamStiffness.LocalAxes(a, b, beam.Orientation, beam.RotationDegrees, out double internalLength);
            // A zero-length member has no local axes or stations, so no diagram is produced.
            if (internalLength <= 0) return null;

            // Hermite evaluation below uses the length in model units. Statics uses
            // internalLength.
            double length = units.LengthToModel(internalLength);

            // Member end forces arrive in model units; scale them to the internal units the loads use.
            var startForce = new Vector3(units.ForceToInternal(end[0]), units.ForceToInternal(end[1]), units.ForceToInternal(end[2]));
            var startMoment = new Vector3(units.MomentToInternal(end[3]), units.MomentToInternal(end[4]), units.MomentToInternal(end[5]));

            // Positions are fractions clamped to [0, 1] and scaled to the member. For example,
            // 0.25 to 0.75 on a length of 4 gives 1 to 3. Loads whose end is not beyond their
            // start are dropped, which also keeps the division by (e - s) below non-zero.
            List<(Vector3 A, Vector3 B, double S, double E)> distributed = beam.Loads
                .OfType<LineLoad>()
                .Select(l => (
                    ToLocal(l.ForcePerLengthStart, l.Axes, axes, units),
                    ToLocal(l.ForcePerLengthEnd, l.Axes, axes, units),
                    Clamp01(l.StartPosition) * internalLength,
                    Clamp01(l.EndPosition) * internalLength))
                .Where(l => l.Item4 > l.Item3)
                .ToList();

            Vector3 IntensityAt(double xi)
            {
                var intensity = Vector3.Zero;
                foreach (var (la, lb, s, e) in distributed)
                {
                    // Both bounds are inclusive, so where one load ends exactly where another
                    // starts, both count at that point.
                    if (xi < s || xi > e) continue;
                    double f = (xi - s) / (e - s);
                    intensity += la + (lb - la) * f;
                }
                return intensity;
            }

            // End displacements are rotated into the member's local axes before the shape
            // functions use them.
            double[] da = DofEntries(result, beam.Start.Id, axes);
            double[] db = DofEntries(result, beam.End.Id, axes);

            var diagram = new MemberForceDiagram
            {
                ElementId = elementId,
                Name = string.IsNullOrEmpty(beam.Name) ? $"M{elementId}" : beam.Name,
                Length = length,
                X = new double[stations], N = new double[stations], Vy = new double[stations], Vz = new double[stations],
                T = new double[stations], My = new double[stations], Mz = new double[stations],
                DispX = new double[stations], DispY = new double[stations], DispZ = new double[stations],
                RotX = new double[stations], RotY = new double[stations], RotZ = new double[stations],
            };

            // The per-station running totals make the load integration a linear accumulation rather than
            // re-summing the prefix at every station.
            var axis = new Vector3(1, 0, 0);
            // runningForce accumulates the integral of q, and runningSecond accumulates the
            // integral of x·q, from the start node to the current station.
            Vector3 runningForce = Vector3.Zero, runningSecond = Vector3.Zero;
            double previousX = 0;
            Vector3 previousIntensity = IntensityAt(0);

            for (int i = 0; i < stations; i++)
            {
                double xi = internalLength * i / (stations - 1);

                if (i > 0)
                {
                    Vector3 intensity = IntensityAt(xi);
                    double step = xi - previousX;
                    // Trapezoid rule. For example, intensities 2 and 4 over a step of 0.5 add 1.5.
                    // It is exact for linear loads, but a load edge falling between stations is
                    // smeared over that step.
                    Vector3 force = (previousIntensity + intensity) * (0.5 * step);
                    // Trapezoid rule applied to x·q, which gives the first moment of the load
                    // about the start node.
                    Vector3 second = (previousIntensity * previousX + intensity * xi) * (0.5 * step);
                    runningForce += force;
                    runningSecond += second;
                    previousIntensity = intensity;
                    previousX = xi;
                }

                // Section forces measured from the start node along local x.
                Vector3 total = startForce + runningForce;
                // Moment at x about the section: start moment, plus the start force acting at
                // lever -x, plus each load at s acting at lever (s - x), integrated as axis ×
                // (∫s·q ds - x·∫q ds).
                Vector3 localMoment = startMoment - Vector3.Cross(axis, startForce) * xi + Vector3.Cross(axis, runningSecond - runningForce * xi);

                diagram.X[i] = units.LengthToModel(xi);
                diagram.N[i] = units.ForceToModel(total.X);
                diagram.Vy[i] = units.ForceToModel(total.Y);
                diagram.Vz[i] = units.ForceToModel(total.Z);
                diagram.T[i] = units.MomentToModel(localMoment.X);
                diagram.My[i] = units.MomentToModel(localMoment.Y);
                diagram.Mz[i] = units.MomentToModel(localMoment.Z);

                // Displacement is the cubic Hermite shape evaluated from the end DOF entries.
                double t = (double)i / (stations - 1);
                // t runs from 0 to 1. The end entries are passed as stored in the result, without
                // unit conversion.
                HermiteBeam.Local deflection = HermiteBeam.Evaluate(da, db, t, length);
                diagram.DispX[i] = deflection.Ux;
                diagram.DispY[i] = deflection.Uy;
                diagram.DispZ[i] = deflection.Uz;
                diagram.RotX[i] = deflection.Rx;
                diagram.RotY[i] = deflection.Ry;
                diagram.RotZ[i] = deflection.Rz;
            }

            return diagram;
        }

        private static double[] DofEntries(AnalysisResult result, int nodeId, double[,] axes)
        {
            // A node with no displacement entry, or one with fewer than six, is treated as having
            // zero movement at that end.
            if (!result.Displacements.TryGetValue(nodeId, out double[]? global) || global.Length < 6) return new double[6];

            // Translations and rotations are rotated separately by the same matrix.
            Vector3 translation = Apply(axes, global[0], global[1], global[2]);
            Vector3 rotation = Apply(axes, global[3], global[4], global[5]);
            return new[] { translation.X, translation.Y, translation.Z, rotation.X, rotation.Y, rotation.Z };
        }

        /// <summary>
        /// Multiplies the 3×3 matrix by the column vector (x, y, z). Each row is dotted with the
        /// vector.
        /// </summary>
        private static Vector3 Apply(double[,] rotation, double x, double y, double z)
            => new Vector3(rotation[0, 0] * x + rotation[0, 1] * y + rotation[0, 2] * z,
                           rotation[1, 0] * x + rotation[1, 1] * y + rotation[1, 2] * z,
                           rotation[2, 0] * x + rotation[2, 1] * y + rotation[2, 2] * z);

        private static Vector3 ToInternal(Vector3 value, SolverUnits units)
            => new Vector3(units.LengthToInternal(value.X), units.LengthToInternal(value.Y), units.LengthToInternal(value.Z));

        private static Vector3 ToLocal(Vector3 value, LoadAxes axes, double[,] rotation, SolverUnits units)
        {
            var internalValue = new Vector3(units.LineForceToInternal(value.X), units.LineForceToInternal(value.Y), units.LineForceToInternal(value.Z));
            // Only Local loads skip the rotation. Any other axes value is treated as global and
            // rotated into member axes.
            return axes == LoadAxes.Local ? internalValue : Apply(rotation, internalValue.X, internalValue.Y, internalValue.Z);
        }

        private static double Clamp01(double value) => Math.Max(0, Math.Min(1, value));
    }
}
