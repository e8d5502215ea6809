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
      // The floor of 1e-9 keeps Cell from dividing by zero and keeps AnyWithin's reach finite when
      // a zero or negative size is given.
      this.cellSize = Math.Max(cellSize, 1e-9);
    }

    /// <summary>Register one constraint segment (do not cross).</summary>
    public void Add(Vec2 a, Vec2 b) {
      int index = starts.Count;
      starts.Add(a);
      ends.Add(b);

      // Rasterise the segment's bounding rectangle into cells — conservative, O(1) per vertex query.
      int minX = Cell(Math.Min(a.X, b.X));
      int maxX = Cell(Math.Max(a.X, b.X));
      int minY = Cell(Math.Min(a.Y, b.Y));
      int maxY = Cell(Math.Max(a.Y, b.Y));

      for (int x = minX; x <= maxX; x++) {
        for (int y = minY; y <= maxY; y++) {
          long key = Pack(x, y);
          if (!grid.TryGetValue(key, out var list)) {
            grid[key] = list = new List<int>();
          }
          list.Add(index);
        }
      }
    }

    /// <summary>True iff some constraint passes within radius of the point (2D distance).</summary>
    public bool AnyWithin(Vec2 point, double radius) {
      // Radius 2.5 over cell size 1 gives reach 3, a 7 x 7 block; any segment closer than the
      // radius has a registered cell inside it.
      int reach = (int)Math.Ceiling(radius / cellSize);
      int cx = Cell(point.X);
      int cy = Cell(point.Y);
      double radiusSq = radius * radius;

      for (int x = cx - reach; x <= cx + reach; x++) {
        for (int y = cy - reach; y <= cy + reach; y++) {
          if (!grid.TryGetValue(Pack(x, y), out var list)) {
            continue;
          }
          foreach (int index in list) {
            if (DistanceSqToSegment(point, starts[index], ends[index]) <= radiusSq) {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>Squared distance from a point to a segment (clamped).</summary>
    internal static double DistanceSqToSegment(Vec2 point, Vec2 start, Vec2 end) {
      Vec2 direction = end - start;
      double lengthSq = Vec2.Dot(direction, direction);
      // A zero-length segment is treated as a point, which also avoids dividing by zero below.
      if (lengthSq <= 0) {
        return Vec2.DistanceSq(point, start);
      }
      double t = Vec2.Dot(point - start, direction) / lengthSq;
      if (t < 0) {
        t = 0;
      } else if (t > 1) {
        t = 1;
      }
      return Vec2.DistanceSq(point, start + direction * t);
    }

    /// <summary>Cell index.</summary>
    private int Cell(double coordinate) => (int)Math.Floor(coordinate / cellSize);
    /// <summary>
    /// The uint cast stops a negative y from sign-extending over x's high bits: (0, -1) packs to
    /// 0x00000000FFFFFFFF.
    /// </summary>
    private static long Pack(int x, int y) => ((long)x << 32) ^ (uint)y;
  }
}
