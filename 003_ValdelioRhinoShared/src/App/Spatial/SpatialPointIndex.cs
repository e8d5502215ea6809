/*
 * Merges 3D points that lie within a tolerance by bucketing each into a grid of cubes twice the
 * tolerance wide, so a lookup scans only the 27 cells around a point. FindOrAddPoint returns a
 * nearby stored index or appends the point, and SetPoint moves a stored point between buckets.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace App.Spatial;

sealed class SpatialPointIndex {
    readonly double tolerance;
    readonly double cellSize;
    readonly List<Point3d> points = new();
    readonly Dictionary<long, List<int>> cells = new();

    public SpatialPointIndex(double tolerance) {
        this.tolerance = Math.Max(tolerance, 1e-12);
        // A cell is wider than the tolerance, so any match lies in a neighbouring cell.
        cellSize = Math.Max(this.tolerance * 2, 1e-9);
    }

    public Point3d GetPoint(int index) => points[index];

    public void SetPoint(int index, Point3d point) {
        long oldKey = CellKey(CellIndex(points[index].X), CellIndex(points[index].Y), CellIndex(points[index].Z));
        long newKey = CellKey(CellIndex(point.X), CellIndex(point.Y), CellIndex(point.Z));
        if (oldKey != newKey) {
            if (cells.TryGetValue(oldKey, out var oldCell)) oldCell.Remove(index);
            if (!cells.TryGetValue(newKey, out var newCell)) cells[newKey] = newCell = new();
            newCell.Add(index);
        }
        points[index] = point;
    }

    public int FindOrAddPoint(Point3d point) {
        int cellX = CellIndex(point.X);
        int cellY = CellIndex(point.Y);
        int cellZ = CellIndex(point.Z);
        double toleranceSquared = tolerance * tolerance;
        for (int x = cellX - 1; x <= cellX + 1; x++)
        for (int y = cellY - 1; y <= cellY + 1; y++)
        for (int z = cellZ - 1; z <= cellZ + 1; z++) {
            if (!cells.TryGetValue(CellKey(x, y, z), out var candidates)) continue;
            // Returns the first match in scan order, not necessarily the nearest.
            foreach (int candidate in candidates) if (points[candidate].DistanceToSquared(point) <= toleranceSquared) return candidate;
        }
        int index = points.Count;
        points.Add(point);
        long key = CellKey(cellX, cellY, cellZ);
        if (!cells.TryGetValue(key, out var cell)) cells[key] = cell = new();
        cell.Add(index);
        return index;
    }

    int CellIndex(double coordinate) => (int)Math.Floor(coordinate / cellSize);
    static long CellKey(int x, int y, int z)
        => (long)(x & 0x1FFFFF) << 42 | (long)(y & 0x1FFFFF) << 21 | (uint)(z & 0x1FFFFF);
}
