using System;
using System.Collections.Generic;

namespace Valdelio.Core.Analysis.LinearAlgebra
{
    /// <summary>
    /// Incrementally accumulates stiffness contributions and produces a symmetric sparse
    /// matrix in CSC format, storing ONLY one triangle (and the diagonal). The builder never
    /// allocates n×n and walks only the contributions that are actually present.
    ///
    /// Usage:
    ///     builder.Add(i, j, value)   for every contributing entry (duplicates are summed)
    ///     builder.Build()            returns the symmetric matrix
    /// </summary>
    public sealed class SymmetricSparseBuilder
    {
        private readonly int _n;
        /// <summary>
        /// Triplet lists grow with every nonzero Add, duplicates included. They are never cleared,
        /// so Build can be called again and gives the same result.
        /// </summary>
        private readonly List<int> _rows = new List<int>();
        private readonly List<int> _cols = new List<int>();
        private readonly List<double> _values = new List<double>();

        public SymmetricSparseBuilder(int n)
        {
            if (n < 0) throw new ArgumentOutOfRangeException(nameof(n));
            _n = n;
        }

        /// <summary>
        /// Adds a value at (i, j). The matrix is treated as symmetric, so (i, j) and (j, i) are the same
        /// entry — entries are stored in one triangle, and adding both (i, j) and (j, i) sums twice.
        /// Zero values are skipped.
        /// </summary>
        public void Add(int i, int j, double value)
        {
            // A zero value returns before the range checks, so an out-of-range index with value 0
            // does not throw.
            if (value == 0.0) return;
            // The uint cast rejects both negative indices and indices ≥ n in one comparison.
            if ((uint)i >= (uint)_n) throw new ArgumentOutOfRangeException(nameof(i));
            if ((uint)j >= (uint)_n) throw new ArgumentOutOfRangeException(nameof(j));
            // Example: Add(2, 0, 1) and Add(0, 2, 3) are both stored at (0, 2) and summed to 4 in
            // column 2.
            if (i > j) { int t = i; i = j; j = t; } // keep one triangle (row <= col)
            _rows.Add(i);
            _cols.Add(j);
            _values.Add(value);
        }

        /// <summary>
        /// Compresses the accumulated entries into CSC form.
        /// Counting sort by column in O(nnz + n); within each column rows are ascending and
        /// duplicate (row, col) pairs are summed. Entries that sum to exactly 0 are dropped.
        /// </summary>
        public SymmetricSparseMatrix Build()
        {
            int count = _values.Count;

            // 1) Count entries per column (column of an entry = max(row, col)).
            var counts = new int[_n + 1];
            for (int t = 0; t < count; t++) counts[_cols[t]]++;

            // 2) Column pointers + scatter into column-grouped, unsorted, unsummed arrays.
            var columnPointers0 = new int[_n + 1];
            {
                int running = 0;
                // Prefix sum of the counts, so columnPointers0[n] equals count.
                for (int c = 0; c <= _n; c++)
                {
                    columnPointers0[c] = running;
                    if (c < _n) running += counts[c];
                }
            }

            // A copy, because columnPointers0 must keep the column boundaries for step 3 while
            // next advances.
            var next = (int[])columnPointers0.Clone();
            var rowScratch = new int[count];
            var valueScratch = new double[count];
            for (int t = 0; t < count; t++)
            {
                int p = next[_cols[t]]++;
                rowScratch[p] = _rows[t];
                valueScratch[p] = _values[t];
            }

            // 3) Per column: sort by row, sum duplicates, drop entries that cancelled to exactly 0.
            var columnPointers = new int[_n + 1];
            var rowIndices = new int[count];
            var values = new double[count];
            int writePos = 0;
            for (int c = 0; c < _n; c++)
            {
                columnPointers[c] = writePos;
                int from = columnPointers0[c], to = columnPointers0[c + 1];
                if (from == to) continue; // empty column
                // Sorts rows in place and moves the matching values with them.
                Array.Sort(rowScratch, valueScratch, from, to - from);
                int i = from;
                while (i < to)
                {
                    int row = rowScratch[i];
                    double sum = 0.0;
                    while (i < to && rowScratch[i] == row) sum += valueScratch[i++];
                    // A diagonal entry that cancels exactly is dropped too, and Diagonal() then
                    // reports 0 for it.
                    if (sum != 0.0)
                    {
                        rowIndices[writePos] = row;
                        values[writePos++] = sum;
                    }
                }
            }
            // NonZeros reads this final pointer.
            columnPointers[_n] = writePos;

            // Trim once if cancellation happened.
            if (writePos != count)
            {
                Array.Resize(ref rowIndices, writePos);
                Array.Resize(ref values, writePos);
            }

            return new SymmetricSparseMatrix(_n, columnPointers, rowIndices, values);
        }
    }
}
