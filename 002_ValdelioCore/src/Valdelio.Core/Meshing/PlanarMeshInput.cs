using System.Collections.Generic;

namespace Valdelio.Core.Meshing {
  /// <summary>Flat 2D loop+hole representation of a face. The authoritative mesher interface.</summary>
  public sealed class PlanarMeshInput {
    /// <summary>UV vertex table.</summary>
    public List<Vec2> Points => points;

    /// <summary>Outer loop(s), CCW. More than one means disjoint regions.</summary>
    public List<int[]> OuterLoops => outerLoops;

    /// <summary>Hole loops, CW.</summary>
    public List<int[]> HoleLoops => holeLoops;

    /// <summary>“do not cross” segments.</summary>
    public List<int[]> Constraints => constraints;

    /// <summary>Point source indices (UV-mapped to this face).</summary>
    private List<int> critical;

    /// <summary>
    /// Critical has no initializer, so it stays null until assigned. Readers must handle null,
    /// unlike the other lists.
    /// </summary>
    public List<int> Critical {
      get => critical;
      set => critical = value;
    }

    /// <summary>Literal 2D point sources.</summary>
    public List<Vec2> CriticalPoints => criticalPoints;

    /// <summary>
    /// These collections are readonly and exposed only through getters: fill them in place.
    /// Critical holds indices, while CriticalPoints holds coordinates.
    /// </summary>
    private readonly List<Vec2> points = new List<Vec2>();
    private readonly List<int[]> outerLoops = new List<int[]>();
    private readonly List<int[]> holeLoops = new List<int[]>();
    private readonly List<int[]> constraints = new List<int[]>();

    private readonly List<Vec2> criticalPoints = new List<Vec2>();
  }
}
