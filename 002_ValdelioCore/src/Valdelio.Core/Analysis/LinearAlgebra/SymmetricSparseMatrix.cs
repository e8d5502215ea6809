using System;

namespace Valdelio.Core.Analysis.LinearAlgebra
{
    /// <summary>
    /// Immutable square symmetric matrix in compressed sparse column (CSC) form,
    /// storing ONLY ONE TRIANGLE (diagonal included).
    ///
    /// Symmetry halves the storage versus full CSC: the other triangle is implied
    /// because A[i,j] = A[j,i] by definition, and never needs to be kept separately.
    ///
    /// Layout (per CSC convention, column-major):
    ///
    ///     Column c has entries with row indices in
    ///         ColumnPointers[c] .. ColumnPointers[c+1] - 1
    ///
    ///     RowIndices[... ] gives the row index r of each entry.
    ///
    ///     Values[k] is the matching entry A[RowIndices[k], c].
    /// </summary>
    public sealed class SymmetricSparseMatrix
    {
        private readonly int _n;
        private readonly int[] _columnPointers;
        private readonly int[] _rowIndices;
        private readonly double[] _values;

        /// <summary>
        /// Direct constructor for already-built CSC arrays. No validation is performed;
        /// consistency of the arrays is the caller's responsibility.
        /// </summary>
        internal SymmetricSparseMatrix(int n, int[] columnPointers, int[] rowIndices, double[] values)
        {
            _n = n;
            // The arrays are kept by reference, and the properties below return these same arrays,
            // not copies.
            _columnPointers = columnPointers;
            _rowIndices = rowIndices;
            _values = values;
        }

        public int N => _n;

        public int[] ColumnPointers => _columnPointers;

        public int[] RowIndices => _rowIndices;

        public double[] Values => _values;

        /// <summary>
        /// Counts stored entries of one triangle, so each off-diagonal pair counts once.
        /// </summary>
        public int NonZeros => _columnPointers[_n];

        /// <summary>
        /// Diagonal of the matrix as a length-N array.
        /// </summary>
        public double[] Diagonal()
        {
            var d = new double[_n];
            for (int c = 0; c < _n; c++)
            {
                for (int k = _columnPointers[c]; k < _columnPointers[c + 1]; k++)
                {
                    // Stops at the first diagonal entry; a column with no diagonal entry leaves 0.
                    if (_rowIndices[k] == c)
                    {
                        d[c] = _values[k];
                        break;
                    }
                }
            }
            return d;
        }

        /// <summary>
        /// Computes y = A * x where A is the symmetric matrix. Each stored off-diagonal
        /// entry contributes to BOTH y[r] and y[c].
        /// </summary>
        public double[] Multiply(double[] x)
        {
            if (x == null || x.Length != _n)
            {
                throw new ArgumentException(
                    $"Vector length does not match matrix order {_n}.",
                    nameof(x));
            }

            var y = new double[_n];
            for (int c = 0; c < _n; c++)
            {
                double xc = x[c];
                for (int k = _columnPointers[c]; k < _columnPointers[c + 1]; k++)
                {
                    int r = _rowIndices[k];
                    double a = _values[k];
                    y[r] += a * xc;
                    // The diagonal is added once. A stored off-diagonal a at (r, c) adds a·x[c] to
                    // y[r] and a·x[r] to y[c].
                    if (r != c)
                    {
                        // Off-diagonal: contributes to symmetric entry in row c.
                        y[c] += a * x[r];
                    }
                }
            }
            return y;
        }
    }
}
