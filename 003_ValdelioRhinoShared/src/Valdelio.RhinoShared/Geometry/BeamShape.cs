using Valdelio.Core.Analysis.Elements;
using Valdelio.Core.Geometry;
using RhinoGeometry = Rhino.Geometry;

namespace Valdelio.RhinoShared;

/// <summary>
/// Displaced polyline points of a beam for drawing its deformed shape.
/// </summary>
/// <remarks>
/// The local axes come from <see cref="BeamStiffness.LocalAxes"/> and the displacement field from
/// <see cref="HermiteBeam.Evaluate"/>. Straight members are interpolated linearly.
/// </remarks>
public static class BeamShape
{
    /// <summary>One polyline vertex of a deformed member.</summary>
    public readonly struct Sample
    {
        public Sample(RhinoGeometry.Point3d point, RhinoGeometry.Vector3d disp) { Point = point; Disp = disp; }

        /// <summary>The deformed position.</summary>
        public RhinoGeometry.Point3d Point { get; }

        /// <summary>The unscaled displacement vector the point was moved by.</summary>
        public RhinoGeometry.Vector3d Disp { get; }
    }

    /// <summary>
    /// The deformed polyline of one beam. <paramref name="d1"/>/<paramref name="d2"/> are the end
    /// displacements: translations at indices 0..2 and rotations at 3..5, in global axes. They are projected
    /// onto the member's local axes and evaluated with the Hermite shape functions; with
    /// <paramref name="straight"/> the translations are interpolated linearly along the chord.
    /// </summary>
    public static Sample[] Deflected(Vector3 start, Vector3 end, Vector3 up, double rollDeg,
                                     double[] d1, double[] d2, double scale, int segments, bool straight = false)
    {
        // Guarantees at least one span, so i / segments never divides by zero.
        if (segments < 1)
        {
            segments = 1;
        }

        var start3 = new RhinoGeometry.Point3d(start.X, start.Y, start.Z);
        var end3 = new RhinoGeometry.Point3d(end.X, end.Y, end.Z);
        // Only the first three entries of each array are read here. The bending path below also
        // reads entries 3..5.
        var nodeTrans1 = new RhinoGeometry.Vector3d(d1[0], d1[1], d1[2]);
        var nodeTrans2 = new RhinoGeometry.Vector3d(d2[0], d2[1], d2[2]);

        // Straight member: linear interpolation of the end translations along the chord.
        if (straight)
        {
            // Rotations and local axes are ignored in this branch.
            var chord = new Sample[segments + 1];
            for (var i = 0; i <= segments; i++)
            {
                double t = (double)i / segments;
                var trans = nodeTrans1 * (1.0 - t) + nodeTrans2 * t;
                var onChord = start3 + (end3 - start3) * t;
                // Point carries the scaled displacement. Disp keeps the unscaled value.
                chord[i] = new Sample(onChord + trans * scale, trans);
            }

            return chord;
        }

        double[,] axes = BeamStiffness.LocalAxes(start, end, up, rollDeg, out double length);
        var axisX = new RhinoGeometry.Vector3d(axes[0, 0], axes[0, 1], axes[0, 2]);
        var axisY = new RhinoGeometry.Vector3d(axes[1, 0], axes[1, 1], axes[1, 2]);
        var axisZ = new RhinoGeometry.Vector3d(axes[2, 0], axes[2, 1], axes[2, 2]);

        var nodeRot1 = new RhinoGeometry.Vector3d(d1[3], d1[4], d1[5]);
        var nodeRot2 = new RhinoGeometry.Vector3d(d2[3], d2[4], d2[5]);
        // Dot products with each row of axes project global vectors into local x, y, z.
        double[] startDof =
        {
            nodeTrans1 * axisX, nodeTrans1 * axisY, nodeTrans1 * axisZ,
            nodeRot1 * axisX, nodeRot1 * axisY, nodeRot1 * axisZ,
        };
        double[] endDof =
        {
            nodeTrans2 * axisX, nodeTrans2 * axisY, nodeTrans2 * axisZ,
            nodeRot2 * axisX, nodeRot2 * axisY, nodeRot2 * axisZ,
        };

        var points = new Sample[segments + 1];
        for (int i = 0; i <= segments; i++)
        {
            double t = (double)i / segments;
            // t runs from 0 to 1 along the member. The length lets the end rotations contribute to
            // the lateral deflection.
            HermiteBeam.Local local = HermiteBeam.Evaluate(startDof, endDof, t, length);
            // Maps the local displacement back to global axes.
            var disp = axisX * local.Ux + axisY * local.Uy + axisZ * local.Uz;
            var onChord = start3 + (end3 - start3) * t;
            points[i] = new Sample(onChord + disp * scale, disp);
        }

        return points;
    }
}
