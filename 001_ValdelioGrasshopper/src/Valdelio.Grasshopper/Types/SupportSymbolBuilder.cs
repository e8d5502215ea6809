using Rhino;
using Rhino.Geometry;

namespace Valdelio.Grasshopper.Types;

/// <summary>
/// Pure geometry builder for the support-symbol markers. Stateless: returns Breps for a given anchor point,
/// reference plane and restraint flags. Restrained translations map to cones, restrained rotations to boxes
/// (one larger cube when all three rotations are restrained).
/// </summary>
public static class SupportSymbolBuilder
{
    private const double CONE_HEIGHT_RATIO = 0.4;
    private const double ALL_ROTATION_CUBE_MULTIPLIER = 1.5;

    /// <summary>
    /// Build the support marker Breps for a given plane and DOF triple. Returns an empty list when both
    /// translation and rotation flags are all <c>false</c> or both sizes are non-positive.
    /// </summary>
    /// <param name="origin">Marker anchor.</param>
    /// <param name="plane">Orientation reference. X/Y/Z axes drive marker direction.</param>
    /// <param name="translation">[Ux, Uy, Uz] flags, &quot;true&quot; means restrained.</param>
    /// <param name="rotation">[Rx, Ry, Rz] flags in the same convention.</param>
    /// <param name="coneSize">Radius at the cone base; the cone height is 40 % of it. Used only when translation flags are set.</param>
    /// <param name="boxSize">Edge length of a rotation box. The all-rotation cube uses 1.5 times this edge length.</param>
    public static List<Brep> Build(Point3d origin, Plane plane, bool[] translation, bool[] rotation, double coneSize, double boxSize)
    {
        List<Brep> breps = new();

        // Returns early only when both sizes are non-positive. If only one size is non-positive,
        // its markers are skipped per axis below.
        if (coneSize <= 0 && boxSize <= 0)
        {
            return breps;
        }

        // Markers point against the plane axes.
        Vector3d[] worldDirections = new[]
        {
            -plane.XAxis,  // Ux
            -plane.YAxis,  // Uy
            -plane.ZAxis   // Uz
        };

        double coneHeight = coneSize * CONE_HEIGHT_RATIO;

        // Both arrays must hold at least three flags. Indices 0, 1 and 2 stand for X, Y and Z.
        bool hasAllRotation = rotation[0] && rotation[1] && rotation[2];
        double rotationFootprint = 0.0;

        // All three rotations → single cube centered at origin.
        if (hasAllRotation && boxSize > 0)
        {
            double cubeSize = boxSize * ALL_ROTATION_CUBE_MULTIPLIER;
            breps.Add(CreateBox(new Plane(origin, plane.XAxis, plane.YAxis), cubeSize));
            // Half the cube edge. For example, boxSize 2 gives a cube of 3, and the cones start
            // 1.5 out, at the cube face.
            rotationFootprint = cubeSize * 0.5;
        }

        for (int i = 0; i < 3; i++)
        {
            bool hasTranslation = translation[i];
            bool hasRotation = rotation[i];
            if (!hasTranslation && !hasRotation)
            {
                continue;
            }

            Vector3d worldDir = worldDirections[i];
            // A zero plane axis cannot be unitized, so that axis gets no marker.
            if (!worldDir.Unitize())
            {
                continue;
            }

            double markerOffset = 0.0;

            if (hasAllRotation)
            {
                // With the shared cube, no per-axis box is drawn for this axis, even if it is
                // rotation-restrained.
                markerOffset = rotationFootprint;
            }
            else if (hasRotation && boxSize > 0)
            {
                // Box sits next to the origin along the axis direction.
                Point3d boxCenter = origin + worldDir * (boxSize * 0.5);
                breps.Add(CreateBox(new Plane(boxCenter, plane.XAxis, plane.YAxis), boxSize));
                // The box centre is at boxSize/2 with half an edge beyond it, so the cone starts
                // at the box's far face.
                markerOffset = boxSize;
            }

            if (hasTranslation && coneSize > 0)
            {
                // Cone base sits beyond the rotation marker, if any.
                Brep? coneBrep = new Cone(new Plane(origin + worldDir * markerOffset, worldDir), coneHeight, coneSize).ToBrep(true);
                // ToBrep may return null, in which case this cone is left out.
                if (coneBrep != null)
                {
                    breps.Add(coneBrep);
                }
            }
        }

        return breps;
    }

    /// <summary>
    /// size is the full edge length, and the box is centred on the plane origin.
    /// </summary>
    private static Brep CreateBox(Plane plane, double size)
    {
        Interval half = new(-size * 0.5, size * 0.5);
        return new Box(plane, half, half, half).ToBrep();
    }
}
