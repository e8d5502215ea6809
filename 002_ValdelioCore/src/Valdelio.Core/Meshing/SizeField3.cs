using Valdelio.Core.Geometry;

using System;
using System.Collections.Generic;

namespace Valdelio.Core.Meshing {
  /// <summary>Sparse 3D point-cloud size field. Point sources only.</summary>
  public sealed class SizeField3 {
    private readonly double hMax;
    private readonly double hMin;
    private readonly double grading;

    /// <summary>Source points; null means no sources.</summary>
    private readonly List<Vector3> sources;

    /// <summary>Cell key → source indices.</summary>
    private readonly Dictionary<long, List<int>> grid;

    public SizeField3(
        IReadOnlyList<Vector3> features, double hMax, double hMin, double grading) {
      this.hMax = hMax;
      // Clamping hMin to hMax keeps the cut-off from going negative. If hMin > hMax, both become
      // hMax, the cut-off is 0 and the field is uniform.
      this.hMin = Math.Min(hMin, hMax);
      // The 0.05 floor keeps the division below bounded. For example, hMax 1, hMin 0.1 and grading
      // 0.3 give a cut-off of 3.
      this.grading = Math.Max(0.05, grading);
      this.cutOff = (this.hMax - this.hMin) / this.grading;

      // With no features or a zero cut-off, sources stays null, grid and cellSize are never set,
      // and SizeAt returns hMax everywhere.
      if (features == null || features.Count == 0 || cutOff <= 0) {
        this.sources = null;
        return;
      }

      this.sources = new List<Vector3>(features);
      // The hMin floor stops tiny cells when the cut-off is small. A cut-off of 3 gives cells of
      // 0.75.
      this.cellSize = Math.Max(this.hMin, cutOff / 4.0);            // query cost ~ (cutOff/cell)^3 neighbourhood
      this.grid = new Dictionary<long, List<int>>();
      for (int i = 0; i < sources.Count; i++) {
        long key = Key(sources[i]);                     // CELL, not raw coordinate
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

    public double SizeAt(Vector3 p) {
      if (this.sources == null) {
        return hMax;
      }
      double distance = NearestDistance(p);
      if (distance >= cutOff) {
        return hMax;
      }
      // The size is hMin at a source and rises linearly to hMax at the cut-off, so the field has
      // no jump there.
      return hMin + grading * distance;
    }

    /// <summary>Nearest-neighbour distance.</summary>
    private double NearestDistance(Vector3 p) {
      int cx = Cell(p.X);
      int cy = Cell(p.Y);
      int cz = Cell(p.Z);
      // Starting at the cut-off means sources beyond it never count. A result equal to the cut-off
      // is read by SizeAt as "none near".
      double best = cutOff;
      // For example, a cut-off of 3 with cells of 0.75 gives 4 + 1 = 5 rings.
      int rings = (int)Math.Ceiling(cutOff / cellSize) + 1;
      for (int ring = 0; ring <= rings; ring++) {
        // The query point can sit anywhere in its own cell, so a cell in ring r is at least (r -
        // 1) cells away.
        double ringMin = (ring - 1) * cellSize;        // distance floor of this shell
        if (ring > 0 && ringMin > best) {
          break;
        }
        for (int x = cx - ring; x <= cx + ring; x++) {
          for (int y = cy - ring; y <= cy + ring; y++) {
            for (int z = cz - ring; z <= cz + ring; z++) {
              // Only the SHELL — inner cells were scanned in earlier rings.
              if (ring > 0 && Math.Abs(x - cx) != ring && Math.Abs(y - cy) != ring
                  && Math.Abs(z - cz) != ring) {
                continue;
              }
              if (grid.TryGetValue(Pack(x, y, z), out var list)) {
                foreach (int s in list) {
                  double distance = Vector3.Distance(sources[s], p);
                  if (distance < best) {
                    best = distance;
                  }
                }
              }
            }
          }
        }
      }
      return best;
    }

    /// <summary>Cut-off beyond which the field is hMax — no need to go further.</summary>
    private readonly double cutOff;

    /// <summary>Cell size = cut-off / 4, so the common query touches ~64 potential cells.</summary>
    private readonly double cellSize;

    /// <summary>3D cell index.</summary>
    private int Cell(double coordinate) => (int)Math.Floor(coordinate / cellSize);
    /// <summary>
    /// Pack keeps the low 21 bits of each index, so indices 2^21 apart share a key. Distances are
    /// computed from the real points, so a shared key only adds candidates.
    /// </summary>
    private long Key(Vector3 p) => Pack(Cell(p.X), Cell(p.Y), Cell(p.Z));

    /// <summary>21 bits per axis.</summary>
    private static long Pack(int x, int y, int z) =>
        ((long)(x & 0x1FFFFF) << 42) | ((long)(y & 0x1FFFFF) << 21) | (z & 0x1FFFFF);
  }
}
