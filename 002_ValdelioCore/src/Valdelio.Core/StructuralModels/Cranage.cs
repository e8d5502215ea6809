namespace Valdelio.Core.StructuralModels;

/// <summary>Values shared by crane definitions (<see cref="CranageProperties"/>).</summary>
public static class Cranage
{
    /// <summary>Classification of a crane none was given for.</summary>
    public const string UNDEFINED_CLASSIFICATION = "Undefined";
}
