using System;

namespace Valdelio.Core.Analysis.LinearAlgebra;

/// <summary>
/// Raised when a sparse LDL^T factorization meets a (numerically) zero pivot —
/// the matrix is singular, typically because the structure is a mechanism or
/// insufficiently supported. The exception carries the index of the
/// offending pivot, which is the 0-based dof of the column whose reduced
/// diagonal vanished.
/// </summary>
public sealed class SingularMatrixException : Exception
{
    /// <summary>
    /// The stored dof is the row k at which the pivot vanished; Factorize raises this before D[k]
    /// is written.
    /// </summary>
    private readonly int pivotIndex;

    public SingularMatrixException(int dof, string message)
        : base(message)
    {
        pivotIndex = dof;
    }

    /// <summary>0-based dof whose elimination left a zero/negligible pivot.</summary>
    public int Dof => pivotIndex;
}

/// <summary>
/// Direct sparse LDL^T factorization of a symmetric matrix. An
/// elimination-tree based symbolic phase predicts the patterns of the factor
/// columns, then a numeric phase computes L (unit lower triangular) and D
/// (diagonal) such that A = L·D·L^T, row by row.
/// <para>
/// Negative pivots are allowed, so indefinite matrices can be factorized;
/// only a (numerically) zero pivot stops the factorization.
/// </para>
/// <para>
/// Factor once, then solve per right-hand side: a forward solve, a division
/// by D and a backward solve.
/// </para>
/// </summary>
public sealed class SparseLdl
{
    private readonly int n;
    private readonly int[] pattern;       // column pointers into rowIndices/values
    private readonly int[] rowIndices;    // row index of each strictly lower L entry
    private readonly double[] values;     // strictly lower L values
    private readonly double[] diag;       // D diagonal

    private SparseLdl(int dimension, int[] pattern, int[] rowIndices, double[] values, double[] diag)
    {
        n = dimension;
        this.pattern = pattern;
        this.rowIndices = rowIndices;
        this.values = values;
        this.diag = diag;
    }

    /// <summary>The nnz count of the factor L (strictly lower part, diagonal excluded).</summary>
    public int FillIn => pattern[n];

