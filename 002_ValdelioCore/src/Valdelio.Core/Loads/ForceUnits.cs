namespace Valdelio.Core.Loads;

/// <summary>
/// Force units as the connected programs spell them in their files (ETABS and SAP2000
/// "KN", "Kgf", "Tonf", "lb", "Kip"; Strand7 "kN", "kgf", "tf", "lbf", "kip").
/// </summary>
public static class ForceUnits
{
    private const double StandardGravity = 9.80665;
    private const double PoundForceInNewtons = 4.4482216152605;

    /// <summary>
    /// Kilonewtons per one <paramref name="unit"/>, whatever its case; an unknown or missing
    /// unit counts as kilonewtons.
    /// </summary>
    public static double ToKilonewtons(string unit)
    {
        switch ((unit ?? string.Empty).Trim().ToLowerInvariant())
        {
            case "n": return 0.001;
            case "kn": return 1.0;
            case "mn": return 1000.0;
            case "kgf": return StandardGravity / 1000.0;
            case "tonf":
            case "tf": return StandardGravity;
            case "lb":
            case "lbf": return PoundForceInNewtons / 1000.0;
            case "kip":
            case "kips": return PoundForceInNewtons;
            default: return 1.0;
        }
    }
}
