using System;

namespace Valdelio.Core.Meshing {
  /// <summary>Parameters mirroring Rhino's QuadRemeshParameters.</summary>
  public sealed class MesherOptions {
    /// <summary>Target element size.</summary>
    public double TargetSize { get; set; } = 1.0;

    /// <summary>Refinement multiplier. &gt;1 = finer mesh.</summary>
    public double Refinement { get; set; } = 3.0;

    private double regularity;

    public double Regularity {
      get => regularity;
      set => regularity = value;
    }

    /// <summary>
    /// Quads and RefineBoundary start false, and Regularity starts at 0.
    /// </summary>
    private bool quads;
    private bool refineBoundary;

    private double grading = 0.35;

    /// <summary>Hard aspect cap.</summary>
    private double maxAspect = 4.0;

    /// <summary>Element cap.</summary>
    private int maxVertices = 200000;

    private bool parallel = true;

    public bool Quads {
      get => quads;
      set => quads = value;
    }

    public bool RefineBoundary {
      get => refineBoundary;
      set => refineBoundary = value;
    }

    /// <summary>Size variation across the mesh.</summary>
    public double Grading {
      get => grading;
      set => grading = value;
    }

    /// <summary>
    /// MaxAspect and MaxVertices keep whatever value is set. Nothing here clamps zero or negative
    /// values.
    /// </summary>
    public double MaxAspect {
      get => maxAspect;
      set => maxAspect = value;
    }

    public int MaxVertices {
      get => maxVertices;
      set => maxVertices = value;
    }

    /// <summary>Enable data-parallel stages.</summary>
    public bool Parallel {
      get => parallel;
      set => parallel = value;
    }

    private Func<bool> shouldCancel;

    /// <summary>Cancellation poll; null → never cancel.</summary>
    public Func<bool> ShouldCancel {
      get => shouldCancel;
      set => shouldCancel = value;
    }

    /// <summary>
    /// Min trigger size = TargetSize / max(Refinement,1).
    /// </summary>
    public double MinSize => TargetSize / (Refinement < 1 ? 1 : Refinement);
  }
}
