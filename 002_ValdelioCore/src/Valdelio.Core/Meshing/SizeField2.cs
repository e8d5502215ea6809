using System;
using System.Collections.Generic;

namespace Valdelio.Core.Meshing {
  /// <summary>Sparse 2D point-source size field over UV space.</summary>
  internal sealed class SizeField2 {
    /// <summary>Coarsest resolvable size.</summary>
    private readonly double hMax;

    /// <summary>Finest resolvable size.</summary>
    private readonly double hMin;

    private readonly double grading;

    /// <summary>Cut-off beyond which the field is hMax — no need to grid-query further.</summary>
    private readonly double cutOff;

    /// <summary>Grid cell size = cut-off / 4, so the common query touches ~9 cells.</summary>
    private readonly double cellSize;
    private readonly List<Vec2> sources;
    private readonly Dictionary<long, List<int>> grid;

    public SizeField2(
        IReadOnlyList<Vec2> features, double hMax, double hMin, double grading) {
      this.hMax = hMax;
      // Clamping keeps hMax - hMin from going negative, so cutOff is never negative.
      this.hMin = Math.Min(hMin, hMax);
      // The 0.05 floor keeps cutOff finite. A zero grading would make cutOff infinite, and a
      // negative one would make it negative.
      this.grading = Math.Max(0.05, grading);
      // This is the distance at which hMin + grading*d reaches hMax, so the field is continuous
      // there. Example: hMax 1, hMin 0.2, grading 0.35 gives cutOff ≈ 2.29.
      this.cutOff = (this.hMax - this.hMin) / this.grading;

      // No sources → uniform at hMax.
      if (features == null || features.Count == 0 || cutOff <= 0) {
        this.sources = null;
        return;
      }

      this.sources = new List<Vec2>(features);
      this.cellSize = Math.Max(this.hMin, cutOff / 4.0);            // query cost ~ (cutOff/cell)^2 per insertion
      this.grid = new Dictionary<long, List<int>>();
      for (int i = 0; i < sources.Count; i++) {
        long key = Pack(Cell(sources[i].X), Cell(sources[i].Y));
        if (!grid.TryGetValue(key, out var list)) {
          grid[key] = list = new List<int>();
        }
        list.Add(i);
      }
    }

    /// <summary>Coarsest resolvable size.</summary>
    public double HMax => hMax;

    /// <summary>Finest resolvable size.</summary>
    public double HMin => hMin;

    /// <summary>Size at this UV location: a linear blend toward hMin near each source,
    /// hMax beyond the cut-off.</summary>
    public double SizeAt(Vec2 a) {
      // When sources is null, cellSize and grid are never set, so this return must come before any
      // Cell call.
      if (sources == null) {
        return hMax;
      }
      int cx = Cell(a.X);
      int cy = Cell(a.Y);

      double best = cutOff;                 // distance to nearest source — cut-off if none reachable
      // The extra ring covers sources in cells that straddle the cut-off. With cellSize = cutOff/4
      // this gives 5 rings.
      int rings = (int)Math.Ceiling(cutOff / cellSize) + 1;

      for (int ring = 0; ring <= rings; ring++) {
        // Distance from any cell in this ring is at least (ring-1)*cellSize — prune once min ≤ that.
        double ringMin = (ring - 1) * cellSize;
        if (ring > 0 && ringMin > best) {
          break;
        }

        for (int i = cx - ring; i <= cx + ring; i++) {
          for (int j = cy - ring; j <= cy + ring; j++) {
            // Only the SHELL of this ring — the inner cells were scanned in earlier rings.
            if (ring > 0 && Math.Abs(i - cx) != ring && Math.Abs(j - cy) != ring) {
              continue;
            }
            long k = Pack(i, j);
            if (!grid.TryGetValue(k, out var list)) {
              continue;
            }
            foreach (int s in list) {
              double distance = Vec2.Distance(sources[s], a);
              if (distance < best) {
                best = distance;
              }
            }
          }
        }
      }

      if (best >= cutOff) {
        return hMax;                      // no source within cut-off → coarse
      }
      // Size is linear in distance, and at best = cutOff it would equal hMax exactly. Example:
      // best 1 with hMin 0.2 and grading 0.35 gives 0.55.
      return hMin + grading * best;
    }

    /// <summary>Cell index.</summary>
    private int Cell(double a) => (int)Math.Floor(a / cellSize);

    /// <summary>
    /// Casting b to uint stops a negative b from sign-extending into a's high 32 bits. This keeps
    /// distinct cell pairs on distinct keys.
    /// </summary>
    private static long Pack(int a, int b) => ((long)a << 32) ^ (uint)b;
  }
}
