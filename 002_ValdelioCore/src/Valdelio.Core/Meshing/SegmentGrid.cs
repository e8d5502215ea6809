using System;
using System.Collections.Generic;

namespace Valdelio.Core.Meshing {
  /// <summary>Uniform grid of constraint segments for near-constraint encroachment queries.</summary>
  internal sealed class SegmentGrid {
    private readonly double cellSize;

    private readonly List<Vec2> starts = new List<Vec2>();
    private readonly List<Vec2> ends = new List<Vec2>();

    /// <summary>Cell index → constraint indices that overlap it.</summary>
    private readonly Dictionary<long, List<int>> grid = new Dictionary<long, List<int>>();

    public SegmentGrid(double cellSize) {
      this.cellSize = Math.Max(cellSize, 1e-9);
    }

    /// <summary>Register one constraint segment (do not cross).</summary>
    public void Add(Vec2 a, Vec2 b) {
      int c = starts.Count;
      starts.Add(a);
      ends.Add(b);

      // Rasterise the segment's bounding rectangle into cells — conservative, O(1) per vertex query.
      int l = Cell(Math.Min(a.X, b.X));
      int d = Cell(Math.Max(a.X, b.X));
      int e = Cell(Math.Min(a.Y, b.Y));
      int g = Cell(Math.Max(a.Y, b.Y));

      for (int h = l; h <= d; h++) {
        for (int i = e; i <= g; i++) {
          long j = Pack(h, i);
          if (!grid.TryGetValue(j, out var list)) {
            grid[j] = list = new List<int>();
          }
          list.Add(c);
        }
      }
    }

    /// <summary>True iff some constraint passes within radius of the point (2D distance).</summary>
    public bool AnyWithin(Vec2 a, double b) {
      int c = (int)Math.Ceiling(b / cellSize);
      int d = Cell(a.X);
      int e = Cell(a.Y);
      double g = b * b;

      for (int h = d - c; h <= d + c; h++) {
        for (int i = e - c; i <= e + c; i++) {
          if (!grid.TryGetValue(Pack(h, i), out var j)) {
            continue;
          }
          foreach (int l in j) {
            if (DistanceSqToSegment(a, starts[l], ends[l]) <= g) {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>Squared distance from a point to a segment (clamped).</summary>
    internal static double DistanceSqToSegment(Vec2 a, Vec2 b, Vec2 c) {
      Vec2 d = c - b;
      double e = Vec2.Dot(d, d);
      if (e <= 0) {
        return Vec2.DistanceSq(a, b);
      }
      double g = Vec2.Dot(a - b, d) / e;
      if (g < 0) {
        g = 0;
      } else if (g > 1) {
        g = 1;
      }
      return Vec2.DistanceSq(a, b + d * g);
    }

    /// <summary>Cell index.</summary>
    private int Cell(double a) => (int)Math.Floor(a / cellSize);
    private static long Pack(int a, int b) => ((long)a << 32) ^ (uint)b;
  }
}
