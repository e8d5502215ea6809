/*
 * Converts between the core Vector3 type and RhinoCommon's Point3d and Vector3d by copying X, Y
 * and Z one for one, with no scaling or unit change.
 */
using Valdelio.Core.Geometry;
using Rhino.Geometry;

namespace Valdelio.RhinoShared
{
    public static class ModelConvert
    {
        public static Vector3 ToVector3(Point3d p) => new Vector3(p.X, p.Y, p.Z);
        public static Vector3 ToVector3(Vector3d v) => new Vector3(v.X, v.Y, v.Z);
        public static Point3d ToPoint3d(Vector3 v) => new Point3d(v.X, v.Y, v.Z);
        public static Vector3d ToVector3d(Vector3 v) => new Vector3d(v.X, v.Y, v.Z);
    }
}
