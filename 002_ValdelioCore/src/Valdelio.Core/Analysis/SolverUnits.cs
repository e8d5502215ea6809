using System;

namespace Valdelio.Core.Analysis;

/// <summary>
/// Conversion factors between the model's units and the solver's internal
/// units. Forces are entered in kilonewtons and converted to newtons, moments
/// in kilonewton-metres and converted to newton-millimetres; lengths are
/// converted by the model's length factor.
/// </summary>
public readonly struct SolverUnits
{
    /// <summary>One kilonewton, in the solver's force units.</summary>
    public const double ForceKnToN = 1000.0;

    /// <summary>One kilonewton-metre, in solver newton-millimetres.</summary>
    public const double MomentKnmToNmm = 1e6;

    /// <summary>
    /// Spring stiffness — a translational spring in kN/m equals N/mm.
    /// </summary>
    public const double TransSpringKnPerMToNPerMm = 1.0;

    /// <summary>One kilonewton-metre per radian, in the solver's moment units.</summary>
    public const double RotSpringKnmToNmm = 1e6;

    /// <summary>One kilonewton per square metre (thickness load), in the solver's units.</summary>
    public const double AreaForceKnPerM2ToNPerMm2 = 1e-3;

    /// <summary>
    /// Only lengths use this factor. Forces, moments, springs and line loads use fixed kN/kN·m
    /// factors whatever the length unit. A line load shares the spring factor because both are
    /// kN/m, and 1 kN/m = 1000 N / 1000 mm = 1 N/mm. Feet example: 10 ft gives 3048 mm, and 3048 mm
    /// gives back 10.
    /// </summary>
    private readonly double lengthToMillimetres;

    /// <summary>A unit system named by the length of its model unit, in solver millimetres.</summary>
    /// <param name="lengthToMillimetres">Solver millimetres per model length unit — 1000 for metre models, 1 for millimetre models, 304.8 for feet.</param>
    public SolverUnits(double lengthToMillimetres)
    {
        // The negated comparison rejects NaN as well as zero and negative values.
        if (!(lengthToMillimetres > 0))
        {
            throw new ArgumentOutOfRangeException(nameof(lengthToMillimetres), "The length factor must be positive.");
        }
        // The check runs only in this constructor; default(SolverUnits) carries a factor of 0.
        this.lengthToMillimetres = lengthToMillimetres;
    }

    /// <summary>The model is in metres, the solver sees millimetres.</summary>
    public static SolverUnits Metres => new SolverUnits(1000.0);

    /// <summary>The model is already in solver millimetres.</summary>
    public static SolverUnits Millimetres => new SolverUnits(1.0);

    /// <summary>The model is in centimetres.</summary>
    public static SolverUnits Centimetres => new SolverUnits(10.0);

    /// <summary>Model lengths in feet.</summary>
    public static SolverUnits Feet => new SolverUnits(304.8);

    /// <summary>Model lengths in inches.</summary>
    public static SolverUnits Inches => new SolverUnits(25.4);

    /// <summary>Solver millimetres per model length unit.</summary>
    public double LengthToMillimetres => lengthToMillimetres;

    /// <summary>A model-unit length into solver millimetres.</summary>
    public double LengthToInternal(double modelLength) => modelLength * lengthToMillimetres;

    /// <summary>A concentrated load — kilonewtons — into solver newtons.</summary>
    public double ForceToInternal(double kn) => kn * ForceKnToN;

    /// <summary>A moment — kilonewton-metres — into solver newton-millimetres.</summary>
    public double MomentToInternal(double knm) => knm * MomentKnmToNmm;

    /// <summary>A translational spring stiffness — kN/m — into solver N/mm.</summary>
    public double TransSpringToInternal(double knPerM) => knPerM * TransSpringKnPerMToNPerMm;

    /// <summary>A rotational spring coefficient (kN·m per radian) into solver N·mm/rad.</summary>
    public double RotSpringToInternal(double knmPerRad) => knmPerRad * RotSpringKnmToNmm;

    /// <summary>A line load — kN/m — into solver N/mm.</summary>
    public double LineForceToInternal(double knPerM) => knPerM * TransSpringKnPerMToNPerMm;

    /// <summary>A thickness load — kN/m² — into solver N/mm².</summary>
    public double AreaForceToInternal(double knPerM2) => knPerM2 * AreaForceKnPerM2ToNPerMm2;

    /// <summary>A solver-millimetre length back into model units.</summary>
    public double LengthToModel(double mm) => mm / lengthToMillimetres;

    /// <summary>A solver force back into kilonewtons.</summary>
    public double ForceToModel(double n) => n / ForceKnToN;

    /// <summary>A solver moment back into kilonewton-metres.</summary>
    public double MomentToModel(double nmm) => nmm / MomentKnmToNmm;
}
