/*
 * Builds a four-sided box mesh that follows a member from start to end, with its cross-section set
 * by the member's local axes. Colour depends on the vertex order that Box produces. UnitScale
 * gives the factor from millimetres to model units.
 */
using Valdelio.Core.Analysis.Elements;
using Valdelio.Core.Geometry;
using Rhino;
using Rhino.Geometry;

namespace Valdelio.RhinoShared;

/// <summary>
/// Circumscribed boxes for the bake.
/// </summary>
public static class MemberSolids
{
	/// <summary>
	/// <c>RhinoMath.UnitScale(Millimeters, ModelUnitSystem)</c>: the millimetre→model-unit factor
	/// (0.001 on a metre doc, and when no document is open).
	/// </summary>
	public static double UnitScale()
	{
		Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
		return doc == null ? 0.001 : RhinoMath.UnitScale(UnitSystem.Millimeters, doc.ModelUnitSystem);
	}

	public static Mesh Box(Core.Geometry.Vector3 start, Core.Geometry.Vector3 end, Core.Geometry.Vector3 up, double rollDeg,
		double halfDepth, double halfWidth)
	{
		// Row 1 of the axes gives the width direction and row 2 the depth. A zero or negative
		// length returns null instead of a degenerate box.
		double[,] axes = BeamStiffness.LocalAxes(start, end, up, rollDeg, out double length);
		if (length <= 0)
			return null;

		Point3d s = new(start.X, start.Y, start.Z);
		Point3d e = new(end.X, end.Y, end.Z);
		Vector3d minor = new(axes[1, 0], axes[1, 1], axes[1, 2]);
		Vector3d major = new(axes[2, 0], axes[2, 1], axes[2, 2]);
		Vector3d w = minor * halfWidth;
		Vector3d d = major * halfDepth;

		// Vertices 0–3 ring the start section and 4–7 ring the end section in the same order. The
		// first two faces cap the ends and the other four form the sides.
		Mesh mesh = new();
		mesh.Vertices.Add(s - w - d);
		mesh.Vertices.Add(s + w - d);
		mesh.Vertices.Add(s + w + d);
		mesh.Vertices.Add(s - w + d);
		mesh.Vertices.Add(e - w - d);
		mesh.Vertices.Add(e + w - d);
		mesh.Vertices.Add(e + w + d);
		mesh.Vertices.Add(e - w + d);
		mesh.Faces.AddFace(0, 1, 2, 3);
		mesh.Faces.AddFace(7, 6, 5, 4);
		mesh.Faces.AddFace(0, 4, 5, 1);
		mesh.Faces.AddFace(1, 5, 6, 2);
		mesh.Faces.AddFace(2, 6, 7, 3);
		mesh.Faces.AddFace(3, 7, 4, 0);
		mesh.Normals.ComputeNormals();
		return mesh;
	}

	public static void Colour(Mesh box, System.Drawing.Color startColour, System.Drawing.Color endColour)
	{
		box.VertexColors.Clear();
		for (int i = 0; i < box.Vertices.Count; i++)
			box.VertexColors.Add(i < 4 ? startColour : endColour);
	}
}