    /// <summary>
    /// Factorize a symmetric matrix given as its upper triangle (including
    /// the diagonal), in CSC layout. <see cref="Solve"/> applies the factor
    /// to a right-hand side. The numeric phase computes one row of L at a
    /// time: it scatters column k of A into a dense work vector, collects the
    /// row's pattern from the elimination tree, and eliminates it against
    /// the columns already computed.
    /// </summary>
    public static SparseLdl Factorize(SymmetricSparseMatrix matrix, double zeroPivotTolerance = 1e-12)
    {
        if (matrix is null)
        {
            throw new ArgumentNullException(nameof(matrix));
        }
        var n = matrix.N;
        var cp = matrix.ColumnPointers;
        var ri = matrix.RowIndices;
        var ax = matrix.Values;

        // ----- symbolic phase: elimination tree + column counts -----
        var parent = new int[n];
        var flagTouched = new int[n];
        var columnLowerNnz = new int[n];
        for (var k = 0; k < n; k++)
        {
            parent[k] = -1;
            // Because parent[k] is still -1 here, the climb below stops at k whenever it reaches
            // it.
            flagTouched[k] = k;  // sentinel: no column has been walked by column k yet
            columnLowerNnz[k] = 0;
            for (var p = cp[k]; p < cp[k + 1]; p++)
            {
                var parentRow = ri[p];
                // Climbs the elimination tree from each strictly upper entry A[parentRow, k]
                // toward k. It stops at k, or at a node already reached for this column, so each
                // column of L is counted at most once per row k. The diagonal entry (row == k) is
                // skipped.
                while (parentRow < k && flagTouched[parentRow] != k)
                {
                    // The first k that reaches a node becomes its parent, which is the smallest
                    // row below the diagonal with a nonzero in that column of L.
                    if (parent[parentRow] == -1)
                    {
                        parent[parentRow] = k;
                    }
                    // Every node on the path has a nonzero L[k, parentRow], so that column's count
                    // grows by one.
                    columnLowerNnz[parentRow]++;
                    flagTouched[parentRow] = k;
                    parentRow = parent[parentRow];
                }
            }
        }

        // Column pointers for L. Only strict-lower entries are stored, since
        // D holds the diagonal and L is unit-lower.
        var pattern = new int[n + 1];
        for (var k = 0; k < n; k++)
        {
            // Prefix sum of the counts, e.g. counts [2, 1, 0] give pointers [0, 2, 3, 3].
            pattern[k + 1] = pattern[k] + columnLowerNnz[k];
        }
        var rowIndices = new int[pattern[n]];
        var values = new double[pattern[n]];

        var diag = new double[n];
        var work = new double[n];
        var stack = new int[n];
        // Rows are appended in increasing k, so each column's row indices end up in ascending
        // order.
        var nextFree = new int[n];  // per-column count of entries written so far

        // ----- numeric phase -----
        for (var k = 0; k < n; k++)
        {
            // Every slot of work is reset after use, so work is all zero at the start of each row.
            work[k] = 0.0;
            // The stack fills downward from n; stack[stackTop..n) holds the row's pattern.
            var stackTop = n;
            flagTouched[k] = k;  // sentinel: k marks its own traversal
            nextFree[k] = 0;

            // Scatter the k-th column of A into the dense work vector and
            // walk the elimination tree from each row up to row k, collecting
            // the rows of L's k-th row in topological order on the stack.
            for (var p = cp[k]; p < cp[k + 1]; p++)
            {
                var row = ri[p];
                if (row <= k)
                {
                    // += sums duplicate entries of the same row within the column.
                    work[row] += ax[p];
                    var depth = 0;
                    // For row == k nothing is pushed, because k is already flagged. Any other path
                    // ends at k or at a node collected by an earlier path.
                    while (flagTouched[row] != k)
                    {
                        stack[depth] = row;
                        depth++;
                        flagTouched[row] = k;
                        row = parent[row];
                    }
                    // Moves the path onto the top of the stack with the leaf first. Later paths
                    // land below earlier ones, so every column is processed before its ancestors
                    // in the tree.
                    while (depth > 0)
                    {
                        stackTop--;
                        depth--;
                        stack[stackTop] = stack[depth];
                    }
                }
            }
            var pivot = work[k];
            // The pivot starts as A[k, k]; clearing work[k] keeps the all-zero invariant for the
            // next row.
            work[k] = 0.0;
            // Eliminate row k against the collected columns and store
            // L[k, j] at the end of each column j.
            for (; stackTop < n; stackTop++)
            {
                var j = stack[stackTop];
                // This is L[k, j]·D[j], final once all descendants of j have been eliminated;
                // descendants come earlier on the stack.
                var preCapturedValue = work[j];
                work[j] = 0.0;
                var slot = pattern[j] + nextFree[j];
                // Only entries written so far, i.e. rows below k, enter the update.
                for (var p = pattern[j]; p < slot; p++)
                {
                    work[rowIndices[p]] -= values[p] * preCapturedValue;
                }
                // The pivot loses L[k, j]²·D[j].
                var dkjOverDj = preCapturedValue / diag[j];
                pivot -= dkjOverDj * preCapturedValue;
                rowIndices[slot] = k;
                values[slot] = dkjOverDj;
                nextFree[j]++;
            }
            // The tolerance is absolute and sign-blind, so negative pivots pass. Any pivot with
            // magnitude up to 1e-12 is rejected whatever the matrix scale.
            if (Math.Abs(pivot) <= zeroPivotTolerance)
            {
                throw new SingularMatrixException(
                    k,
                    string.Format("Zero pivot at dof {0} (value {1}).", k, pivot) +
                    " The structure is unstable or insufficiently supported.");
            }
            diag[k] = pivot;
        }

        return new SparseLdl(n, pattern, rowIndices, values, diag);
    }

    /// <summary>
    /// Solve A·x = b for a right-hand side. The three phases are the
    /// standard forward, divide and backward sweeps.
    /// </summary>
    public double[] Solve(double[] b)
    {
        if (b is null)
        {
            throw new ArgumentNullException(nameof(b));
        }
        if (b.Length != n)
        {
            throw new ArgumentException(
                string.Format("The right-hand side must have length {0}.", n), nameof(b));
        }

        // The caller's b is left unchanged.
        var x = (double[])b.Clone();
        // Forward sweep L·y = b, column by column. x[j] is final once all earlier columns have
        // been applied.
        for (var j = 0; j < n; j++)
        {
            for (var p = pattern[j]; p < pattern[j + 1]; p++)
            {
                x[rowIndices[p]] -= values[p] * x[j];
            }
        }

        for (var j = 0; j < n; j++)
        {
            // Every diag entry passed the pivot check, so it is nonzero.
            x[j] /= diag[j];
        }

        // Backward sweep Lᵀ·x = y in reverse order. Rows below j are already final when x[j] is
        // reduced.
        for (var j = n - 1; j >= 0; j--)
        {
            for (var p = pattern[j]; p < pattern[j + 1]; p++)
            {
                x[j] -= values[p] * x[rowIndices[p]];
            }
        }
        return x;
    }
}
