using System.Collections.Generic;

namespace Valdelio.Core.Meshing {
  /// <summary>Quad-dominant mesh over one face.</summary>
  public sealed class MeshResult {
    /// <summary>Flat 2D vertex table.</summary>
    public List<Vec2> Vertices => vertices;

    /// <summary>Per-vertex source index.</summary>
    public List<int> Source => source;

    /// <summary>Fully generalized. 3 = tri, 4 = quad, 5+ = n-gon (transitions).</summary>
    public List<int[]> Faces => faces;

    /// <summary>Quad count.</summary>
    private int quadCount;

    /// <summary>
    /// Set separately from Faces. Changing Faces does not update QuadCount or TriangleCount.
    /// </summary>
    public int QuadCount {
      get => quadCount;
      internal set => quadCount = value;
    }

    /// <summary>Triangle count.</summary>
    private int triangleCount;

    public int TriangleCount {
      get => triangleCount;
      internal set => triangleCount = value;
    }

    /// <summary>
    /// These lists are created once and returned by reference, so callers fill them in place rather
    /// than replacing them.
    /// </summary>
    private readonly List<Vec2> vertices = new List<Vec2>();
    private readonly List<int> source = new List<int>();
    private readonly List<int[]> faces = new List<int[]>();
  }
}
