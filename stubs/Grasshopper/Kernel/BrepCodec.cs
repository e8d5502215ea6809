// Stand-in for the binary brep form GH_Brep writes into a GH_IO chunk: each face as its boundary loops (planar faces exactly, curved faces as their mesh facets), rebuilt as joined planar faces.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    internal static class BrepCodec
    {
        private const int CurveSamples = 32;
        private const double Tolerance = 1e-6;

        public static byte[] Encode(Brep brep)
        {
            var faces = new List<List<List<Point3d>>>();
            foreach (var face in brep.Faces)
            {
                if (face.TryGetPlane(out _, 1e-9))
                {
                    faces.Add(face.Loops.OrderBy(l => l.LoopType == BrepLoopType.Outer ? 0 : 1)
                                        .Select(l => LoopPoints(l.To3dCurve()))
                                        .Where(l => l.Count >= 3)
                                        .ToList());
                    continue;
                }
                // Curved faces come back from Decode as flat mesh facets joined into planar faces,
                // whereas the real GH_Brep data keeps the surface itself.
                var meshes = Mesh.CreateFromBrep(face.DuplicateFace(false), MeshingParameters.Default) ?? new Mesh[0];
                foreach (var mesh in meshes)
                    for (int i = 0; i < mesh.Faces.Count; i++)
                    {
                        var f = mesh.Faces[i];
                        var corners = (f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C })
                            .Select(v => (Point3d)mesh.Vertices[v]).ToList();
                        corners.Add(corners[0]);
                        faces.Add(new List<List<Point3d>> { corners });
                    }
            }

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(faces.Count);
                foreach (var loops in faces)
                {
                    writer.Write(loops.Count);
                    foreach (var loop in loops)
                    {
                        writer.Write(loop.Count);
                        foreach (var p in loop)
                        {
                            writer.Write(p.X);
                            writer.Write(p.Y);
                            writer.Write(p.Z);
                        }
                    }
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static List<Point3d> LoopPoints(Curve curve)
        {
            if (curve == null) return new List<Point3d>();
            if (curve.TryGetPolyline(out Polyline polyline)) return polyline.ToList();
            // Trim curves that are not polylines are kept as 32 equal segments, so a circular hole
            // in a planar face comes back as a 32-sided polygon.
            var ts = curve.DivideByCount(CurveSamples, true);
            var points = ts == null ? new List<Point3d>() : ts.Select(curve.PointAt).ToList();
            if (points.Count > 0 && curve.IsClosed && points[0].DistanceTo(points[points.Count - 1]) > Tolerance)
                points.Add(points[0]);
            return points;
        }

        public static Brep Decode(byte[] data)
        {
            if (data == null || data.Length < 4) return null;
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                var pieces = new List<Brep>();
                int faceCount = reader.ReadInt32();
                for (int f = 0; f < faceCount; f++)
                {
                    int loopCount = reader.ReadInt32();
                    var curves = new List<Curve>();
                    for (int l = 0; l < loopCount; l++)
                    {
                        int count = reader.ReadInt32();
                        var polyline = new Polyline();
                        for (int i = 0; i < count; i++)
                            polyline.Add(new Point3d(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble()));
                        curves.Add(new PolylineCurve(polyline));
                    }
                    var planar = Brep.CreatePlanarBreps(curves, Tolerance);
                    if (planar != null) pieces.AddRange(planar);
                }
                if (pieces.Count == 0) return null;
                var joined = Brep.JoinBreps(pieces, Tolerance);
                return joined != null && joined.Length > 0 ? joined[0] : pieces[0];
            }
        }
    }
}
